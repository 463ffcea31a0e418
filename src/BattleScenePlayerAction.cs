/// <summary>
/// What the current player (a person or the AI) chose to do; BattleScene.ProcessDecision carries
/// it out with <see cref="BattleScene.targetTile"/>.
/// </summary>
public enum BattleScenePlayerAction
{
	None,
	Move,
	Action,
	Wait,
	Defend,
	Skip,
	Activate,
	SelectDefaultAction,
	SelectSpecialAction,
	SelectSpell,
	HintMode,
	Kill,
	KillAll,
	Exit,
}
