/// <summary>
/// Object: a creature stack taking its own turn in the initiative line. Creature: an extra turn
/// given to a creature stack (<see cref="InstantCreatureActor"/>), which cannot wait.
/// </summary>
public enum BattleSceneActorType
{
	Object,
	Creature,
}

/// <summary>
/// An entry of the battle's initiative line (<see cref="BattleScene.initiativeLine"/>), sorted by
/// BattleScene.CompareCreatureInitiative.
/// </summary>
public interface IBattleSceneActor
{
	BattleSceneActorType type { get; }

	int initiative { get; }

	/// <summary>
	/// Tie-breaker after initiative (a random number drawn per stack).
	/// </summary>
	float order { get; }

	/// <summary>
	/// Tie-breaker after order: 0 for a stack's own turn. A positive number puts the actor before a
	/// tied actor with 0, and after a tied actor with a smaller positive number.
	/// </summary>
	int extraOrder { get; }

	/// <summary>
	/// Sorted among the waiting actors, at the end of the round.
	/// </summary>
	bool isWaitingOrder { get; }

	/// <summary>
	/// The actor has nothing left to do and leaves the line.
	/// </summary>
	bool expired { get; }

	void StartTurn();

	void FinishTurn();
}
