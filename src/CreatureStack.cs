/*
 * Models one battlefield stack of identical creatures: a creature count, the hit points of the top
 * creature, effective attributes rebuilt lazily from the creature's base attributes plus the
 * stack's effects, and an on-screen indication. Initialize must run once before the rest; it
 * records the start count and player, fills hit points and creates the indication. Action damage
 * passes through attacker and defender effects, defense and attack factors, a random roll with a
 * critical chance, value effects and damage scripts, then the stack size is recomputed or Die
 * runs. Healing, resurrection, retaliation, side changes and indication visibility share count,
 * hitPoints and BattleScene.current.
 */
using UnityEngine;

using RalteNex;
using Advanced;
using LitJson;

using System;
using System.Collections.Generic;
using System.Text;


/// <summary>
/// A damage range plus a critical chance; a default instance has hasDamage false, which
/// CalculateDamageValueWithEffects treats as no damage.
/// </summary>
public struct DamageData
{
	public bool hasDamage;
	public float minValue;
	public float maxValue;
	public int criticalPercent;

	/// <summary>
	/// Midpoint of the range, e.g. 10 and 20 give 15.
	/// </summary>
	public float average { get { return Mathf.Lerp(minValue, maxValue, 0.5f); } }
}

public class CreatureStack : FieldObject, IBattleSceneActor
{
	/// <summary>
	/// When this key is in perActionData, CheckRetaliate returns null for the rest of the current
	/// action.
	/// </summary>
	public const string DontRetaliateKey = "DontRetaliate";

	/// <summary>
	/// When true, TakeActionDamage and TakeRawDamage write a coloured step-by-step damage trace
	/// with Debug.Log.
	/// </summary>
	public static bool debugDamage = false;

	/// <summary>
	/// Living creatures in the stack; a builder sets it before Initialize, damage and healing
	/// recompute it, Die sets it to 0.
	/// </summary>
	public int count = 0;

	public int startCount { get; private set; }
	public int? originalIndex { get; set; }
	public bool isSummoned { get; set; }
	public float randomSort { get; set; }

	public BattlePlayer startPlayer { get; private set; }

	/// <summary>
	/// Hit points of the top creature only; the others count as full, see totalHitPoints.
	/// </summary>
	public int hitPoints { get; set; }

	public Creature creature { get; set; }

	public CreatureStackIndicationType indicationType { get; set; }

	public bool showHealthBar { get; set; }

	/// <summary>
	/// Set through IBattleSceneActor.FinishTurn and cleared by ResetTurn; while set,
	/// GetActionPoints returns 0.
	/// </summary>
	public bool hasFinishedTurn { get; private set; }
	public bool isWaiting { get; set; }

	public bool isDead { get; private set; }

	public int actionPointsSpent { get; set; }
	public int speedPointsSpent { get; set; }

	public CreatureStackIndication indication { get; set; }

	public List<CreatureStackEffect> effects { get; set; }

	/// <summary>
	/// Makes a second Initialize call return at once.
	/// </summary>
	private bool initialized = false;

	/// <summary>
	/// Retaliations since the last NewTurn; CheckRetaliate refuses while this is above 0 unless the
	/// custom attribute alwaysRetaliate is set.
	/// </summary>
	private int _retaliated = 0;
	private bool _isDirty = false;
	/// <summary>
	/// Cached result of GetEffectiveAttributes; _isDirty marks it for rebuilding.
	/// </summary>
	private CreatureAttributes _attributes = null;

	private Dictionary<string, object> _scriptData = null;
	public Dictionary<string, object> scriptData { get { return _scriptData ?? (_scriptData = new Dictionary<string, object>()); } }

	/// <summary>
	/// The effect whose visualization is playing, the cookie StartVisualization returned, and the
	/// visual itself; RefreshEffectIndication needs all three to stop the old visualization.
	/// </summary>
	private CreatureStackEffect _currentVisualEffect = null;
	private object _currentVisualCookie = null;
	private CreatureStackEffectVisual _currentVisual = null;

	/// <summary>
	/// Round in which an attacker last damaged this stack; drives consequentDamagesTaken.
	/// </summary>
	private int _lastRoundDamaged = 0;

	private Dictionary<string, object> _perActionData = null;
	/// <summary>
	/// Scratch data that lives for one scene action: the dictionary is cleared whenever
	/// BattleScene.current.actionNumber differs from the number stored with it. Reading it needs a
	/// current scene.
	/// </summary>
	public Dictionary<string, object> perActionData
	{
		get
		{
			var scene = BattleScene.current;

			if (_perActionData == null)
			{
				_perActionDataNumber = scene.actionNumber;
				return _perActionData = new Dictionary<string, object>();
			}

			var number = scene.actionNumber;

			if (_perActionDataNumber != number)
			{
				_perActionDataNumber = number;
				_perActionData.Clear();
			}

			return _perActionData;
		}
	}
	private int _perActionDataNumber = 0;


