/*
 * Animates a change in a creature stack's count as an IAnimation. Configure puts the old count on
 * top and the new one below, uses blue backgrounds for the left player and red for the right, and
 * places the animation at the stack at z 40. Play runs Logic in three stages. First the top fades
 * in over 0.25 s and the bottom is set fully opaque at the end. Then the top grows while fading
 * over 0.5 s. Last, the bottom fades over 0.25 s. With no AnimationSequence attached it destroys
 * itself when finished or stopped; otherwise ReleaseAnimationSequence destroys it.
 */
using UnityEngine;
using System.Collections;

public class CreatureCountAnimation : MonoBehaviour, IAnimation {

	public PPTextMesh countTopText;
	public PPOpacityController countTopOpacity;
	public PPSprite countTopBackground;

	public PPTextMesh countBottomText;
	public PPOpacityController countBottomOpacity;
	public PPSprite countBottomBackground;
	
	bool _isFinished;
	AnimationSequence _animations;

	void IAnimation.Stop() {
		// Stopping halts the coroutine mid-animation and leaves both opacities where they were.
		_isFinished = true;
		StopAllCoroutines();
		if (_animations == null) {
			Destroy(gameObject);
		}
	}

	public bool isFinished {
		get {
			return _isFinished;
		}
	}

	public string currentEvent {
		get{ return null;}
	}

	public void Configure(CreatureStack stack, int from, int to) {

		countTopText.textMesh.text = from.ToString();
		countBottomText.textMesh.text = to.ToString();

		var blue = !stack.player.onRightSide;
		countTopBackground.Play(blue ? "fight_units_blue" : "fight_units_red");
		countBottomBackground.Play(blue ? "fight_units_blue" : "fight_units_red");

		// Z position fix
		var pos = stack.transform.position;
		pos.z = 40;
		transform.position = pos;
	}

	public void SetAnimationSequence(AnimationSequence animationSequence) {
		_animations = animationSequence;
	}

	public void SetOwner(CreatureStack stack) {
		// not used
	}
	public void SetTarget(FieldTile tile) {
		// not used
	}

	public void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Destroy(gameObject);
	}

	public void Play() {
		StartCoroutine("Logic");
	}

	IEnumerator Logic() {

		const float delay = 0.25f;

		var timeLeft = delay;
		while (true) {
			yield return null;
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				countTopOpacity.opacity = 1;
				countBottomOpacity.opacity = 1;
				break;
			}
			// Example: after 0.1 s, timeLeft is 0.15 and the opacity is (0.25 - 0.15) / 0.25 =
			// 0.4.
			countTopOpacity.opacity = (delay - timeLeft) / delay;
		}

		const float time = 0.5f;

		timeLeft = time;

		var tr = countTopOpacity.transform;

		while (true) {
			yield return null;
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				countTopOpacity.opacity = 0;
				break;
			}
			// Scale goes from 1 to 2 as time runs out. At the halfway point, timeLeft is 0.25, so
			// the scale is 1.5 and the opacity is 0.5.
			var s = Mathf.Lerp(2, 1, timeLeft / time);
			tr.localScale = new Vector3(s, s, 1);
			countTopOpacity.opacity = timeLeft / time;
		}

		timeLeft = 0.25f;
		while (true) {
			yield return null;
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				countBottomOpacity.opacity = 0;
				break;
			}
			countBottomOpacity.opacity = timeLeft / 0.25f;
		}

		_isFinished = true;
		if (_animations == null) {
			Destroy(gameObject);
		}
	}
}
