/*
 * Plays a named action on the owner creature and fires sounds at configured delays from the start
 * of that action. Finished state and events come from the handle returned by SetAction, which is
 * retained for the run and released by Stop. Awake sorts the sounds by delay with nulls last and
 * requests their sound objects, and OnDestroy releases them. Play fires the zero-delay sounds at
 * once, and the PlaySounds coroutine fires the rest as time passes them.
 */
using UnityEngine;
using System.Collections;
using RalteNex;

public class CreatureAnimation : AnimationBase {
	[CreatureAnimation]
	public string animationName;
	public CreatureAnimationSoundEvent[] sounds;

	IAnimation _cookie;
	/// <summary>
	/// Index of the next delayed sound still to play, or -1 when none is left.
	/// </summary>
	int _soundIndex = -1;
	bool _playingSounds;

	public override bool isFinished {
		get { return _cookie == null || _cookie.isFinished; }
	}

	public override string currentEvent {
		get { return _cookie == null ? null : _cookie.currentEvent; }
	}

	public override void Play() {
		// Assumes an owner has been set; SetOwner here stores it without calling the base method.
		_cookie = owner.creature.SetAction(animationName).Retain();
		if (sounds != null && sounds.Length > 0) {
			_soundIndex = -1;
			// Relies on the sort done in Awake: sounds with zero or negative delay come first and
			// play at once, and the first positive delay marks where the coroutine takes over.
			// Reaching a null means the rest are null too.
			for (int i = 0; i < sounds.Length; ++i) {
				CreatureAnimationSoundEvent sound = sounds[i];
				if (sound == null) {
					break;
				}
				if (sound.delay > 0.0f) {
					_soundIndex = i;
					break;
				}
				GlobalSingleton<PPSoundManager>.current.PlaySound(sound.soundObject);
			}
			if (_soundIndex >= 0) {
				StartCoroutine("PlaySounds");
			}
		}
	}

	public override void Stop() {
		if (_playingSounds) {
			StopCoroutine("PlaySounds");
			_playingSounds = false;
		}
		if (_cookie != null) {
			_cookie.Release();
			_cookie = null;
		}
	}

	public override void SetOwner(CreatureStack stack) {
		owner = stack;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence) {
		Stop();
	}

	void Awake() {
		if (sounds != null) {
			// Nulls sort to the end, which is what lets the loops in this class stop at the first
			// null.
			System.Array.Sort(sounds, delegate(CreatureAnimationSoundEvent x, CreatureAnimationSoundEvent y) {
				if (x == null) {
					return y == null ? 0 : 1;
				}
				if (y == null) {
					return -1;
				}
				if (x.delay < y.delay) {
					return -1;
				}
				if (x.delay > y.delay) {
					return 1;
				}
				return 0;
			});
			foreach (CreatureAnimationSoundEvent sound in sounds) {
				if (sound == null) {
					break;
				}
				sound.soundObject = GlobalSingleton<PPSoundManager>.current.RequestSound(sound.sound);
			}
		}
	}

	void OnDestroy() {
		if (sounds != null) {
			foreach (CreatureAnimationSoundEvent sound in sounds) {
				if (sound == null) {
					continue;
				}
				GlobalSingleton<PPSoundManager>.current.ReleaseSound(sound.soundObject);
				sound.soundObject = null;
			}
		}
	}

	/// <summary>
	/// Ends when the creature action finishes or every sound has played. For delays 0, 0.2 and 0.5,
	/// Play fires the first and sets the index to 1; once 0.25 s has elapsed the 0.2 sound fires
	/// and the index becomes 2. Several sounds passed in one frame all fire in that frame.
	/// </summary>
	IEnumerator PlaySounds() {
		_playingSounds = true;
		float time = 0.0f;
		while (!_cookie.isFinished && _soundIndex >= 0) {
			yield return null;
			time += Time.deltaTime;
			int newIndex = -1;
			for (int i = _soundIndex; i < sounds.Length; ++i) {
				CreatureAnimationSoundEvent sound = sounds[i];
				if (sound == null) {
					break;
				}
				if (sound.delay > time) {
					newIndex = i;
					break;
				}
				GlobalSingleton<PPSoundManager>.current.PlaySound(sound.soundObject);
			}
			_soundIndex = newIndex;
		}
		_playingSounds = false;
	}
}

[System.Serializable]
public class CreatureAnimationSoundEvent {
	[PPSoundAlias]
	public string sound;
	public float delay;
	[System.NonSerialized]
	public PPSound soundObject;
}