	private BattlePlayer _effectivePlayer = null;
	/// <summary>
	/// With no effective player set, the stack belongs to startPlayer; SetEffectivePlayer keeps
	/// _effectivePlayer null in that case.
	/// </summary>
	public BattlePlayer player { get { return ! _effectivePlayer ? startPlayer : _effectivePlayer; } }

	public override FieldObjectType type { get { return FieldObjectType.Creature; } }


	/// <summary>
	/// Initiative comes from effective attributes, so effects change it.
	/// </summary>
	int IBattleSceneActor.initiative { get { return GetEffectiveAttributes().initiative; } }
	float IBattleSceneActor.order { get { return randomSort; } }
	int IBattleSceneActor.extraOrder { get { return 0; } }
	BattleSceneActorType IBattleSceneActor.type { get { return BattleSceneActorType.Object; } }

	/// <summary>
	/// Dead stacks report themselves expired to the scene.
	/// </summary>
	bool IBattleSceneActor.expired { get { return isDead; } }
	public bool isWaitingOrder { get { return isWaiting; } }
	void IBattleSceneActor.StartTurn() {}
	void IBattleSceneActor.FinishTurn() { hasFinishedTurn = true; }


	public CreatureStack()
	{
		indicationType = CreatureStackIndicationType.Count;
	}

	public bool hasEffects { get { return effects != null && effects.Count > 0; } }

	/// <summary>
	/// Count of attacker hits in rounds with no gap of more than one round between them; see
	/// TakeActionDamage.
	/// </summary>
	public int consequentDamagesTaken { get; private set; }

	public int specialsAIDelay { get; set; }

	/// <summary>
	/// Example: 10 creatures with leadership 5 give 50.
	/// </summary>
	public int power { get { return count * creature.metadata.leadership; } }
	public int totalHitPoints
	{
		get
		{
			// Pooled hit points, e.g. count 5, maxHitPoints 10 and hitPoints 4 give 4 * 10 + 4 =
			// 44.
			return (count - 1) * GetEffectiveAttributes().maxHitPoints + hitPoints;
		}
	}

	/// <summary>
	/// Only dead stacks can be walked through.
	/// </summary>
	public override bool isPassable { get { return isDead; } }


	// ---------------------------------------------------------------------------
	// Public
	// ---------------------------------------------------------------------------

	

	public void Initialize(BattlePlayer player)
	{
		if (initialized)
		{
			return;
		}

		initialized = true;

		// startCount later caps healing in Resurrect mode.
		startCount = count;
		startPlayer = player;
		// Random.Range with int bounds excludes the maximum, so this is 0 or 1.
		specialsAIDelay = UnityEngine.Random.Range(0, 2);

		var scene = BattleScene.current;

		if (creature == null)
		{
			creature = GetComponentInChildren<Creature>();
		}

		if (creature != null)
		{
			creature.Initialize(this);
			creature.LookDefault();
			creature.SetIdle();

			// First call of GetEffectiveAttributes builds the cache, so effects already in the
			// list count toward full health.
			hitPoints = GetEffectiveAttributes().maxHitPoints;
		}

		// The indication is a copy of the scene prototype, parented to the stack and placed one
		// unit lower on z than it.
		var indicationGO = (GameObject)Instantiate(scene.creatureStackIndicationPrototype);

		var transform = indicationGO.transform;
		var parent = this.transform;
		var position = parent.position;

		position.z -= 1.0f;

		transform.position = position;
		transform.parent = parent;

		indication = indicationGO.GetComponent<CreatureStackIndication>();
		// startPlayer is already set, so player resolves to it here.
		indication.SetRightSide(this.player.onRightSide);
		indication.SetCreatureInfo(this);
		indication.SetEffect(CreatureStackEffectIndication.None);
		// Only the count or the boss marker is visible, as indicationType selects; the health bar
		// follows showHealthBar.
		indication.creatureCountOpacity.opacity = indicationType != CreatureStackIndicationType.Count ? 0.0f : 1.0f;
		indication.bossOpacity.opacity = indicationType != CreatureStackIndicationType.Boss ? 0.0f : 1.0f;
		indication.healthBar.opacity.opacity = !showHealthBar ? 0.0f : 1.0f;
	}

	/// <summary>
	/// Moves x and y only, keeping z, then gives the creature the depth the field assigns to that
	/// y.
	/// </summary>
	public void SetPosition(Vector2 position)
	{
		var t = transform;
		var p = t.position;

		p.x = position.x;
		p.y = position.y;

		t.position = p;

		creature.SetZ(BattleScene.current.@field.GetZForY(p.y));
	}

	/// <summary>
	/// Only sets the flag; the next GetEffectiveAttributes call does the rebuild.
	/// </summary>
	public void SetAttributesDirty()
	{
		_isDirty = true;
	}

