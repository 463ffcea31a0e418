/*
 * Gives each creature stack a random delay for its special actions, between minSpecialDelay and
 * maxSpecialDelay inclusive.
 */
using UnityEngine;
using UVector3 = UnityEngine.Vector3;

public class ConfigureAI : CreatureScript {
	public int minSpecialDelay = 0;
	public int maxSpecialDelay = 1;

	public override void Configure(CreatureStack stack) {
		// Random.Range on ints excludes the upper bound, so adding 1 makes maxSpecialDelay
		// reachable. With 0 and 1, the result is 0 or 1.
		stack.specialsAIDelay = Random.Range(minSpecialDelay, maxSpecialDelay + 1);
	}
}
