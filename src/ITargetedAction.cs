/// <summary>
/// An action whose targets are chosen by a separate targeting component.
/// </summary>
public interface ITargetedAction
{
	ActionTargetingBase GetTargeting();
}