	/// <summary>
	/// Copies the creature's base attributes and applies each effect in list order when the cache
	/// is new or dirty. On rebuilds the damage taken by the top creature is kept: with maxHitPoints
	/// 10 and hitPoints 7 the difference is -3; an effect raising the maximum to 15 gives 12, one
	/// lowering it to 2 gives max(1, -1) = 1, so a rebuild never kills. Stacks at 0 hit points are
	/// left at 0.
	/// </summary>
	public CreatureAttributes GetEffectiveAttributes()
	{
		bool dontChangeHPCount = false;

		if (_attributes == null)
		{
			_attributes = new CreatureAttributes();
			_isDirty = true;
		}
		else
		{
			dontChangeHPCount = true;
		}

		if (_isDirty)
		{
			// Save difference from maximum hit points
			int maxHPDiff = 0;
			if (dontChangeHPCount)
			{
				maxHPDiff = hitPoints - _attributes.maxHitPoints;
			}

			// Create new attributes
			_attributes.Assign(creature.attributes);
			if (effects != null)
			{
				for (int i = 0; i < effects.Count; ++i)
				{
					effects[i].Affect(_attributes);
				}
			}

			// Reassign maximum hit points if needed
			if (dontChangeHPCount && hitPoints > 0)
			{
				hitPoints = Mathf.Max(1, _attributes.maxHitPoints + maxHPDiff);
			}

			_isDirty = false;
		}

		return _attributes;
	}

	/// <summary>
	/// Applies only effects whose type flags overlap the mask, onto the caller's object; the cached
	/// attributes are untouched.
	/// </summary>
	public void ApplyEffectsToAttributes(CreatureAttributes attrs, CreatureStackEffectType types)
	{
		if (effects == null)
		{
			return;
		}
		
		for (int i = 0; i < effects.Count; ++i)
		{
			if ((effects[i].type & types) != 0)
			{
				effects[i].Affect(attrs);
			}
		}
	}

	public int GetActionPoints()
	{
		// Example: effective speed 5 with 7 points spent gives 0, not -2.
		return hasFinishedTurn ? 0 : Mathf.Max(0, GetEffectiveAttributes().effectiveSpeed - actionPointsSpent);
	}

	/// <summary>
	/// Scans from the newest effect backward: the indication is the single kind every indicating
	/// effect shares, or Both once two kinds differ. The visualization comes from the last effect
	/// in the list that offers one.
	/// </summary>
	public void RefreshEffectIndication()
	{
		var indmentType = CreatureStackEffectIndication.None;
		CreatureStackEffectVisual visual = null;
		CreatureStackEffect visualOwner = null;

		if (effects != null)
		{
			for (int i = effects.Count - 1; i >= 0; --i)
			{
				var type = effects[i].GetIndication();

				if (type == CreatureStackEffectIndication.None)
				{
					continue;
				}

				if (indmentType == CreatureStackEffectIndication.None)
				{
					indmentType = type;
				}
				else if (indmentType != type)
				{
					indmentType = CreatureStackEffectIndication.Both;
					break;
				}
			}

			for (int i = effects.Count - 1; i >= 0; --i)
			{
				visual = effects[i].GetVisualization();

				if (visual != null)
				{
					visualOwner = effects[i];
					break;
				}
			}
		}

		indication.SetEffect(indmentType);

		// The visualization restarts only when its owning effect changes; the old one is stopped
		// with its own cookie before the new one starts.
		if (_currentVisualEffect != visualOwner)
		{
			if (_currentVisual != null)
			{
				_currentVisual.StopVisualization(_currentVisualCookie, this);
			}

			_currentVisualEffect = visualOwner;
			_currentVisual = visual;
			_currentVisualCookie = visual == null ? null : visual.StartVisualization(this);
		}
	}

	/// <summary>
	/// Passing startPlayer, or null, returns the stack to its original owner. The stack moves into
	/// the new player's army lists only for the lists the old player actually held it in, and the
	/// indication flips when the sides differ.
	/// </summary>
	public void SetEffectivePlayer(BattlePlayer player)
	{
		if (player == startPlayer)
		{
			player = null;
		}

		if (player == _effectivePlayer)
		{
			return;
		}

		var oldPlayer = this.player;
		var newPlayer = ! player ? startPlayer : player;

		if (oldPlayer.totalArmy.Remove(this))
		{
			newPlayer.totalArmy.Add(this);
		}

		if (oldPlayer.aliveArmy.Remove(this))
		{
			newPlayer.aliveArmy.Add(this);
		}

		_effectivePlayer = player;

		if (oldPlayer.onRightSide != newPlayer.onRightSide)
		{
			indication.SetRightSide(newPlayer.onRightSide);
		}
	}

	/// <summary>
	/// Threat is the average damage of the default action after refreshing its state, or 0 when
	/// there is none.
	/// </summary>
	public float CalculateThreat()
	{
		var action = this.creature.GetDefaultAction();

		if (action == null)
		{
			return 0.0f;
		}

		action.UpdateState();

		return action.GetAverageDamage(null);
	}

	public static DamageData CalculateDamageData(CreatureStack defender, CreatureStack attacker, ActionBase action, ActionDamage damage, float factor = 1f)
	{
		// Without an attacker the count is 1; no effects are applied and nothing is logged.
		return CalculateDamageData(defender, attacker, ! attacker ? 1 : attacker.count, action, damage.CreateDamageInput(factor), null);
	}

