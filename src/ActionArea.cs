/*
 * Runs an area attack. Offsets around the chosen tile pick the tiles to hit, and a coroutine plays
 * the action's start animation. Hits land either all at once on the main animation's action event,
 * or tile by tile on that same event inside per-target animations that spawn at a trigger event.
 * Any tile still unhit when the animations end is hit then. Apply checks each creature against the
 * ally/enemy setting, then deals damage and runs the effects.
 */
using UnityEngine;
using System;
using System.Collections;
using RalteNex;

public class ActionArea : LegacyCreatureAction
{
	/// <summary>
	/// Per-tile record: the tile, its optional per-target sequence and animation instance, and
	/// whether TryApply has already been called for it.
	/// </summary>
	private struct SubTarget
	{
		public FieldTile tile;
		public AnimationSequence sequence;
		public AnimationBase animation;
		public bool applied;
	}

	public ActionAreaOffset[] tiles;
	public ActionDamage damage;
	public ActionEffect[] effects;
	public ActionTargetType affectedTargets;
	public string perTargetAnimationTrigger;
	public AnimationBase perTargetAnimation;

	public override IEnumerator Logic(FieldTile target)
	{
		StartAction(target);

		// The array is sized for every offset, but only the first targetsCount slots are filled.
		var targets = new SubTarget[tiles == null ? 0 : tiles.Length];
		int targetsCount = 0;
		if (tiles != null)
		{
			int i = 0;
			foreach (var t in tiles)
			{
				if (t == null)
				{
					continue;
				}
				ref var d = ref targets[i];
				// An offset that lands off the field leaves i unchanged, so the next offset
				// overwrites this slot. A null offset skips the slot the same way. Example:
				// offsets (0,0), (1,0) and (9,9), with (9,9) off the field, give targetsCount 2.
				if ((d.tile = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(target.tileX + t.x, target.tileY + t.y)) != null)
				{
					++i;
				}
			}
			targetsCount = i;
		}

		bool perTileStarted = false;
		bool applyHit = false;
		bool mainFinished = false;
		bool destroyPerTarget = false;

		if (startActionAnimation != null)
		{
			animationSequence.Play(startActionAnimation, owner, targetTile);
			// Each frame, this scans the main sequence for new events and then advances the
			// per-target sequences. It leaves only when the main sequence and every per-target
			// sequence have finished.
			while (true) // if unlogically waiting for main animation even after per-targets
			{
				if (!mainFinished)
				{
					if (!applyHit || !perTileStarted)
					{
						if (animationSequence.ScanEvents())
						{
							// Once both the shared hit and the per-target spawn have happened, the
							// breaks below stop the scan, and later frames skip it.
							for (int k = animationSequence.currentEvents.Count - 1; k >= 0; k--)
							{
								// Shared action event: every tile not yet hit is hit together.
								if (!applyHit && animationSequence.currentEvents[k] == actionAnimationEvent)
								{
									for (int j = 0; j < targetsCount; ++j)
									{
										if (!targets[j].applied)
										{
											TryApply(targets[j].tile);
											targets[j].applied = true;
										}
									}
									applyHit = true;
									if (perTileStarted)
									{
										break;
									}
								}
								if (!perTileStarted && perTargetAnimation != null && animationSequence.currentEvents[k] == perTargetAnimationTrigger)
								{
									// If the prefab is inactive, the per-target instances are
									// destroyed once their sequences finish.
									if (!perTargetAnimation.gameObject.activeInHierarchy)
									{
										destroyPerTarget = true;
									}
									for (int j = 0; j < targetsCount; ++j)
									{
										var aniSeq = AnimationSequence.Acquire();
										targets[j].animation = AnimationBase.GetAnimation(perTargetAnimation);
										targets[j].sequence = aniSeq;
										// Each per-target animation waits for textures and sounds
										// to finish loading before it plays, so spawning can span
										// several frames.
										while (PPTextureManager.current.isLoading || PPSoundManager.current.isLoading)
										{
											yield return null;
										}
										aniSeq.Play(targets[j].animation, owner, targets[j].tile);
									}
									perTileStarted = true;
									if (applyHit)
									{
										break;
									}
								}
							}
						}
					}
				}

				bool perTileDone = true;
				if (perTileStarted)
				{
					for (int j = 0; j < targetsCount; ++j)
					{
						if (targets[j].sequence == null)
						{
							continue;
						}
						// A tile's own sequence hits that tile on the action event, unless the
						// shared event already hit it.
						if (!targets[j].applied && targets[j].sequence.ScanEvents())
						{
							for (int k = targets[j].sequence.currentEvents.Count - 1; k >= 0; k--)
							{
								if (targets[j].sequence.currentEvents[k] == actionAnimationEvent)
								{
									TryApply(targets[j].tile);
									targets[j].applied = true;
								}
							}
						}
						// A finished sequence is released and cleared so later frames skip it. Any
						// sequence still running keeps the loop going.
						if (targets[j].sequence.CheckFinished())
						{
							targets[j].sequence.Release();
							targets[j].sequence = null;
							if (destroyPerTarget && targets[j].animation != null)
							{
								UnityEngine.Object.Destroy(targets[j].animation.gameObject);
							}
							targets[j].animation = null;
						}
						else
						{
							perTileDone = false;
						}
					}
				}

				if (animationSequence.CheckFinished())
				{
					mainFinished = true;
					if (perTileDone)
					{
						break;
					}
				}

				yield return null;
			}
		}

		bool wait = false;

		// This hits tiles the animations never reached, which is every tile when there is no start
		// animation. If any were hit here, the coroutine then waits for the main sequence to
		// report finished.
		for (int j = 0; j < targetsCount; ++j)
		{
			if (!targets[j].applied)
			{
				TryApply(targets[j].tile);
				targets[j].applied = true;
				wait = true;
			}
		}
		if (wait)
		{
			while (!animationSequence.CheckFinished())
			{
				yield return null;
			}
		}

		FinishAction();
	}

	/// <summary>
	/// Skips empty tiles and, when the action has a player, creatures on the wrong side for
	/// affectedTargets. With no player, Enemy and Ally both hit every creature. Effects scale by
	/// the owner's count, or by 1 without an owner.
	/// </summary>
	protected override void Apply(FieldTile target)
	{
		if (target == null || target.creature == null)
		{
			return;
		}
		if (affectedTargets == ActionTargetType.None)
		{
			return;
		}
		if (player != null)
		{
			if (affectedTargets == ActionTargetType.Enemy && target.creature.player == player)
			{
				return;
			}
			if (affectedTargets == ActionTargetType.Ally && target.creature.player != player)
			{
				return;
			}
		}

		if (damage.maxValue > 0)
		{
			target.creature.TakeActionDamage(owner, this, damage, 1, animationSequence);
		}

		if (effects != null && effects.Length > 0)
		{
			foreach (var e in effects)
			{
				e.Apply(player, target.creature, owner == null ? 1 : owner.count, animationSequence);
			}
		}
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		var dmg = CreatureStack.CalculateDamageData(enemy, owner, this, damage, 1f);
		// Takes the mean of min and max damage and raises it by half the critical chance. Example:
		// min 10, max 20 and criticalPercent 20 give 15 × 1.1 = 16.5.
		var avgDmg = 0.5f * (dmg.minValue + dmg.maxValue);
		return (1f + damage.criticalPercent * 0.01f * 0.5f) * avgDmg;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(1);
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		// The action is used from the owner's own tile, so no move is needed.
		from = owner == null ? null : owner.tile;
		return 0;
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}
}
