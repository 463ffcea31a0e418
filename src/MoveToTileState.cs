using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using RalteNex;

/// <summary>
/// Walks the current stack to the target tile, tile by tile along the shortest passable path. A
/// step on a trap (an object that stops movement) or onto an object on the last tile sets it off,
/// and a trap ends the walk there. Each step costs one action point when useActionPoints is set.
/// </summary>
public class MoveToTileState : BattleStateBase {
	public static readonly MoveToTileState instance = new MoveToTileState();

	/// <summary>
	/// False for moves that are not the stack's own (a fear push): they cost nothing.
	/// </summary>
	public bool useActionPoints = true;

	/// <summary>
	/// How long the walk waits for the move animation's start event at most, in seconds.
	/// </summary>
	const float MoveStartEventTimeout = 1.0f;

	public override IEnumerator Logic() {
		CreatureStack stack = scene.currentStack;
		FieldTile target = scene.targetTile;
		if (!stack || stack.isDead || target == null || stack.tile == null || target == stack.tile) yield break;
		// Reachability first: an unreachable target must not be asked for a path.
		int distance = scene.GetDistance(stack.tile.index, target.index, false);
		if (distance == int.MaxValue || distance <= 0) yield break;
		// The path comes back from the target toward the stack, without the stack's own tile.
		List<IntVector2> path = new List<IntVector2>(distance);
		scene.GetDistance(stack.tile.index, target.index, path, false);
		if (path.Count == 0) yield break;

		Creature creature = stack.creature;
		IAnimation moving = creature.SetMoving();
		// A custom move animation (a jump...) carries the stack to its target itself, a step at a
		// time; with the plain sprite animation the stack glides at the creature's move speed.
		bool custom = moving is AnimationBase;
		if (!custom && moving != null && !string.IsNullOrEmpty(creature.moveStartEvent)) {
			float waited = 0.0f;
			while (!moving.isFinished && moving.currentEvent != creature.moveStartEvent && waited < MoveStartEventTimeout) {
				yield return null;
				waited += Time.deltaTime;
			}
		}

		int steps = 0;
		for (int i = path.Count - 1; i >= 0; --i) {
			FieldTile next = scene.field.GetTileAtIndex(path[i]);
			// Something took the tile while walking: the stack stays where it is.
			if (next == null || !next.IsFreeFor(stack)) break;
			Vector2 from = stack.transform.position;
			Vector2 to = next.transform.position;
			if (!Mathf.Approximately(from.x, to.x)) creature.Look(to.x < from.x);
			if (custom) {
				if (steps > 0) moving = creature.SetMoving();
				if (moving != null) {
					moving.SetOwner(stack);
					moving.SetTarget(next);
					moving.Play();
					while (!moving.isFinished) yield return null;
				}
			} else {
				float speed = creature.moveSpeed > 0.0f ? creature.moveSpeed : 150.0f;
				float duration = (to - from).magnitude / speed;
				float time = 0.0f;
				while (time < duration) {
					stack.SetPosition(Vector2.Lerp(from, to, time / duration));
					yield return null;
					time += Time.deltaTime;
				}
			}
			scene.field.AssignStackToTile(stack, next);
			++steps;
			if (useActionPoints) stack.actionPointsSpent += 1;

			Activatable activatable = next.GetActivatable();
			if (activatable != null && (activatable.stopMovement || i == 0)) {
				creature.SetIdle();
				AnimationSequence sequence = AnimationSequence.Acquire();
				IEnumerator actions = scene.CheckTileActions(stack, sequence);
				if (actions != null) {
					while (actions.MoveNext()) yield return actions.Current;
				}
				while (!sequence.CheckFinished()) yield return null;
				sequence.Release();
				if (activatable.stopMovement || stack.isDead) break;
			}
		}
		if (!stack.isDead) {
			creature.SetIdle();
			creature.LookDefault();
		}
		if (steps == 0) yield break;
		BattleScene.ScriptRunner2<CreatureStack> scripts = new BattleScene.ScriptRunner2<CreatureStack>(scene.scripts, (s, st) => s ? s.OnCreatureMoved(st) : null, stack);
		while (scripts.MoveNext()) yield return scripts.Current;
	}
}
