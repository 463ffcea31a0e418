/*
 * Drives a battle creature's visuals and hooks: it plays idle, move, damage, death and occasional
 * rare sprite animations, flips facing, fades opacity, and passes turn, damage and death events to
 * its CreatureScript components. Awake caches the transform and opacity target, builds the
 * name-to-custom-animation table and requests sounds. Initialize must then run once with the
 * owning stack before the turn and damage methods, because it fills _scripts and binds every
 * action to that stack. SetAction keeps one retained current animation at a time, and Update
 * releases it when it finishes and then runs its stored callback, which returns to idle or applies
 * the dead look.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RalteNex;

public class Creature : MonoBehaviour
{
	public bool isShooter;
	public CreatureAttributes attributes;
	public CreatureAction defaultAction;
	public CreatureAction[] specialActions;
	
	public PPSprite sprite;
	public PPOpacityController opacityController;

	[CreatureAnimationAttribute]
	public string idleAnimation;
	[CreatureAnimationAttribute]
	public string moveAnimation;
	public string moveStartEvent;
	public float moveFps;
	[CreatureAnimationAttribute]
	public string damagedAnimation;
	[CreatureAnimationAttribute]
	public string deathAnimation;
	[PPSoundAlias]
	public string deathSound;

	[CreatureAnimationAttribute]
	public string rareAnimation;
	public float rareInterval;
	public float rareDelta;

	public float visualHeight = 100.0f;

	public float moveSpeed = 150.0f;

	public bool fixedOrientation;
	public bool hideWaitAndDefend;

	public CreatureCustomAnimation[] customAnimations;

	public CreatureSpriteAnimationProperties[] spriteAnimationProperties;

	public PPSpriteBundle[] preloadSpriteBundles;
	public string[] preloadSounds;

	private bool _initialized;
	private string _currentIdleAnimation;
	private bool _isIdle;
	private IPPOpaque _opaque;
	private float _startOpacity;
	private float _waitForRareTime;
	private bool _visible = true;
	private bool _lookLeft;
	/// <summary>
	/// Starts true, so the first visibility change also stops any fade by name, even if none was
	/// started.
	/// </summary>
	private bool _animatingInvisible = true;
	private Transform _transform;
	private CreatureScript[] _scripts;
	private IAnimation _currentAnimation;

	private PPSound _deathSound;
	/// <summary>
	/// Opacity used whenever the creature is shown again; capped at 0.5 by ConfigureDeadVisual
	/// after death and reset to the Awake value by SetAlive.
	/// </summary>
	private float _visibleOpacity = 1.0f;

	/// <summary>
	/// Run by Update once the current animation finishes. It is cleared whenever the animation is
	/// replaced, so a callback never fires for an animation that was cut short.
	/// </summary>
	private System.Action _currentAnimationFinished;

	private Dictionary<string, AnimationBase> _customAnimations;

	private CreatureMetadata _metadata;

	public CreatureMetadata metadata
	{
		get
		{
			if (_metadata == null)
			{
				_metadata = GetComponent<CreatureMetadata>();
			}

			return _metadata;
		}
	}

	public CreatureStack stack { get; set; }
	public bool isLookingLeft { get { return _lookLeft; } }

	public bool isVisible
	{
		get
		{
			return _visible;
		}
		set
		{
			if (_visible == value)
			{
				return;
			}

			_visible = value;

			// A direct visibility change cancels a running fade, so the coroutine cannot keep
			// lowering the opacity that is set below.
			if (_animatingInvisible)
			{
				_animatingInvisible = false;
				StopCoroutine("AnimateInvisible");
			}

			_opaque.opacity = !value ? 0.0f : _visibleOpacity;
		}
	}

	private List<PPSound> _preloadedSounds;

	/// <summary>
	/// When already invisible, this returns unless an instant hide is asked for while a fade is
	/// running; in that case the fade is stopped and opacity drops to 0 at once.
	/// </summary>
	public void MakeInvisible(bool animate)
	{
		if (!_visible)
		{
			if (animate || !_animatingInvisible)
			{
				return;
			}

			_animatingInvisible = false;
			StopCoroutine("AnimateInvisible");
		}

		_visible = false;

		if (animate)
		{
			StartCoroutine("AnimateInvisible");
		}
		else
		{
			_opaque.opacity = 0.0f;
		}
	}

	/// <summary>
	/// Lowers opacity by the frame time each frame, so a fade from 1.0 lasts about one second.
	/// </summary>
	IEnumerator AnimateInvisible()
	{
		_animatingInvisible = true;

		while (_opaque.opacity > 0.0f)
		{
			yield return null;

			_opaque.opacity -= Time.deltaTime;
		}

		_animatingInvisible = false;
	}

	/// <summary>
	/// The sequence is lazy: each action's UpdateState runs only when iteration reaches it, and
	/// defaultAction is yielded first.
	/// </summary>
	public IEnumerable<ActionBase> EnumerateAvailableActions()
	{
		if (defaultAction != null)
		{
			defaultAction.UpdateState();
			if (defaultAction.IsAvailable())
			{
				yield return defaultAction;
			}
		}

		foreach (var s in specialActions)
		{
			if (s == null)
			{
				continue;
			}

			s.UpdateState();
			if (s.IsAvailable())
			{
				yield return s;
			}
		}
	}

	/// <summary>
	/// Passes no finish callback, so movement does not return to idle by itself and the caller must
	/// call SetIdle.
	/// </summary>
	public IAnimation SetMoving()
	{
		var rv = SetAction(moveAnimation, null, moveFps);

		return rv;
	}

	public void SetIdle()
	{
		// Guarded by _isIdle, so callers that need to restart idle (SetIdleAnimation, the
		// rare-clip handler in Update) clear the flag first.
		if (_isIdle)
		{
			return;
		}

		_isIdle = true;

		if (_currentAnimation != null)
		{
			_currentAnimation.Stop();
			_currentAnimation.Release();
			_currentAnimation = null;
			_currentAnimationFinished = null;
		}

		_waitForRareTime = 0.0f;

		// An idle clip set by SetIdleAnimation takes priority over the default idleAnimation.
		var idle = _currentIdleAnimation ?? idleAnimation;
		sprite.Play(idle);
		
		if (spriteAnimationProperties != null)
		{
			// Scanned from the end, so the last entry with a matching name wins; an fps of zero or
			// less leaves the sprite's rate unchanged.
			for (var i = spriteAnimationProperties.Length - 1; i >= 0; --i)
			{
				if (spriteAnimationProperties[i].name == idle)
				{
					if (spriteAnimationProperties[i].fps > 0.0f)
					{
						sprite.Fps(spriteAnimationProperties[i].fps);
					}
					break;
				}
			}
		}

		if (!string.IsNullOrEmpty(rareAnimation))
		{
			var ri = rareInterval;
			var rd = rareDelta;

			if (ri <= 0.0f)
			{
				ri = 5.0f;
			}

			// Random.value is in [0,1], so the factor lies between 1 - rareDelta and 1 +
			// rareDelta; for example, interval 5 and delta 0.2 give a wait of 4 to 6 seconds.
			_waitForRareTime = ri * (1.0f + rd * ((UnityEngine.Random.value * 2) - 1));
		}
	}

	/// <summary>
	/// Public overload: the animation returns the creature to idle when it finishes.
	/// </summary>
	public IAnimation SetAction(string actionName)
	{
		return SetAction(actionName, SetIdle, 0.0f);
	}

	public IAnimation SetDamaged()
	{
		return SetAction(damagedAnimation);
	}

	public IAnimation SetDead()
	{
		PPSoundManager.current.PlaySound(_deathSound);

		// Once the death clip finishes, ConfigureDeadVisual dims the creature and moves it back in
		// depth.
		return SetAction(deathAnimation, ConfigureDeadVisual, 0.0f);
	}

	public void SetAlive()
	{
		_visibleOpacity = _startOpacity;
		_opaque.opacity = _startOpacity;
		isVisible = true;

		SetIdle();
	}

	/// <summary>
	/// A new idle clip restarts playback only if the creature is idle now; otherwise the next
	/// SetIdle picks it up.
	/// </summary>
	public void SetIdleAnimation(string animation)
	{
		var doUpdate = _currentIdleAnimation != animation;

		_currentIdleAnimation = animation;

		if (_isIdle)
		{
			if (doUpdate)
			{
				_isIdle = false;
				SetIdle();
			}
		}
	}

	public ActionBase GetDefaultAction()
	{
		return defaultAction;
	}

	/// <summary>
	/// The x scale is flipped only when facing changes, so its sign stays in step with _lookLeft.
	/// With fixedOrientation the requested direction is ignored and the player's side decides.
	/// </summary>
	public void Look(bool left)
	{
		if (fixedOrientation)
		{
			left = stack.player.onRightSide;
		}

		if (_lookLeft == left)
		{
			return;
		}

		_lookLeft = left;
		
		var scale = sprite.scale;
		scale.x = -scale.x;
		sprite.scale = scale;
	}

	public void LookDefault()
	{
		Look(stack.player.onRightSide);
	}

	/// <summary>
	/// Order matters: scripts are configured, then actions get their owner and are initialized, and
	/// only then do scripts get OnInitialize, so they see ready actions.
	/// </summary>
	public void Initialize(CreatureStack stack)
	{
		if (_initialized)
		{
			return;
		}

		_initialized = true;
		this.stack = stack;

		_scripts = GetComponentsInChildren<CreatureScript>();
		foreach (var s in _scripts)
		{
			s.Configure(stack);
		}

		if (defaultAction != null)
		{
			defaultAction.SetOwner(stack);
			defaultAction.Initialize();
		}

		if (specialActions != null)
		{
			for (var i = 0; i < specialActions.Length; ++i)
			{
				var sa = specialActions[i];

				// Skips the default action if it also appears in the special list, so it is not
				// initialized twice.
				if (sa != null && sa != defaultAction)
				{
					sa.SetOwner(stack);
					sa.Initialize();
				}
			}
		}

		foreach (var s in _scripts)
		{
			s.OnInitialize();
		}
	}

	public void SetZ(float value)
	{
		var t = _transform.position;
		t.z = value;
		_transform.position = t;
	}

	/// <summary>
	/// Actions get the new turn before scripts do.
	/// </summary>
	public void InitializeTurn()
	{
		if (defaultAction != null)
		{
			defaultAction.NewTurn();
		}

		if (specialActions != null)
		{
			foreach (var sa in specialActions)
			{
				if (sa == null)
				{
					continue;
				}

				sa.NewTurn();
			}
		}

		foreach (var s in _scripts)
		{
			s.OnNewTurn();
		}
	}

	/// <summary>
	/// Scripts run in order and share damage and isAlive by reference, so each one sees the changes
	/// made by earlier scripts.
	/// </summary>
	public void RunTakeDamageScripts(AnimationSequence animationSequence, CreatureStack dealer, ActionBase dealerAction, BattlePlayer dealerPlayer, ref int damage, ref bool isAlive)
	{
		for (var i = 0; i < _scripts.Length; ++i)
		{
			var s = _scripts[i].OnTakeDamage(dealerAction, dealer, dealerPlayer, ref damage, ref isAlive);

			if (s != null)
			{
				// When a sequence is given, the script's coroutine is wrapped so the sequence can
				// monitor it, and the wrapper is what gets started.
				if (animationSequence != null)
				{
					var animation = EnumeratorAnimation.Acquire(s);
					animationSequence.Monitor(animation);
					animation.Release();
					s = animation;
				}

				StartCoroutine(s);
			}
		}
	}

	public void RunDeathScripts(AnimationSequence animationSequence, CreatureStack killer, BattlePlayer killerPlayer)
	{
		foreach (var s in _scripts)
		{
			var e = s.OnDeath(killer, killerPlayer);

			if (e != null)
			{
				if (animationSequence != null)
				{
					var animation = EnumeratorAnimation.Acquire(e);
					animationSequence.Monitor(animation);
					animation.Release();
					e = animation;
				}

				StartCoroutine(e);
			}
		}
	}

	public void RunNextCreatureTurnScripts(CreatureStack creature)
	{
		for (var i = 0; i < _scripts.Length; ++i)
		{
			_scripts[i].OnNextCreatureTurn(creature);
		}
	}

	/// <summary>
	/// Looks up a custom animation first and falls back to a sprite clip. The fps comes from
	/// customFps if it is above zero, otherwise from the last matching spriteAnimationProperties
	/// entry, otherwise from the sprite itself; SetMoving with moveFps 0 therefore uses the table.
	/// </summary>
	private IAnimation SetAction(string actionName, System.Action finished, float customFps)
	{
		_isIdle = false;

		if (_currentAnimation != null)
		{
			// The previous animation is only released here, unlike SetIdle, which also stops it.
			_currentAnimation.Release();
			_currentAnimation = null;
			_currentAnimationFinished = null;
		}

		_waitForRareTime = 0.0f;
		
		AnimationBase animation;
		if (_customAnimations != null && _customAnimations.TryGetValue(actionName, out animation))
		{
			// The registered animation is not played directly; the instance that GetAnimation
			// returns is aimed at the creature's own tile.
			var a = AnimationBase.GetAnimation(animation);
			a.SetOwner(stack);
			a.SetTarget(stack.tile);
			_currentAnimation = a;
		}
		else
		{
			sprite.Play(actionName);
			
			if (customFps <= 0.0f && spriteAnimationProperties != null && spriteAnimationProperties.Length > 0)
			{
				for (var i = spriteAnimationProperties.Length - 1; i >= 0; --i)
				{
					if (spriteAnimationProperties[i].name == actionName)
					{
						customFps = spriteAnimationProperties[i].fps;
						break;
					}
				}
			}

			if (customFps > 0.0f)
			{
				sprite.Fps(customFps);
			}

			// Acquire returns null when the sprite has no cookie; then no animation is held, no
			// callback is stored, and the finish callback never runs.
			_currentAnimation = SpriteAnimation.Acquire(sprite).AutoRelease();
		}

		if (_currentAnimation != null)
		{
			// Retained while this creature holds it; the matching Release happens in Update,
			// SetIdle or the next SetAction.
			_currentAnimation.Retain();
			_currentAnimation.Play();
			_currentAnimationFinished = finished;
		}

		return _currentAnimation;
	}

	private void ConfigureDeadVisual()
	{
		// Opacity is capped at 0.5: 1.0 becomes 0.5, while 0.3 stays 0.3.
		var alpha = Mathf.Min(0.5f, _opaque.opacity);
		_opaque.opacity = alpha;
		_visibleOpacity = alpha;

		var t = transform.position;
		t.z = 140.0f;
		transform.position = t;
	}

	void Awake()
	{
		_transform = transform;

		if (sprite != null && sprite.spriteBundle != null)
		{
			sprite.spriteBundle.Preload();
		}

		// An opacity controller is used if one is assigned; otherwise the sprite itself is the
		// opacity target. The starting value is kept for SetAlive.
		_opaque = opacityController ? opacityController : (IPPOpaque)sprite;
		_startOpacity = _opaque.opacity;

		if (customAnimations != null && customAnimations.Length > 0)
		{
			foreach (var a in customAnimations)
			{
				// Entries without a name or an animation are skipped; with duplicate names, the
				// last one wins.
				if (!string.IsNullOrEmpty(a.name) && a.animation != null)
				{
					if (_customAnimations == null)
					{
						_customAnimations = new Dictionary<string, AnimationBase>(customAnimations.Length);
					}

					_customAnimations[a.name] = a.animation;
				}
			}
		}

		// Released again in OnDestroy, along with the preloaded sounds.
		_deathSound = PPSoundManager.current.RequestSound(deathSound);

		if (preloadSpriteBundles != null && preloadSpriteBundles.Length > 0)
		{
			for (int i = preloadSpriteBundles.Length - 1; i >= 0; --i)
			{
				if (preloadSpriteBundles[i] == null)
				{
					continue;
				}

				preloadSpriteBundles[i].Preload();
			}
		}

		if (preloadSounds != null && preloadSounds.Length > 0)
		{
			_preloadedSounds = new List<PPSound>(preloadSounds.Length);

			for (int i = preloadSounds.Length - 1; i >= 0; --i)
			{
				if (string.IsNullOrEmpty(preloadSounds[i]))
				{
					continue;
				}

				_preloadedSounds.Add(PPSoundManager.current.RequestSound(preloadSounds[i]));
			}
		}
	}

	void Update()
	{
		if (_waitForRareTime > 0.0f)
		{
			// The rare-clip timer counts down with the sprite's own time step. When it reaches
			// zero it plays the rare clip, and its finish event returns to idle only if nothing
			// else has taken over in the meantime.
			_waitForRareTime -= sprite.time.dt;
			
			if (_waitForRareTime <= 0.0f)
			{
				_waitForRareTime = 0.0f;
				
				if (!string.IsNullOrEmpty(rareAnimation))
				{
					sprite.Play(rareAnimation);
					sprite.Event("@finished", delegate(string n, PPSprite s)
					{
						if (_isIdle)
						{
							_isIdle = false;
							SetIdle();
						}
					});
				}
			}
		}

		if (_currentAnimation != null && _currentAnimation.isFinished)
		{
			_currentAnimation.Release();
			_currentAnimation = null;

			// The callback is cleared before it is invoked, so a callback that starts a new
			// animation keeps the new callback it stores.
			var f = _currentAnimationFinished;
			_currentAnimationFinished = null;

			if (f != null)
			{
				f();
			}
		}
	}
	
	void OnDestroy()
	{
		if (_deathSound != null)
		{
			PPSoundManager.current.ReleaseSound(_deathSound);
			_deathSound = null;
		}

		if (_preloadedSounds != null)
		{
			for (int i = _preloadedSounds.Count - 1; i >= 0; --i)
			{
				PPSoundManager.current.ReleaseSound(_preloadedSounds[i]);
			}

			_preloadedSounds.Clear();
		}
	}

	void OnDrawGizmos()
	{
		var pos = transform.position;
		// Draws a 20-unit horizontal marker at visualHeight above the creature.
		Gizmos.DrawLine(
			pos + new Vector3(-10.0f, visualHeight, 0.0f),
			pos + new Vector3(10.0f, visualHeight, 0.0f));
	}
}
