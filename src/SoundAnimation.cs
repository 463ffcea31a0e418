/// <summary>
/// Plays a sound requested in Awake and released in OnDestroy. It reports itself finished at once
/// with no event, and releasing its sequence does nothing.
/// </summary>
public class SoundAnimation : AnimationBase
{
	[PPSoundAlias]
	public string sound;

	private PPSound _sound;

	void Awake()
	{
		_sound = PPSoundManager.current.RequestSound(sound);
	}

	void OnDestroy()
	{
		PPSoundManager.current.ReleaseSound(_sound);
	}

	#region implemented abstract members of IAnimation

	public override string currentEvent
	{
		get
		{
			return null;
		}
	}
	
	public override bool isFinished
	{
		get
		{
			return true;
		}
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {}

	public override void Play()
	{
		PPSoundManager.current.PlaySound(_sound);
	}

	#endregion
}
