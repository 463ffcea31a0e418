// Stand-in for the game engine (UnityEngine): objects, game objects, components and the life cycle
// that the engine runs on them. Draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId = 1;

		internal string _name = "";
		internal bool _destroyed;
		internal bool _destroyQueued;
		readonly int _id = _nextId++;

		public string name {
			get { return this is Component c && !ReferenceEquals(c._gameObject, null) ? c._gameObject._name : _name; }
			set {
				if (this is Component c && !ReferenceEquals(c._gameObject, null)) {
					c._gameObject._name = value;
				} else {
					_name = value;
				}
			}
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && _destroyed); }
		public override int GetHashCode() { return _id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj) && !obj._destroyQueued) {
				obj._destroyQueued = true;
				Engine._destroyQueue.Add(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) {
				go.transform.root.gameObject._dontDestroyOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (var go in Engine._objects.ToArray()) {
				if (!go._destroyed && go.activeInHierarchy && !go.isAsset) {
					foreach (var c in go._components) {
						if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) {
							return c;
						}
					}
				}
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.Clone(original, position, rotation);
		}

		/// <summary>A copy of a plain asset (material, texture...): the engine copies its fields.</summary>
		internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy._destroyQueued = false;
			return copy;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver,
	}

	public enum Space
	{
		World,
		Self,
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _dontDestroyOnLoad;
		internal readonly bool isAsset;
		readonly Transform _transform;

		public int layer { get; set; }
		/// <summary>
		/// Any string is kept as a tag in this stub, unlike Unity, which throws when the tag has
		/// not been defined.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			_name = name;
			isAsset = Engine._assetDepth > 0;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			Engine.Register(this);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _activeSelf; } }

		/// <summary>Active along the whole chain of parents, in a scene (a prefab asset is not).</summary>
		public bool activeInHierarchy { get { return activeChain && !_transform.root.gameObject.isAsset; } }

		/// <summary>Active along the whole chain of parents.</summary>
		internal bool activeChain {
			get {
				if (_destroyed || !_activeSelf) {
					return false;
				}
				var parent = _transform.parent;
				return ReferenceEquals(parent, null) || parent.gameObject.activeChain;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value || _destroyed) {
				return;
			}
			_activeSelf = value;
			Engine.SyncTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			// This stub adds only the first type that a RequireComponent names, while Unity's
			// RequireComponent can name up to three types and adds each one that is missing.
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) {
					AddComponent(req.m_Type0);
				}
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Engine.SyncObject(this);
			return c;
		}

		internal void Attach(Component c)
		{
			c._gameObject = this;
			_components.Add(c);
			if (c is MonoBehaviour mb && !isAsset) {
				Engine._behaviours.Add(mb);
			}
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in _components) {
				if (!c._destroyed && type.IsInstanceOfType(c)) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (var c in _components) {
				if (!c._destroyed && c is T t) {
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>() { return _components.Where(c => !c._destroyed).OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var result = new List<T>();
			Collect(this, includeInactive, result);
			return result.ToArray();
		}

		internal static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
		{
			if (go._destroyed || (!includeInactive && !go.activeChain)) {
				return;
			}
			foreach (var c in go._components) {
				if (!c._destroyed && c is T t) {
					result.Add(t);
				}
			}
			foreach (Transform child in go._transform._children.ToArray()) {
				Collect(child.gameObject, includeInactive, result);
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in _components.ToArray()) {
				if (c is MonoBehaviour mb && !c._destroyed) {
					received |= Engine.CallMethod(mb, methodName, value);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		internal bool _awoken;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject == null ? null : _gameObject.transform; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(List<T> results)
		{
			results.Clear();
			GameObject.Collect(_gameObject, false, results);
		}

		public void SendMessage(string methodName, SendMessageOptions options) { _gameObject.SendMessage(methodName, options); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		internal bool _onEnableCalled;
		internal bool _startCalled;

		public bool enabled {
			get { return _enabled; }
			set {
				if (_enabled != value) {
					_enabled = value;
					if (!ReferenceEquals(_gameObject, null)) {
						Engine.Sync(this);
					}
				}
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; } }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>A running coroutine: a stack of enumerators (nested ones on top) and what it waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		internal readonly IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		internal bool done;
		internal float resumeTime = float.NegativeInfinity;
		internal Coroutine waitingFor;
		internal int lastFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			// As with SendMessage, a method with no parameter may take the call and ignore the value.
			var method = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? (value == null ? null : Engine.FindMethod(GetType(), methodName, 0));
			if (method == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = method.Invoke(this, method.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in _coroutines.ToArray()) {
				if (c.routine == routine) {
					Engine.Stop(c);
				}
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (var c in _coroutines.ToArray()) {
				if (c.methodName == methodName) {
					Engine.Stop(c);
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (var c in _coroutines.ToArray()) {
				Engine.Stop(c);
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();

		public Transform parent {
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Transform root { get { return ReferenceEquals(_parent, null) ? this : _parent.root; } }
		public int childCount { get { return _children.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub, where
		/// Unity throws a UnityException for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return _children[index]; }
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		/// <summary>A child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (var part in name.Split('/')) {
				current = current._children.FirstOrDefault(c => c.gameObject._name == part);
				if (current == null) {
					return null;
				}
			}
			return current;
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			if (!ReferenceEquals(_parent, null)) {
				_parent._children.Remove(this);
			}
			_parent = newParent;
			if (!ReferenceEquals(newParent, null)) {
				newParent._children.Add(this);
			}
			if (worldPositionStays) {
				rotation = rot;
				position = pos;
				Vector3 ps = ReferenceEquals(_parent, null) ? Vector3.one : _parent.lossyScale;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (wasActive != gameObject.activeInHierarchy) {
				Engine.SyncTree(gameObject);
			}
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		public Vector3 lossyScale {
			get { return ReferenceEquals(_parent, null) ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 position {
			get { return ReferenceEquals(_parent, null) ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = ReferenceEquals(_parent, null) ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return ReferenceEquals(_parent, null) ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = ReferenceEquals(_parent, null) ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = FromTo(Vector3.right, value); } }

		static Quaternion FromTo(Vector3 from, Vector3 to)
		{
			Vector3 axis = Vector3.Cross(from, to);
			float angle = Mathf.Atan2(axis.magnitude, Vector3.Dot(from, to)) * Mathf.Rad2Deg;
			return axis.sqrMagnitude < 1e-12f ? (angle > 90f ? Quaternion.AngleAxis(180f, Vector3.forward) : Quaternion.identity) : Quaternion.AngleAxis(angle, axis);
		}

		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) {
				_localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
			} else {
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			}
		}
	}
}
