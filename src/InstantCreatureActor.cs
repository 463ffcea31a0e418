/// <summary>
/// An extra turn for a creature stack, taken right after the turn of the stack that called it
/// (ActionTargetedCall). It copies the caller's place in the initiative line at the time of the
/// call, so once the caller's turn is over and the caller has left the line it is next; the called
/// stack's own turn in the round is left untouched.
/// </summary>
public class InstantCreatureActor : IBattleSceneActor
{
	private readonly int _initiative;
	private readonly float _order;
	private readonly int _extraOrder;
	private readonly bool _isWaitingOrder;
	private bool _finished;

	/// <summary>
	/// The stack that gets the extra turn.
	/// </summary>
	public CreatureStack creature { get; private set; }

	public InstantCreatureActor(CreatureStack creature, CreatureStack current)
	{
		this.creature = creature;
		IBattleSceneActor after = current;
		if (after != null)
		{
			_initiative = after.initiative;
			_order = after.order;
			_isWaitingOrder = after.isWaitingOrder;
			// One more than the caller's (a stack's own turn has 0): it ties with the caller on
			// everything else and sorts ahead of it.
			_extraOrder = after.extraOrder + 1;
		}
		else
		{
			_extraOrder = 1;
		}
	}

	public BattleSceneActorType type { get { return BattleSceneActorType.Creature; } }

	public int initiative { get { return _initiative; } }

	public float order { get { return _order; } }

	public int extraOrder { get { return _extraOrder; } }

	public bool isWaitingOrder { get { return _isWaitingOrder; } }

	/// <summary>
	/// Spent once taken, or when the called stack is gone or dead.
	/// </summary>
	public bool expired { get { return _finished || !creature || creature.isDead; } }

	public void StartTurn()
	{
	}

	public void FinishTurn()
	{
		_finished = true;
	}
}
