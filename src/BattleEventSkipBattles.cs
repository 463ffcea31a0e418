/// <summary>
/// Debug setting of BattleEvent.skipBattles: None plays battles; Notify wins them at once and
/// shows the reward in an alert; Full wins them at once without the alert.
/// </summary>
public enum BattleEventSkipBattles {
	None,
	Notify,
	Full
}
