/*
 * Base class for per-creature behaviour hooks. Configure records the stack and its creature, and
 * the battle events fire the other virtual methods.
 */
using UnityEngine;
using System.Collections;

public abstract class CreatureScript : MonoBehaviour {
	public CreatureStack stack { get; protected set; }
	public Creature creature { get; protected set; }
	
	// -------------------------------
	// Methods to override
	// -------------------------------
	public virtual void Configure(CreatureStack stack) {
		this.stack = stack;
		this.creature = stack.creature;
	}

	public virtual void OnInitialize() {}
	
	public virtual void OnNewTurn() {}
	
	/// <summary>
	/// Damage and the isAlive flag are passed by ref, so an override can change the outcome of the
	/// hit. The default returns no coroutine.
	/// </summary>
	public virtual IEnumerator OnTakeDamage(ActionBase dealerAction, CreatureStack dealer, BattlePlayer dealerPlayer, ref int damage, ref bool isAlive) {
		return null;
	}
	
	public virtual IEnumerator OnDeath(CreatureStack killer, BattlePlayer killerPlayer) {
		return null;
	}
	
	public virtual void OnNextCreatureTurn(CreatureStack creature) {}
}
