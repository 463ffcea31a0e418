// Replacement for the framework's singleton helpers. SingletonBehaviour<T> is the instance in the
// current scene; GlobalSingletonBehaviour<T> and AutoSingletonBehaviour<T> make their own object on the
// first `current` and keep it across scenes; GlobalSingleton<T> and Singleton<T> hand out one instance
// (for a component type, the one kept on its own object across scenes).
using System;
using UnityEngine;

/// <summary>The one instance of T in the current scene, set when it awakes.</summary>
public abstract class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _current;

	public static T current {
		get {
			if (_current == null) {
				_current = (T)FindObjectOfType(typeof(T));
			}
			return _current;
		}
		set { _current = value; }
	}

	protected virtual void Awake()
	{
		_current = this as T;
		DoAwake();
	}

	protected virtual void OnDestroy()
	{
		if (ReferenceEquals(_current, this)) {
			_current = null;
		}
		DoDestroy();
	}

	protected virtual void DoAwake() { }

	protected virtual void DoDestroy() { }
}

/// <summary>The one instance of T for the whole run, made on first use and kept across scenes.</summary>
public abstract class GlobalSingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _current;

	public static T current {
		get {
			if (_current == null) {
				_current = GlobalInstances.Find(typeof(T)) as T ?? (T)GlobalInstances.Create(typeof(T));
			}
			return _current;
		}
	}

	protected virtual void Awake()
	{
		if (_current != null && !ReferenceEquals(_current, this)) {
			Destroy(gameObject);
			return;
		}
		_current = this as T;
		DontDestroyOnLoad(gameObject);
		DoAwake();
	}

	protected virtual void OnDestroy()
	{
		if (ReferenceEquals(_current, this)) {
			_current = null;
			DoDestroy();
		}
	}

	protected virtual void DoAwake() { }

	protected virtual void DoDestroy() { }
}

/// <summary>Like GlobalSingletonBehaviour: made on the first `current`, kept across scenes.</summary>
public abstract class AutoSingletonBehaviour<T> : GlobalSingletonBehaviour<T> where T : MonoBehaviour
{
}

/// <summary>One instance of T: a plain object, or for a component the one kept across scenes.</summary>
public abstract class GlobalSingleton<T> where T : class
{
	static T _current;

	public static T current {
		get {
			if (_current == null || (_current is UnityEngine.Object o && o == null)) {
				_current = GlobalInstances.Find(typeof(T)) as T ?? (T)GlobalInstances.Create(typeof(T));
			}
			return _current;
		}
	}
}

/// <summary>One instance of T, as GlobalSingleton.</summary>
public abstract class Singleton<T> where T : class
{
	public static T current { get { return GlobalSingleton<T>.current; } }
}

static class GlobalInstances
{
	/// <summary>The live component of that type kept across scenes, if there is one.</summary>
	public static object Find(Type type)
	{
		if (!typeof(Component).IsAssignableFrom(type)) {
			return null;
		}
		return UnityEngine.Object.FindObjectOfType(type);
	}

	public static object Create(Type type)
	{
		if (!typeof(Component).IsAssignableFrom(type)) {
			return Activator.CreateInstance(type, true);
		}
		var go = new GameObject(type.Name);
		UnityEngine.Object.DontDestroyOnLoad(go);
		return go.AddComponent(type);
	}
}