	/// <summary>
	/// Damage = input range * count * defense factor * attack factor * input.damageFactor. Raw
	/// damage skips both factors and uses attackerCount; otherwise an attacker's own count is used
	/// and attackerCount is ignored. Example: range 2-4, 10 creatures, defense 20 with
	/// defenseFactor 1.5 gives 1 - 30 / 100 = 0.7, attack factor 1.2: 16.8-33.6.
	/// </summary>
	private static DamageData CalculateDamageData(CreatureStack defender, CreatureStack attacker, int attackerCount, ActionBase action, DamageInput input, StringBuilder log)
	{
		// Calculate attack power

		var attackFactor = 1.0f;
		int count = 1;

		if (attacker && input.type != ActionDamageType.Raw)
		{
			count = attacker.count;

			var attackerAttrs = attacker.GetEffectiveAttributes();

			attackFactor = attackerAttrs.damageFactor;
		}
		else
		{
			count = attackerCount;
		}

		// Calculate defense power

		var defenseFactor = 1.0f;
		int defense = 0;

		// Only Physical and Magical damage read a defense value; other non-raw types keep defense
		// 0, i.e. factor 1.
		if (defender && input.type != ActionDamageType.Raw)
		{
			var defenderAttrs = defender.GetEffectiveAttributes();

			if (input.type == ActionDamageType.Physical)
			{
				defense = defenderAttrs.physicalDefense;
			}
			else if (input.type == ActionDamageType.Magical)
			{
				defense = defenderAttrs.magicalDefense;
			}

			// Negative defense is ignored so it cannot push damage above the input.
			if (defense < 0)
			{
				defense = 0;
			}

			// Reduction stops at 75%: any defense * defenseFactor of 75 or more yields 0.25.
			defenseFactor = Mathf.Max(0.25f, 1.0f - (defense * defenderAttrs.defenseFactor) / 100.0f);
		} 

		if (log != null)
		{
			// Defense is logged as 1 / factor so it reads like the attack multiplier.
			log.AppendFormat("Attack: {0} vs Defense: {1} ({2})", attackFactor, 1.0f / defenseFactor, defense);
			log.AppendLine();
		}

		// Calculate damage

		var d = new DamageData();

		d.hasDamage = true;
		d.minValue = input.minValue * count * defenseFactor * attackFactor * input.damageFactor;
		d.maxValue = input.maxValue * count * defenseFactor * attackFactor * input.damageFactor;

		// Disallowed criticals force the chance to 0.
		d.criticalPercent = ! input.criticalAllowed ? 0 : input.criticalPercent;

		return d;
	}

	public static DamageData CalculateDamageDataWithEffects(CreatureStack defender, CreatureStack attacker, int attackerCount, ActionBase action, DamageInput input)
	{
		return CalculateDamageDataWithEffects(defender, attacker, attackerCount, action, input, null);
	}

	/// <summary>
	/// Attacker effects adjust the input through AffectDealtDamage, then defender effects through
	/// AffectTakenDamage, in list order; raw input skips both. If effects turn the type into None,
	/// a default DamageData with hasDamage false is returned.
	/// </summary>
	public static DamageData CalculateDamageDataWithEffects(CreatureStack defender, CreatureStack attacker, int attackerCount, ActionBase action, DamageInput input, StringBuilder log)
	{
		// Effect to effective count
		if (input.type != ActionDamageType.Raw && attacker != null && attacker.effects != null)
		{
			for (int i = 0; i < attacker.effects.Count; ++i)
			{
				attacker.effects[i].AffectDealtDamage(action, defender, ref input);
			}
		}

		if (input.type != ActionDamageType.Raw && defender.effects != null)
		{
			for (int i = 0; i < defender.effects.Count; ++i)
			{
				defender.effects[i].AffectTakenDamage(attacker, action, ref input);
			}
		}

		if (log != null)
		{
			log.AppendFormat("Effected: {7} {0}-{1}x{2} = {3}-{4}, Critical: {5}%, Factor: {6}",
				input.minValue, input.maxValue, attackerCount,
				input.minValue * attackerCount, input.maxValue * attackerCount,
				input.criticalPercent, input.damageFactor,
				input.type);
			log.AppendLine();
		}

		if (input.type == ActionDamageType.None)
		{
			return new DamageData();
		}

		// Calculate damage

		return CreatureStack.CalculateDamageData(defender, attacker, attackerCount, action, input, log);
	}

	/// <summary>
	/// Adjusts the rolled integer: attacker effects first, then defender effects, each receiving
	/// the critical flag.
	/// </summary>
	public static int ProcessDamageValueEffects(int value, CreatureStack defender, CreatureStack attacker, ActionBase action, bool critical)
	{
		if (attacker != null && attacker.effects != null)
		{
			for (int i = 0; i < attacker.effects.Count; ++i)
			{
				attacker.effects[i].AffectDealtDamageValue(action, defender, critical, ref value);
			}
		}

		if (defender.effects != null)
		{
			for (int i = 0; i < defender.effects.Count; ++i)
			{
				defender.effects[i].AffectTakenDamageValue(attacker, action, critical, ref value);
			}
		}

		return value;
	}

