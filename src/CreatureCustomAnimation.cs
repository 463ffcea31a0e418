/// <summary>
/// An animation a creature plays instead of the sprite animation of the same name.
/// </summary>
[System.Serializable]
public class CreatureCustomAnimation
{
	[CreatureAnimation]
	public string name;
	public AnimationBase animation;
}
