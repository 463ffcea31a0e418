/// <summary>
/// Something that plays over time and can be tracked by an AnimationSequence: it is given an owner
/// and a target, played, polled each frame for the event it raises and for its end, and stopped.
/// </summary>
public interface IAnimation {
	/// <summary>
	/// The event raised in the current frame, or null.
	/// </summary>
	string currentEvent { get; }

	bool isFinished { get; }

	/// <summary>
	/// Called when a sequence starts tracking the animation.
	/// </summary>
	void SetAnimationSequence(AnimationSequence animationSequence);

	/// <summary>
	/// Called when the sequence that tracked the animation is done with it.
	/// </summary>
	void ReleaseAnimationSequence(AnimationSequence animationSequence);

	void SetOwner(CreatureStack owner);

	void SetTarget(FieldTile tile);

	void Play();

	void Stop();
}