	/// <summary>
	/// A critical happens when the chance is 100 or more or beats a random 0-100 roll, and
	/// multiplies by 1.5. The value is a uniform point in the range, floored, never below 1: range
	/// 10-20, roll 0.5 and a critical give floor(15 * 1.5) = 22. No damage returns 0.
	/// </summary>
	private int CalculateDamageValueWithEffects(CreatureStack attacker, int attackerCount, ActionBase action, DamageInput input, StringBuilder sb, out bool critical)
	{
		if (sb != null)
		{
			sb.AppendFormat("Initial: {7} {0}-{1}x{2} = {3}-{4}, Critical: {5}%, Factor: {6}",
				input.minValue, input.maxValue, attackerCount,
				input.minValue * attackerCount, input.maxValue * attackerCount,
				input.criticalPercent, input.damageFactor,
				input.type);
			sb.AppendLine();
		}

		var effectDamage = CreatureStack.CalculateDamageDataWithEffects(this, attacker, attackerCount, action, input, sb);

		if (!effectDamage.hasDamage)
		{
			critical = false;
			return 0;
		}

		if (sb != null)
		{
			sb.AppendFormat("Intermediate: {0}-{1}, Critical: {2}%", !effectDamage.hasDamage ? 0.0f : effectDamage.minValue, !effectDamage.hasDamage ? 0.0f : effectDamage.maxValue, effectDamage.criticalPercent);
			sb.AppendLine();
		}

		var critFactor = 1.0f;

		critical = false;

		if (effectDamage.criticalPercent > 0)
		{
			if (effectDamage.criticalPercent >= 100 || effectDamage.criticalPercent > UnityEngine.Random.value * 100.0f)
			{
				critical = true;
				critFactor = 1.5f;
			}
		}

		return Mathf.Max(1, Mathf.FloorToInt(Mathf.Lerp(effectDamage.minValue, effectDamage.maxValue, UnityEngine.Random.value) * critFactor));
	}

	/// <summary>
	/// Healing works on the pooled hit points and rebuilds count and top hit points from the new
	/// total. Max caps the pool at the current count, Resurrect at startCount, other modes leave it
	/// uncapped. Example: maxHitPoints 10, count 3, hitPoints 4 gives 24; healing 15 makes 39; Max
	/// caps it at 30, count (30 - 1) / 10 + 1 = 3, hitPoints 10; Resurrect with startCount 5 keeps
	/// 39, count 4, hitPoints 9.
	/// </summary>
	public void TakeHealing(CreatureStack healer, ActionBase action, int value, CreatureStackHealing mode, AnimationSequence animationSequence)
	{
		if (healer != null)
		{
			// Each healer creature heals the full amount.
			value *= healer.count;
		}

		var maximumHitPoints = GetEffectiveAttributes().maxHitPoints;
		// Hit points above the maximum are set aside and added back afterwards, so healing neither
		// fills them nor loses them.
		var droppedHp = Mathf.Max(0, hitPoints - maximumHitPoints);

		var totalHpValue = Mathf.Max(0, count - 1) * maximumHitPoints + (hitPoints - droppedHp);
		var diff = totalHpValue + value;

		if (mode == CreatureStackHealing.Max)
		{
			diff = Mathf.Min(diff, count * maximumHitPoints);
		}
		else if (mode == CreatureStackHealing.Resurrect)
		{
			diff = Mathf.Min(diff, startCount * maximumHitPoints);
		}

		value = diff - totalHpValue;

		// A cap below the current pool returns without changes or visuals; a zero heal still
		// shows.
		if (value < 0)
		{
			return;
		}

		var count0 = count;
		count = (diff - 1) / maximumHitPoints + 1;

		var hp0 = hitPoints;
		hitPoints = (diff - ((count - 1) * maximumHitPoints)) + droppedHp;


		var scene = BattleScene.current;

		// A changed count shows a stack-growth animation, otherwise a plain heal.
		if (count != count0)
		{
			scene.ShowHealingStack(this, count0, count, value, animationSequence);
		}
		else
		{
			scene.ShowHealing(this, hp0, value, animationSequence);
		}

		indication.SetCreatureInfo(this);
	}

	public int TakeActionDamage(CreatureStack attacker, ActionBase action, ActionDamage damage, float factor, AnimationSequence animationSequence)
	{
		return TakeActionDamage(attacker, ! attacker ? 1 : attacker.count, action, damage, factor, animationSequence);
	}

