/*
 * Creature behaviour whose stack is flagged as summoned and which reports itself dead on any
 * damage: OnTakeDamage sets isAlive to false, leaves damage as passed and returns no coroutine.
 */
using Braveland;
using Braveland.Book2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Braveland.Book2
{
	public class JinnFakeCreature : CreatureScript
	{
		public override void Configure(CreatureStack stack)
		{
			stack.isSummoned = true;
		}

		public override IEnumerator OnTakeDamage(ActionBase dealerAction, CreatureStack dealer, global::BattlePlayer dealerPlayer, ref int damage, ref bool isAlive)
		{
			isAlive = false;
			return null;
		}
	}
}
