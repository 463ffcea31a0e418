/// <summary>
/// The outcome of an action on one target, decided before it is applied: the owner's and the
/// target's effects may turn it into a miss or an evasion.
/// </summary>
public struct ActionState
{
	public ActionResult result;
}

/// <summary>
/// Normal, Success and Apply are one value: the action goes through (the default of a new
/// ActionState). Miss and Evasion stop it.
/// </summary>
public enum ActionResult
{
	Normal = 0,
	Success = Normal,
	Apply = Normal,
	Miss = 1,
	Evasion = 2,
}
