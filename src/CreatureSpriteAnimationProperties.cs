/// <summary>
/// Per sprite animation settings of a creature: the frame rate to play the named animation at
/// (0 or less keeps the sprite's own).
/// </summary>
[System.Serializable]
public class CreatureSpriteAnimationProperties
{
	[CreatureAnimation]
	public string name;
	public float fps;
}
