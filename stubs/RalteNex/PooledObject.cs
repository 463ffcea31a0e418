// Stands in for RalteNex.PooledObject<T, TData> of the RalteNex framework: reference-counted
// objects that go back to a per-type pool when the last reference is released, and are reused by
// the next Acquire.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex
{
	public abstract class PooledObject<T, TData> where T : PooledObject<T, TData>
	{
		private static readonly Stack<T> _pool = new Stack<T>();

		private int _references;

		/// <summary>
		/// Takes an object from the pool (or makes one), with one reference, and initializes it.
		/// </summary>
		protected static T AcquireInternal(TData data)
		{
			T item = _pool.Count > 0 ? _pool.Pop() : (T)Activator.CreateInstance(typeof(T), true);
			item._references = 1;
			item.Initialize(data);
			return item;
		}

		protected virtual void Initialize(TData data)
		{
		}

		/// <summary>
		/// Called when the last reference is released, before the object goes back to the pool.
		/// </summary>
		protected virtual void Cleanup()
		{
		}

		public void Retain()
		{
			_references++;
		}

		public void Release()
		{
			if (_references <= 0)
			{
				Debug.LogWarning(typeof(T).Name + " released more often than retained");
				return;
			}
			if (--_references == 0)
			{
				Cleanup();
				_pool.Push((T)this);
			}
		}

		/// <summary>
		/// Releases one reference at the end of the current frame.
		/// </summary>
		public T AutoRelease()
		{
			AutoReleaseQueue.Add(Release);
			return (T)this;
		}
	}

	/// <summary>
	/// Runs the releases that AutoRelease put off, in LateUpdate of an object of its own that lives
	/// across scenes.
	/// </summary>
	internal sealed class AutoReleaseQueue : MonoBehaviour
	{
		private static readonly List<Action> _pending = new List<Action>();
		private static AutoReleaseQueue _runner;

		public static void Add(Action release)
		{
			if (_runner == null)
			{
				var go = new GameObject("RalteNex.AutoReleaseQueue");
				DontDestroyOnLoad(go);
				_runner = go.AddComponent<AutoReleaseQueue>();
			}
			_pending.Add(release);
		}

		private void LateUpdate()
		{
			// Releases may queue more; those wait for the next frame.
			var releases = _pending.ToArray();
			_pending.Clear();
			foreach (var release in releases)
			{
				release();
			}
		}
	}
}
