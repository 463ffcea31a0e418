/*
 * Base behaviour for animations given a creature stack and a field tile; by default it finishes at
 * once, reports no event and does nothing when played.
 */
using UnityEngine;
using RalteNex;

public abstract class AnimationBase : MonoBehaviour, IAnimation {
	protected CreatureStack owner;
	protected FieldTile target;
	
	public static AnimationBase GetAnimation (AnimationBase component) {
		bool unused;
		return AnimationBase.GetAnimation(component, out unused);
	}
	
	/// <summary>
	/// Returns the component itself when its object is active in the scene. Otherwise it
	/// instantiates a copy, activates it and sets instantiated so the caller knows it received a
	/// new object. A null component returns null.
	/// </summary>
	public static AnimationBase GetAnimation (AnimationBase component, out bool instantiated) {
		if (component == null) {
			instantiated = false;
			return null;
		}
		
		GameObject gameObject = component.gameObject;
		if (!gameObject.activeInHierarchy) {
			AnimationBase result = GameObject.Instantiate(component) as AnimationBase;
			if (!result.gameObject.activeSelf) {
				result.gameObject.SetActive(true);
			}
			instantiated = true;
			return result;
		} else {
			instantiated = false;
			return component;
		}
	}
	
	public virtual bool isFinished {
		get { return true; }
	}
	
	public virtual string currentEvent {
		get { return null; }
	}

	public virtual void SetAnimationSequence(AnimationSequence animationSequence) {}
	
	public virtual void SetOwner (CreatureStack stack) {
		this.owner = stack;
	}
	
	public virtual void SetTarget (FieldTile tile) {
		this.target = tile;
	}

	public virtual void ReleaseAnimationSequence(AnimationSequence animationSequence) {}
	
	public virtual void Play () {}
	public virtual void Stop () {}
}