	/// <summary>
	/// Returns the damage actually applied, at most the stack's pooled hit points; 0 for a dead
	/// stack or when effects or rolls produce nothing.
	/// </summary>
	public int TakeActionDamage(CreatureStack attacker, int attackerCount, ActionBase action, ActionDamage damage, float factor, AnimationSequence animationSequence)
	{
		if (isDead)
		{
			return 0;
		}

		var input = damage.CreateDamageInput(factor);
		var attrs = GetEffectiveAttributes();
		// Pooled hit points of the whole stack, not a maximum.
		var maxHP = (count - 1) * attrs.maxHitPoints + hitPoints;

		bool critical;

		StringBuilder sb = ! debugDamage ? null : new StringBuilder();

		if (sb != null)
		{
			sb.AppendFormat("<color={3}>{0}</color> -> <color={4}>{1}</color> ({2})", !attacker ? null : attacker.creature.metadata.className, this.creature.metadata.className, !action ? "-" : action.className.IfWhiteSpace(action.GetType().Name), !attacker ? "white" : attacker.player.side == PlayerSide.Enemy ? "red" : "blue", player.side == PlayerSide.Enemy ? "red" : "blue");
			sb.AppendLine();
		}

		// Calculate damage

		var value = CalculateDamageValueWithEffects(attacker, attackerCount, action, input, sb, out critical);

		if (sb != null)
		{
			sb.AppendFormat("Value: {0}{1}", value, critical ? ", <color=red>Critical</color>" : string.Empty);
			sb.AppendLine();
		}

		if (value <= 0)
		{
			if (sb != null)
			{
				Debug.Log(sb, base.gameObject);
			}

			return 0;
		}

		// Value effects run after the roll and may cut damage to 0, which stops here.
		value = ProcessDamageValueEffects(value, this, attacker, action, critical);

		if (sb != null)
		{
			sb.AppendFormat("<color=yellow>Final</color>: {0}", value);
			sb.AppendLine();

			Debug.Log(sb, base.gameObject);
		}

		if (value <= 0)
		{
			return 0;
		}

		// Overkill is not reported: a pool of 44 hit by 60 takes 44.
		value = Mathf.Clamp(value, 1, maxHP);

		// Only attacker damage counts: after a hit in round 3, a hit in round 4 adds one, a hit in
		// round 5 resets to 1.
		if (attacker != null)
		{
			var currentRound = BattleScene.current.currentRound;

			if (_lastRoundDamaged + 1 < currentRound)
			{
				consequentDamagesTaken = 1;
			}
			else
			{
				consequentDamagesTaken += 1;
			}

			_lastRoundDamaged = currentRound;
		}

		var doDamage = true;

		// Scripts may change the value and clear doDamage; the else branch below runs Die when the
		// pool is empty or doDamage was cleared.
		creature.RunTakeDamageScripts(animationSequence, attacker, action, !action ? null : action.player, ref value, ref doDamage);

		// Inflict damage

		maxHP -= value;

		var scene = BattleScene.current;

		scene.ShowDamageNumber(this, value, critical);

		if (maxHP > 0 && doDamage != false)
		{
			var maximumHitPoints = attrs.maxHitPoints;
			var count0 = count;

			// Example: maxHitPoints 10, pool 44 minus 15 = 29 gives count (28 / 10) + 1 = 3 and
			// top hit points 29 - 20 = 9. The Min keeps damage from raising the count.
			var count1 = Mathf.Min((maxHP - 1) / maximumHitPoints + 1, count);
			var hitPoints1 = maxHP - ((count1 - 1) * maximumHitPoints);

			if(count1 != count0)
			{
				scene.ShowDamageAndDead(this, hitPoints, hitPoints1, count0, count1, critical, animationSequence);
			}
			else
			{
				scene.ShowDamage(this, hitPoints, hitPoints1, critical, animationSequence);
			}

			count = count1;
			hitPoints = hitPoints1;

			indication.SetCreatureInfo(this);

			// Animation

			var damageAnimation = creature.SetDamaged();

			if (animationSequence != null)
			{
				animationSequence.Monitor(damageAnimation);
			}
		}
		else
		{
			Die(animationSequence, ! attacker ? null : attacker, ! action ? null : action.player);
		}

		// After the scene is told, attacker effects get OnDamageDealt and this stack's effects
		// OnDamageTaken with the final value.
		scene.OnCreatureDamage(this, action, attacker, critical, animationSequence);

		if (attacker != null && attacker.effects != null)
		{
			for (int i = 0; i < attacker.effects.Count; ++i)
			{
				attacker.effects[i].OnDamageDealt(action, this, value, critical, animationSequence);
			}
		}

		if (this.effects != null)
		{
			for (int i = 0; i < this.effects.Count; ++i)
			{
				this.effects[i].OnDamageTaken(attacker, action, value, critical, animationSequence);
			}
		}

		return value;
	}

