/// <summary>
/// A move that a battle tutorial plays for a stack (BattleTutorial.Command) or makes the player
/// do (BattleTutorial.WaitForUser); each maps to a BattleScenePlayerAction.
/// </summary>
public enum BattleTutorialCommand {
	Move,
	Action,
	Defense,
	EndTurn,
	SelectSpecial
}
