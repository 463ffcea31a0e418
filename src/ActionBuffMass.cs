/*
 * Base for buffs that hit a set of tiles chosen by subclasses through GetTargets. Logic collects
 * those tiles and plays the start animation. Hits land either all at once on the main action
 * event, or tile by tile on that same event inside per-target animations spawned at a trigger
 * event. Any tile still unhit is hit at the end. Apply deals optional damage and runs every effect
 * on each tile's creature without any side check.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class ActionBuffMass : LegacyCreatureAction
{
	private struct SubTarget
	{
		public FieldTile tile;
		public AnimationSequence sequence;
		public AnimationBase animation;
		public bool applied;
	}

	public ActionDamage damage;
	public ActionEffect[] effects;
	public string perTargetAnimationTrigger;
	public AnimationBase perTargetAnimation;

	/// <summary>
	/// Kept between runs and cleared at the start of each one.
	/// </summary>
	private List<FieldTile> _targets;

	protected abstract void GetTargets(List<FieldTile> list);

	public override IEnumerator Logic(FieldTile target)
	{
		StartAction(target);

		if (_targets == null)
		{
			_targets = new List<FieldTile>();
		}
		else
		{
			_targets.Clear();
		}

		GetTargets(_targets);

		// Copies the chosen tiles into per-target records; a tile listed twice gets two records.
		var targets = new SubTarget[_targets.Count];
		int targetsCount = _targets.Count;
		for (int i = 0; i < targetsCount; ++i)
		{
			targets[i].tile = _targets[i];
		}

		bool perTileStarted = false;
		bool applyHit = false;
		bool mainFinished = false;
		bool destroyPerTarget = false;

		if (startActionAnimation != null)
		{
			animationSequence.Play(startActionAnimation, owner, targetTile);
			// Each frame, this scans the main sequence until both the shared hit and the
			// per-target spawn have happened, then advances the per-target sequences. It exits
			// once the main sequence and every per-target sequence have finished.
			while (true) // if unlogically waiting for main animation even after per-targets
			{
				if (!mainFinished)
				{
					if (!applyHit || !perTileStarted)
					{
						if (animationSequence.ScanEvents())
						{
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
									// Instances made from an inactive prefab are destroyed when
									// their sequence ends.
									if (!perTargetAnimation.gameObject.activeInHierarchy)
									{
										destroyPerTarget = true;
									}
									for (int j = 0; j < targetsCount; ++j)
									{
										var aniSeq = AnimationSequence.Acquire();
										targets[j].animation = AnimationBase.GetAnimation(perTargetAnimation);
										targets[j].sequence = aniSeq;
										// Waits for textures and sounds to finish loading before
										// each per-target animation plays.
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
						// A tile's own sequence hits that tile on the action event, unless it was
						// already hit.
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
						// A finished sequence is released and cleared so later frames skip it.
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

		// Tiles not hit during the animations are hit now, which is every tile when there is no
		// start animation. The coroutine then waits for the main sequence to finish.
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

	protected override void Apply(FieldTile target)
	{
		// A null tile, or a tile with no creature, is skipped.
		CreatureStack targetCreature = target == null ? null : target.creature;
		if (targetCreature == null)
		{
			return;
		}

		if (damage.maxValue > 0)
		{
			targetCreature.TakeActionDamage(owner, this, damage, 1, animationSequence);
		}

		if (effects != null && effects.Length > 0)
		{
			foreach (var e in effects)
			{
				// Effects scale by the owner's count, or by 1 without an owner.
				e.Apply(player, targetCreature, owner == null ? 1 : owner.count, animationSequence);
			}
		}
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		var dmg = CreatureStack.CalculateDamageData(enemy, owner, this, damage, 1f);
		// Takes the mean of min and max damage and raises it by half the critical chance. Example:
		// min 4, max 8 and criticalPercent 50 give 6 × 1.25 = 7.5.
		var avgDmg = 0.5f * (dmg.minValue + dmg.maxValue);
		return (1 + damage.criticalPercent * 0.01f * 0.5f) * avgDmg;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(1);
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		// The action is used from the owner's tile, without moving.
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