	/// <summary>
	/// Applies a fixed amount with no effects, rolls or critical chance, clamped to the pooled hit
	/// points; scripts and the hurt animation are optional. The number shown uses customIndicator
	/// when given, otherwise the scene display with the critical flag set.
	/// </summary>
	public void TakeRawDamage(CreatureStack attacker, ActionBase action, int value, bool runScripts, bool animateCreature, AnimationSequence animationSequence, GameObject customIndicator)
	{
		if (isDead || value <= 0)
		{
			return;
		}

		if (debugDamage)
		{
			Debug.Log(string.Format("<color={3}>{0}</color> -> <color={4}>{1}</color> ({2})\n<color=yellow>Raw</color>: {5}\n", !attacker ? null : attacker.creature.metadata.className, this.creature.metadata.className, !action ? "-" : action.className.IfWhiteSpace(action.GetType().Name), !attacker ? "white" : attacker.player.side == PlayerSide.Enemy ? "red" : "blue", player.side == PlayerSide.Enemy ? "red" : "blue", value), base.gameObject);
		}

		var attrs = GetEffectiveAttributes();
		var maxHP = (count - 1) * attrs.maxHitPoints + hitPoints;
		var amount = Mathf.Clamp(value, 1, maxHP);

		if (attacker != null)
		{
			var currentRound = BattleScene.current.currentRound;

			if (_lastRoundDamaged + 1 < currentRound)
			{
				consequentDamagesTaken = 1;
			}
			else
			{
				consequentDamagesTaken += 1;
			}

			_lastRoundDamaged = currentRound;
		}

		var doDamage = true;

		if (runScripts)
		{
			creature.RunTakeDamageScripts(animationSequence, attacker, action, !action ? null : action.player, ref amount, ref doDamage);
		}

		// Inflict damage

		maxHP -= amount;

		if (customIndicator)
		{
			BattleScene.ShowDamageNumber(this, amount, customIndicator);
		}
		else
		{
			BattleScene.current.ShowDamageNumber(this, amount, true);
		}

		if (maxHP > 0 && doDamage != false)
		{
			// Update stack count

			var maximumHitPoints = attrs.maxHitPoints;
			var count0 = count;

			var count1 = Mathf.Min((maxHP - 1) / maximumHitPoints + 1, count);
			var hitPoints1 = maxHP - ((count1 - 1) * maximumHitPoints);

			if (count1 != count0)
			{
				BattleScene.current.ShowDamageAndDead(this, hitPoints, hitPoints1, count0, count1, true, animationSequence);
			}
			else
			{
				BattleScene.current.ShowDamage(this, hitPoints, hitPoints1, true, animationSequence);
			}

			count = count1;
			hitPoints = hitPoints1;

			indication.SetCreatureInfo(this);

			// Animation

			if (animateCreature)
			{
				var damageAnimation = creature.SetDamaged();

				if (animationSequence != null)
				{
					animationSequence.Monitor(damageAnimation);
				}
			}
		}
		else
		{
			Die(animationSequence, !attacker ? null : attacker, ! action ? null : action.player);
		}

		var scene = BattleScene.current;

		scene.OnCreatureDamage(this, action, attacker, false, animationSequence);
	}

	/// <summary>
	/// Empties the stack, removes it from the alive army and moves it into its tile's dead list,
	/// freeing the tile. Death scripts wait for the death animation when there is one and a
	/// sequence to watch it, otherwise they run at once.
	/// </summary>
	public void Die(AnimationSequence animationSequence, CreatureStack killer, BattlePlayer killerPlayer)
	{
		count = 0;
		hitPoints = 0;

		isDead = true;

		player.aliveArmy.Remove(this);

		var scene = BattleScene.current;

		scene.SetCreatureDead(this);

		indication.creatureCountOpacity.opacity = 0.0f;
		indication.bossOpacity.opacity = 0.0f;
		indication.healthBar.opacity.opacity = 0.0f;

		tile.AddDeadCreature(this);
		tile.creature = null;

		var dieAnimation = creature.SetDead();

		if (dieAnimation != null && animationSequence != null)
		{
			animationSequence.Monitor(dieAnimation);
		}

		if (dieAnimation != null && animationSequence != null)
		{
			animationSequence.Finished(dieAnimation, delegate(AnimationSequence aSeq, IAnimation a)
				{
					creature.RunDeathScripts(animationSequence, killer, killerPlayer);
				});
		}
		else
		{
			creature.RunDeathScripts(animationSequence, killer, killerPlayer);
		}
	}

	/// <summary>
	/// Fails unless the stack is dead, has a tile that is free for it and newCount is positive. It
	/// returns to the tile and the alive army at full hit points, with its retaliation count reset.
	/// </summary>
	public bool Resurrect(int newCount)
	{
		var tile = this.tile;

		if (!isDead || ! tile || ! this.tile.IsFreeFor(this) || newCount <= 0)
		{
			return false;
		}

		var scene = BattleScene.current;

		isDead = false;
		tile.RemoveDeadCreature(this);
		scene.field.AssignStackToTile(this, tile);

		player.aliveArmy.Add(this);

		scene.SetCreatureAlive(this);

		count = newCount;
		hitPoints = GetEffectiveAttributes().maxHitPoints;

		creature.LookDefault();
		creature.SetIdle();

		indication.SetCreatureInfo(this);

		creature.SetAlive();

		NewTurn();

		return true;
	}

	/// <summary>
	/// Clears the retaliation counter so the stack can retaliate again.
	/// </summary>
	public void NewTurn()
	{
		_retaliated = 0;
	}

	public void InitializeTurn()
	{
		creature.InitializeTurn();
	}

	public void StartTurn()
	{
	}

