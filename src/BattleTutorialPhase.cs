/// <summary>
/// The points of a battle at which BattleScene.tutorial.ProcessPhase is asked whether to hold.
/// </summary>
/// <remarks>
/// The tutorial states compare phases with &lt; and &gt;, so the order is part of the meaning:
/// <list type="bullet">
/// <item>SelectStart, where the player is choosing, lies strictly between DefendStart and
/// AttackEnd, the span in which a forced player move (WaitForUserState) keeps waiting;</item>
/// <item>ActionStart lies strictly between SpecialPopupStart and SpecialPopupEnd, so the start of
/// an action finishes a forced choice that is already made and does not finish one still
/// pending;</item>
/// <item>SelectEnd lies after both spans, so the player's choice is always checked there.</item>
/// </list>
/// </remarks>
public enum BattleTutorialPhase {
	/// <summary>A stack's turn begins.</summary>
	TurnStart,
	/// <summary>The computer player is about to decide (a scripted command is injected here).</summary>
	Decide,
	/// <summary>A stack begins to defend.</summary>
	DefendStart,
	/// <summary>The player begins to choose an action.</summary>
	SelectStart,
	/// <summary>An attack and its answer have finished.</summary>
	AttackEnd,
	/// <summary>The hero's spell popup opens.</summary>
	SpecialPopupStart,
	/// <summary>The chosen action begins.</summary>
	ActionStart,
	/// <summary>The hero's spell popup closes.</summary>
	SpecialPopupEnd,
	/// <summary>The player has chosen (BattleScene.playerAction and targetTile are set).</summary>
	SelectEnd,
	/// <summary>The battle is over.</summary>
	BattleEnd
}
