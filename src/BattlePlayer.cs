/*
 * Holds one side's creature stacks for a battle, plus virtual hooks that do nothing here for
 * subclasses to fill. LoadArmy builds stacks from active child builders and rescales an enemy army
 * to the difficulty. It then copies totalArmy into aliveArmy and initializes each stack.
 * AddCreature puts a new stack into both lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;
using Braveland.GameData;

public class BattlePlayer : MonoBehaviour
{
	public PlayerSide side;
	public bool onRightSide;

	public virtual bool hasSpecialButton
	{
		get { return false; }
	}

	public virtual bool isSpecialButtonAvailable
	{
		get { return false; }
	}

	public static bool unlimitedSpells = false;
	public List<CreatureStack> totalArmy { get; private set; }
	public List<CreatureStack> aliveArmy {get; private set; }

	public BattlePlayer()
	{
		totalArmy = new List<CreatureStack>();
		aliveArmy = new List<CreatureStack>();
	}
	
	public virtual void Initialize(RageButton specialButton)
	{

	}

	public void LoadArmy()
	{
		totalArmy.Clear();
		// A builder is skipped when it is inactive or Configure fails. Each stack gets a new
		// object at the builder's position under the builder's parent, and the creature is
		// parented beneath it.
		foreach(CreatureStackBuilderBase cs in GetComponentsInChildren<CreatureStackBuilderBase>())
		{
			if(!cs.gameObject.activeInHierarchy || !cs.Configure())
			{
				continue;
			}

			GameObject stackObject = new GameObject();
			CreatureStack stack = stackObject.AddComponent<CreatureStack>();
			stackObject.transform.position = cs.transform.position;
			stackObject.transform.parent = cs.transform.parent;
			
			Creature newCreature = cs.ConfigureStack(stack);
			stackObject.name = newCreature.GetComponent<CreatureMetadata>().className;
			newCreature.transform.position = stackObject.transform.position;
			newCreature.transform.parent = stackObject.transform;

			stack.creature = newCreature;
			totalArmy.Add(stack);
		}

		// Scaling comes before the aliveArmy copy and Initialize, so stacks start with the
		// adjusted counts.
		if(side == PlayerSide.Enemy)
		{
			AdjustArmyForDifficulty();
		}

		aliveArmy.Clear();
		if(aliveArmy.Capacity < totalArmy.Count) aliveArmy.Capacity = totalArmy.Count;
		aliveArmy.AddRange(totalArmy);

		foreach(CreatureStack stack in totalArmy)
		{
			stack.Initialize(this);
			// Very important: generate sorting number AFTER configuring stack or the stack will be put in the bottom
			// because of the default `leadership` value (-1).
			stack.randomSort = Random.value;
		}
	}

	public void AddCreature(CreatureStack stack)
	{
		// Reparents to this player so the stack sits with the rest of its army.
		stack.transform.parent = transform;
		totalArmy.Add(stack);
		aliveArmy.Add(stack);
		stack.Initialize(this);
		stack.randomSort = Random.value;
	}

	private void AdjustArmyForDifficulty()
	{
		Player player = Save.Current.Player;
		DifficultyInfo[] table = player.DifficultyTable;
		int diff = Save.Current.Progress.difficulty;
		
		int bossPower = 0;
		int totalPower = 0;
		for(int i = totalArmy.Count - 1; i >= 0; i--)
		{
			totalPower += totalArmy[i].power;
			if(totalArmy[i].creature.metadata.isBoss) bossPower += totalArmy[i].power;
		}

		float factor = table[diff].armyFactor;
		// Extra factor: the min factor at or below the min leadership, the max factor at or above
		// the max, and a lerp in between. With 100→0.1 and 500→0.3, a power of 300 adds 0.2.
		if(totalPower <= table[diff].armyExtraMinLeadership)
		{
			factor += table[diff].armyExtraMinFactor;
		}
		else if(totalPower >= table[diff].armyExtraMaxLeadership)
		{
			factor += table[diff].armyExtraMaxFactor;
		}
		else
		{
			factor += Mathf.Lerp(
				table[diff].armyExtraMinFactor,
				table[diff].armyExtraMaxFactor,
				(float)(totalPower - table[diff].armyExtraMinLeadership) /
					(float)(table[diff].armyExtraMaxLeadership - table[diff].armyExtraMinLeadership));
		}
		factor += table[diff].GetArmyExtraFactorForLeadership(player.GetAttributeValue(PlayerAttribute.Leadership));

		if(factor == 1.0f) return;
		
		// The power change is rounded up to a multiple of 20: a factor of 1.15 on 300 power gives
		// 45, then 60.
		int changePower = Mathf.RoundToInt(Mathf.Abs(factor - 1.0f) * totalPower);
		if(changePower % 20 != 0)
		{
			changePower += 20 - changePower % 20;
		}

		if(bossPower > 0)
		{
			// Bosses should have some minimum power or they will have 1 HP.
			int bossChange = Mathf.Min(changePower, Mathf.FloorToInt(changePower * ((float)bossPower / (float)totalPower)));
			// Bosses take a power-proportional share and change by HP, not count: 100 boss power
			// out of 300 with a change of 60 gives 20, leaving 40.
			changePower -= bossChange;

			int bossChangeLeft = bossChange;
			for(int i = totalArmy.Count - 1; i >= 0; i--)
			{
				CreatureStack stack = totalArmy[i];
				if(!stack.creature.metadata.isBoss)
					continue;
				
				int stackPower = stack.power;
				// Each boss gets its floored share. The modifier is 1 ± share/power, so power 100
				// and share 20 with factor above 1 gives HP ×1.2, at least 1. Leftover share
				// returns to the pool.
				int stackChange = Mathf.Min(bossChangeLeft, Mathf.FloorToInt(bossChange * ((float)stackPower / (float)bossPower)));
				bossChangeLeft -= stackChange;
				
				float modifier = 1.0f + Mathf.Sign(factor - 1.0f) * stackChange / stack.power;
				
				CreatureAttributes attributes = stack.creature.attributes;
				int newHP = Mathf.Max(1, Mathf.FloorToInt(modifier * stack.creature.attributes.maxHitPoints));
				stack.hitPoints = newHP;
				attributes.maxHitPoints = newHP;
			}
			
			changePower += bossChangeLeft;
		}

		if(changePower == 0) return;

		// Repeatedly adds one creature to the lowest-power eligible stack, breaking ties by
		// smaller leadership, and pays its leadership from changePower until none fits. SingleUnit
		// stacks and bosses are skipped, and on full ties the higher index wins.
		if(factor > 1.0f)
		{
			while(true)
			{
				int index = -1, addPower = -1, addLeadership = -1;
				for(int i = totalArmy.Count - 1; i >= 0; i--)
				{
					CreatureStack stack = totalArmy[i];
					if(stack.scriptData.ContainsKey("SingleUnit")) continue;
					if(stack.creature.metadata.isBoss) continue;
					
					int changeLeadership = stack.creature.metadata.leadership;
					if(stack.creature.metadata.isBoss) changeLeadership *= stack.count;
					if(changeLeadership > changePower)	continue;
					
					int cp = stack.power;
					if(index == -1 || cp < addPower || (cp == addPower && changeLeadership < addLeadership))
					{
						index = i;
						addPower = cp;
						addLeadership = changeLeadership;
					}
				}
				if(index == -1) break;
				changePower -= addLeadership;
				totalArmy[index].count++;
			}
		}
		else
		{
			// Removes creatures from the highest-power stack, breaking ties by larger leadership,
			// and never goes below 1 per stack.
			while(true)
			{
				int index = -1, addPower = -1, addLeadership = -1;
				for(int i = totalArmy.Count - 1; i >= 0; i--)
				{
					CreatureStack stack = totalArmy[i];
					if(stack.scriptData.ContainsKey("SingleUnit")) continue;
					if(stack.creature.metadata.isBoss) continue;
					
					int changeLeadership = stack.creature.metadata.leadership;
					if(changeLeadership > changePower || stack.count <= 1)	continue;
					
					int cp = stack.power;
					if(index == -1 || cp > addPower || (cp == addPower && changeLeadership > addLeadership))
					{
						index = i;
						addPower = cp;
						addLeadership = changeLeadership;
					}
				}
				if(index == -1) break;
				changePower -= addLeadership;
				totalArmy[index].count--;
			}
		}        
	}

	public virtual System.Collections.IEnumerator ProcessSpecialButton(WaitingForPlayerActionState state)
	{
		return null;
	}

	public virtual void RefreshSpecialButton()
	{
	}

	public virtual bool CheckSpellAvailable(Spell spell)
	{
		return false;
	}

	public virtual void ConsumeSpell(Spell spell)
	{
	}

	public virtual void OnCreatureDamageTaken(CreatureStack target, ActionBase action, CreatureStack attacker, bool critical, AnimationSequence animationSequence)
	{
	}

	public virtual void OnCreatureDamageDealt(CreatureStack dealer, ActionBase action, CreatureStack receiver, bool critical, AnimationSequence animationSequence)
	{
	}

	public virtual System.Collections.IEnumerator StartNewTurn()
	{
		return null;
	}

	public virtual void AddCreatureEffects(CreatureStack stack)
	{
	}
}