	/// <summary>
	/// Returns the default action if the stack may answer the target now, without counting it;
	/// Retaliate does the counting. Targets on the same side, dead stacks and stacks with skipTurn
	/// are refused.
	/// </summary>
	public ActionBase CheckRetaliate(CreatureStack retaliationTarget, bool checkProximity)
	{
		if (retaliationTarget == null || retaliationTarget.player == player || retaliationTarget.isDead || isDead || (_retaliated > 0 && ! GetEffectiveAttributes().custom.Bool("alwaysRetaliate")))
		{
			return null;
		}

		var attr = GetEffectiveAttributes();

		if (attr.custom.Bool("skipTurn"))
		{
			return null;
		}

		// Checking the field first avoids creating the dictionary through the getter.
		if (_perActionData != null && perActionData.ContainsKey(DontRetaliateKey))
		{
			return null;
		}

		if (checkProximity)
		{
			// Adjacency is a tile index difference equal to one of the six offsets in
			// Utilities.Directions.
			var d = tile.index - retaliationTarget.tile.index;
			bool inProximity = false;

			for (int i = 0; i < 6; ++i)
			{
				if (d == Utilities.Directions[i])
				{
					inProximity = true;
					break;
				}
			}

			if (!inProximity)
			{
				return null;
			}
		}

		var action = creature.GetDefaultAction();

		if (action == null)
		{
			return null;
		}

		action.UpdateState();

		if (!action.CanRetaliate())
		{
			return null;
		}

		return action;
	}

	/// <summary>
	/// Adds IsAvailable and CanTarget checks to CheckRetaliate and counts a retaliation only when
	/// an action is returned.
	/// </summary>
	public ActionBase Retaliate(CreatureStack retaliationTarget)
	{
		if (GetEffectiveAttributes().custom.Bool("skipTurn"))
		{
			return null;
		}

		var action = CheckRetaliate(retaliationTarget, true);

		if (action == null || ! action.IsAvailable() || ! action.CanTarget(retaliationTarget.tile))
		{
			return null;
		}

		_retaliated += 1;

		return action;
	}

	public void ShowIndication()
	{
		if (isDead)
		{
			return;
		}

		// Restores the marker chosen at Initialize and hides the order text.
		switch (indicationType)
		{
			case CreatureStackIndicationType.Count:
				indication.creatureCountOpacity.opacity = 1.0f;
				break;
			case CreatureStackIndicationType.Boss:
				indication.bossOpacity.opacity = 1.0f;
				break;
		}

		if (showHealthBar)
		{
			indication.healthBar.opacity.opacity = 1.0f;
		}

		indication.order.opacity = 0.0f;
		indication.effect.opacity = 1.0f;
	}

	public void HideIndication()
	{
		indication.creatureCountOpacity.opacity = 0.0f;
		indication.bossOpacity.opacity = 0.0f;
		indication.healthBar.opacity.opacity = 0.0f;
		indication.order.opacity = 0.0f;
		indication.effect.opacity = 0.0f;
	}

	public void ShowBar()
	{
		if (isDead)
		{
			return;
		}

		indication.healthBar.opacity.opacity = 1.0f;
		indication.order.opacity = 1.0f;
		indication.damageIndicator.Show(true);
	}

	/// <summary>
	/// Living stacks with showHealthBar keep their health bar; dead stacks and others hide it.
	/// </summary>
	public void HideBar()
	{
		indication.order.opacity = 0.0f;
		indication.damageIndicator.Show(false);

		if (! isDead && showHealthBar)
		{
			return;
		}

		indication.healthBar.opacity.opacity = 0.0f;
	}

	public void SetDamageIndicator(ActionBase action)
	{

	}

	public void SetOrder(string value)
	{
		if (isDead)
		{
			return;
		}

		indication.order.text = value;
	}

	public void SetHelpEnabled(bool enabled)
	{
		if (isDead)
		{
			return;
		}

		if (enabled)
		{
			var scene = BattleScene.current;
			var transform = indication.helpVisual.transform;
			// Scales the help visual by the ratio of camera sizes, e.g. world 10 and UI 5 give 2.
			var scale = Mathf.Approximately(scene.uiCamera.orthographicSize, scene.worldCamera.orthographicSize) ? 1.0f : (scene.worldCamera.orthographicSize / scene.uiCamera.orthographicSize);

			transform.localScale = new Vector3(scale, scale, 1.0f);
		}

		indication.helpVisual.opacity = !enabled ? 0.0f : 1.0f;
		indication.helpButton.IsEnabled = enabled;
	}

	public bool CheckHelpClicked()
	{
		return indication.helpButton.fireAction;
	}

	/// <summary>
	/// Creates the list on first use and points the effect's target at this stack.
	/// </summary>
	public void AddEffectToList(CreatureStackEffect effect)
	{
		if (effects == null)
		{
			effects = new List<CreatureStackEffect>(3);
		}

		effect.target = this;
		effects.Add(effect);
	}

	public void NextCreatureTurn(CreatureStack stack)
	{
		creature.RunNextCreatureTurnScripts(stack);
	}

	/// <summary>
	/// Readies the stack for a new turn: no longer waiting or finished, no action points spent.
	/// </summary>
	public void ResetTurn()
	{
		isWaiting = false;
		hasFinishedTurn = false;
		actionPointsSpent = 0;
	}
}
