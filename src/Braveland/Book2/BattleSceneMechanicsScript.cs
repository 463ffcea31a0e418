/*
 * Battle scene script that turns a one-shot god blessing into a damage buff and applies the
 * WisdomEconomy gold bonus to the battle result. OnConfigure reads and clears the player's
 * blessing, so it lasts for a single battle. While it is active, InitializeCreatureStack adds a
 * +0.25 damageFactor effect to every human-side stack.
 */
using System.Collections;
using Braveland.Book2.GameData;
using RalteNex;
using UnityEngine;

namespace Braveland.Book2
{
	public class BattleSceneMechanicsScript : BattleSceneScript
	{
		private bool _active;

		protected override IEnumerator OnConfigure()
		{
			var dw = Player.Current;
			_active = dw.HasGodBlessing;
			dw.HasGodBlessing = false;
			return null;
		}

		public override void InitializeCreatureStack(CreatureStack stack)
		{
			if (!_active || stack.player.side != PlayerSide.Human)
			{
				return;
			}
			if (stack.effects == null)
			{
				stack.effects = new System.Collections.Generic.List<CreatureStackEffect>(3);
			}
			stack.effects.Add(new Effect());
		}


		protected override IEnumerator OnConfigureBattleResult()
		{
			// The default result is configured first when needed, so the bonus below is computed
			// from the final reward.
			if (!BattleResult.isConfigured)
			{
				SingletonBehaviour<BattleScene>.current.ConfigureBattleResultDefault();
				BattleResult.isConfigured = true;
			}
			if (Braveland.Book2.GameData.Player.Current.Skills.Contains("WisdomEconomy"))
			{
				// Adds 10% of the gold reward, rounded down: 57 gold gains 5 for 62 in total, and
				// a negative reward gains nothing.
				var gold = Mathf.Max(0, Mathf.FloorToInt(BattleResult.goldPlus * 0.1f));
				BattleResult.goldPlus += gold;
			}
			return null;
		}

		private class Effect : CreatureStackEffect
		{
			public override string id
			{
				get { return null; }
			}

			public override bool isActive
			{
				get { return true; }
			}

			public override CreatureStackEffectType type
			{
				get { return CreatureStackEffectType.Mechanics; }
			}

			public override CreatureStackEffectIndication GetIndication()
			{
				return CreatureStackEffectIndication.None;
			}

			public override void Affect(CreatureAttributes attributes)
			{
				attributes.damageFactor += 0.25f;
			}
		}
	}
}
