using UnityEngine;

/// <summary>
/// Plays a particle effect kept as a prefab: the first Play makes a copy of `reference` under this
/// object. With no reference, the particle systems on this object and its children are played.
/// </summary>
public class ParticleReference : MonoBehaviour
{
	public GameObject reference;
	/// <summary>
	/// The opacity controller above the particles (NodeEvent sets its visuals' one here). It is
	/// kept, not applied: nothing here fades the particles.
	/// </summary>
	public PPOpacityController opacityController;

	private ParticleSystem[] _systems;

	public void Play()
	{
		var systems = GetSystems();
		for (var i = 0; i < systems.Length; ++i)
		{
			if (systems[i])
			{
				systems[i].Play();
			}
		}
	}

	public void Stop()
	{
		if (_systems == null)
		{
			return;
		}
		for (var i = 0; i < _systems.Length; ++i)
		{
			if (_systems[i])
			{
				_systems[i].Stop();
			}
		}
	}

	/// <summary>
	/// True while some of the particles still live (before Play: false).
	/// </summary>
	public bool IsAlive()
	{
		if (_systems == null)
		{
			return false;
		}
		for (var i = 0; i < _systems.Length; ++i)
		{
			if (_systems[i] && _systems[i].IsAlive())
			{
				return true;
			}
		}
		return false;
	}

	private ParticleSystem[] GetSystems()
	{
		if (_systems != null)
		{
			return _systems;
		}
		if (reference)
		{
			var t = transform;
			var instance = (GameObject)Instantiate(reference, t.position, t.rotation);
			instance.transform.parent = t;
			if (!instance.activeSelf)
			{
				instance.SetActive(true);
			}
			_systems = instance.GetComponentsInChildren<ParticleSystem>(true);
		}
		else
		{
			_systems = GetComponentsInChildren<ParticleSystem>(true);
		}
		return _systems;
	}
}
