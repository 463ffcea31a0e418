/// <summary>
/// One tutorial step: ProcessPhase sees each battle phase, sets done when the step ends, and
/// returns true to make BattleTutorial.ProcessPhase return true.
/// </summary>
public abstract class BattleTutorialState {

	public abstract bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done);
}
