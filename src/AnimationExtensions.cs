/// <summary>
/// Reference counting for animations held beyond one call. Pooled animations (SpriteAnimation,
/// EnumeratorAnimation) count their holders and go back to their pool when the last one releases
/// them. Animations that are scene objects (AnimationBase and the other components) are not
/// counted: they live as long as their game object and end themselves on Stop or when their
/// sequence releases them, so for them Retain and Release change nothing.
/// </summary>
public static class AnimationExtensions {
	/// <summary>
	/// Adds a holder; returns the animation, so that it can be kept in one expression.
	/// </summary>
	public static IAnimation Retain(this IAnimation animation) {
		var sprite = animation as SpriteAnimation;
		if (sprite != null) {
			sprite.Retain();
			return animation;
		}
		var enumerator = animation as EnumeratorAnimation;
		if (enumerator != null) {
			enumerator.Retain();
		}
		return animation;
	}

	/// <summary>
	/// Drops a holder; the animation must not be used by this holder afterwards.
	/// </summary>
	public static void Release(this IAnimation animation) {
		var sprite = animation as SpriteAnimation;
		if (sprite != null) {
			sprite.Release();
			return;
		}
		var enumerator = animation as EnumeratorAnimation;
		if (enumerator != null) {
			enumerator.Release();
		}
	}
}
