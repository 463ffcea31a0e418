/*
 * A projectile visual made of an optional sprite, particle systems and particle references. Show
 * and Hide record the wanted visibility, but before Start they only set the flag. Start then finds
 * the sprite and opacity target and applies whichever state was asked for last.
 */
using UnityEngine;

public class SpriteProjectile : ProjectileBase
{
	public ParticleSystem[] particles;
	public ParticleReference[] particleReferences;
	[PPSpriteProperty]
	public string spriteAnimation;

	private PPSprite _sprite;
	private IPPOpaque _opaque;
	private bool _visible;
	private bool _started;

	/// <summary>
	/// True only while the projectile is hidden but some particles are still alive, so a hidden
	/// projectile keeps reporting that it is hiding until its particles die out.
	/// </summary>
	public override bool isHiding
	{
		get
		{
			if (_visible)
			{
				return false;
			}

			if (particles != null)
			{
				for (int i = 0, iMax = particles.Length; i < iMax; ++i)
				{
					if (particles[i] != null && particles[i].IsAlive())
					{
						return true;
					}
				}
			}

			if (particleReferences != null)
			{
				for (int i = 0, iMax = particleReferences.Length; i < iMax; ++i)
				{
					if (particleReferences[i] != null && particleReferences[i].IsAlive())
					{
						return true;
					}
				}
			}

			return false;
		}
	}

	public override void Show()
	{
		_visible = true;

		if (!_started)
		{
			return;
		}

		if (_opaque != null)
		{
			// Opacity and the clip come back before the particles restart.
			_opaque.opacity = 1.0f;
		}

		if (_sprite != null && !string.IsNullOrEmpty(spriteAnimation))
		{
			_sprite.Play(spriteAnimation);
		}

		if (particles != null)
		{
			foreach (var p in particles)
			{
				p.Play();
			}
		}

		if (particleReferences != null)
		{
			foreach (var p in particleReferences)
			{
				p.Play();
			}
		}
	}

	public override void Hide()
	{
		_visible = false;
		
		if (!_started)
		{
			return;
		}
		
		if (particles != null)
		{
			foreach (var p in particles)
			{
				p.Stop();
			}
		}

		if (particleReferences != null)
		{
			foreach (var p in particleReferences)
			{
				p.Stop();
			}
		}

		if (_opaque != null)
		{
			_opaque.opacity = 0.0f;
		}

		if (_sprite != null && !string.IsNullOrEmpty(spriteAnimation))
		{
			// Playing null clears the clip. This is skipped when no clip name is known, and then
			// the sprite keeps what it was showing.
			_sprite.Play(null);
		}
	}

	void Start()
	{
		_started = true;
		_sprite = GetComponent<PPSprite>();
		_opaque = GetComponent<PPOpacityController>();

		// With no opacity controller, the sprite itself is the opacity target.
		if (_opaque == null)
		{
			_opaque = _sprite;
		}

		if (_sprite != null && string.IsNullOrEmpty(spriteAnimation))
		{
			// Falls back to the sprite's start clip, so Show has a clip to replay.
			spriteAnimation = _sprite.startSprite;
		}

		if (_visible)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}
}
