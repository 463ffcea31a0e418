// Stand-in for the game engine (UnityEngine): the part that is not the engine's scripting API.
// Registries of scenes and Resources that the host fills, the frame loop (Start, Update, coroutines,
// LateUpdate, destruction and scene loads at the end of the frame), cloning, and the finger the host
// puts on the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Game time of one frame at timeScale 1.</summary>
		public const float FrameTime = 1f / 30f;

		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		internal static readonly List<Object> _destroyQueue = new List<Object>();
		internal static int _assetDepth;

		static readonly List<string> _sceneNames = new List<string>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<Object>> _resources = new Dictionary<string, Func<Object>>();
		static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
		static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
		static List<GameObject> _deferred;
		static int _deferDepth;
		static string _pendingScene;

		/// <summary>Called with the scene's name after a scene is built.</summary>
		public static event Action<string> SceneLoaded;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>GAME_DATA_DIR, else data/ under the working folder.</summary>
		public static string DataDirectory {
			get {
				var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				dir = string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : dir;
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>Every game object of the running scenes (prefab assets left out).</summary>
		public static IEnumerable<GameObject> SceneObjects {
			get { return _objects.Where(o => !o._destroyed && !o.isAsset).ToArray(); }
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!_scenes.ContainsKey(name)) {
				_sceneNames.Add(name);
			}
			_scenes[name] = build;
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < _sceneNames.Count ? _sceneNames[index] : null;
		}

		internal static int SceneIndex(string name) { return _sceneNames.IndexOf(name); }

		/// <summary>A Resources path and what builds its asset (built once, on the first Load).</summary>
		public static void RegisterResource(string path, Func<Object> build) { _resources[path] = build; }

		internal static Object LoadResource(string path)
		{
			if (_loaded.TryGetValue(path, out var asset)) {
				return asset;
			}
			if (!_resources.TryGetValue(path, out var build)) {
				return null;
			}
			_assetDepth++;
			try {
				asset = build();
			} finally {
				_assetDepth--;
			}
			if (asset != null && string.IsNullOrEmpty(asset.name)) {
				asset.name = path.Substring(path.LastIndexOf('/') + 1);
			}
			_loaded[path] = asset;
			return asset;
		}

		internal static IEnumerable<string> ResourcePaths { get { return _resources.Keys.ToArray(); } }

		/// <summary>Loads a scene now (the first scene), or at the end of the frame (Application.LoadLevel).</summary>
		public static void LoadScene(string name)
		{
			_pendingScene = name;
			ProcessSceneLoad();
		}

		internal static void RequestScene(string name)
		{
			if (!_scenes.ContainsKey(name)) {
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			_pendingScene = name;
		}

		static void ProcessSceneLoad()
		{
			if (_pendingScene == null) {
				return;
			}
			string name = _pendingScene;
			_pendingScene = null;
			foreach (var go in _objects.ToArray()) {
				if (!go._destroyed && !go.isAsset && ReferenceEquals(go.transform.parent, null) && !go._dontDestroyOnLoad) {
					DestroyNow(go);
				}
			}
			Application._loadedLevelName = name;
			BeginDefer();
			try {
				_scenes[name]();
			} finally {
				EndDefer();
			}
			SceneLoaded?.Invoke(name);
		}

		/// <summary>Runs one frame: input, Start, Update, coroutines, LateUpdate, then the end of the frame.</summary>
		public static void RunFrame()
		{
			Time.Advance();
			Input.NextFrame();
			// A frame here has no FixedUpdate, OnGUI or rendering pass, as Unity's does: it runs
			// only Start, Update, coroutines, LateUpdate, the queued destructions and a pending
			// scene load.
			foreach (var mb in _behaviours.ToArray()) {
				if (!mb._destroyed && !mb._startCalled && mb.isActiveAndEnabled) {
					CallStart(mb);
				}
			}
			foreach (var mb in _behaviours.ToArray()) {
				if (!mb._destroyed && mb._startCalled && mb.isActiveAndEnabled) {
					Call(mb, "Update");
				}
			}
			foreach (var c in _coroutines.ToArray()) {
				if (!c.done && c.lastFrame != Time.frameCount && (c.waitingFor == null || c.waitingFor.done)
					&& Time.time + 1e-4f >= c.resumeTime) {
					Advance(c);
				}
			}
			foreach (var mb in _behaviours.ToArray()) {
				if (!mb._destroyed && mb._startCalled && mb.isActiveAndEnabled) {
					Call(mb, "LateUpdate");
				}
			}
			while (_destroyQueue.Count > 0) {
				var queue = _destroyQueue.ToArray();
				_destroyQueue.Clear();
				foreach (var o in queue) {
					DestroyNow(o);
				}
			}
			ProcessSceneLoad();
		}

		/// <summary>Runs frames for that much game time (at least one frame).</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames && !QuitRequested; ++i) {
				RunFrame();
			}
		}

		/// <summary>Forgets every object, scene, resource and setting (tests start clean with it).</summary>
		public static void Reset()
		{
			// The objects of the last run end as they do when a program quits: OnDisable, OnDestroy.
			_deferred = null;
			_deferDepth = 0;
			foreach (var go in _objects.ToArray()) {
				if (!go._destroyed && !go.isAsset && ReferenceEquals(go.transform.parent, null)) {
					DestroyNow(go);
				}
			}
			foreach (var go in _objects.ToArray()) {
				go._destroyed = true;
				foreach (var c in go._components) {
					c._destroyed = true;
				}
			}
			_objects.Clear();
			_behaviours.Clear();
			_coroutines.Clear();
			_destroyQueue.Clear();
			_sceneNames.Clear();
			_scenes.Clear();
			_resources.Clear();
			_loaded.Clear();
			_pendingScene = null;
			_deferred = null;
			_deferDepth = 0;
			_assetDepth = 0;
			SceneLoaded = null;
			QuitRequested = false;
			Application._loadedLevelName = "";
			Time.Reset();
			Input.Release();
			Input.NextFrame();
			PlayerPrefs.Forget();
		}

		/// <summary>A finger goes down at a screen point (pixels), or moves there while down.</summary>
		public static void TouchDown(Vector2 screenPosition) { Input.Press(screenPosition); }

		/// <summary>The finger leaves the screen.</summary>
		public static void TouchUp() { Input.Release(); }

		// Life cycle

		internal static void Register(GameObject go)
		{
			_objects.Add(go);
			_deferred?.Add(go);
		}

		/// <summary>While a scene or a clone is built, Awake and OnEnable wait until it is whole.</summary>
		internal static void BeginDefer()
		{
			if (_deferDepth++ == 0) {
				_deferred = new List<GameObject>();
			}
		}

		internal static void EndDefer()
		{
			if (--_deferDepth > 0) {
				return;
			}
			var list = _deferred;
			_deferred = null;
			foreach (var go in list) {
				SyncObject(go);
			}
		}

		internal static void SyncTree(GameObject go)
		{
			if (_deferred != null) {
				_deferred.Add(go);
				foreach (Transform child in go.transform) {
					SyncTree(child.gameObject);
				}
				return;
			}
			SyncObject(go);
			foreach (Transform child in go.transform) {
				SyncTree(child.gameObject);
			}
		}

		internal static void SyncObject(GameObject go)
		{
			if (go == null) {
				return;
			}
			if (_deferred != null) {
				_deferred.Add(go);
				return;
			}
			foreach (var c in go._components.ToArray()) {
				Sync(c);
			}
		}

		/// <summary>Brings a component in line with its object's state: Awake, OnEnable, OnDisable.</summary>
		internal static void Sync(Component c)
		{
			if (c._destroyed || c is Transform || _deferred != null) {
				return;
			}
			var go = c.gameObject;
			bool live = !go.isAsset && go.activeInHierarchy;
			if (live && !c._awoken) {
				c._awoken = true;
				if (c is MonoBehaviour) {
					Call(c, "Awake");
				}
				if (c._destroyed) {
					return;
				}
				live = go.activeInHierarchy;
			}
			if (c is Behaviour b && !go.isAsset) {
				bool want = live && b._enabled;
				if (want && !b._onEnableCalled) {
					b._onEnableCalled = true;
					Call(b, "OnEnable");
				} else if (!want && b._onEnableCalled) {
					b._onEnableCalled = false;
					Call(b, "OnDisable");
				}
			}
			if (!live && c is MonoBehaviour mb) {
				mb.StopAllCoroutines();
			}
		}

		static void CallStart(MonoBehaviour mb)
		{
			mb._startCalled = true;
			var method = FindMethod(mb.GetType(), "Start", 0);
			if (method == null) {
				return;
			}
			object result = Invoke(mb, method, null);
			if (result is IEnumerator routine && !mb._destroyed) {
				StartCoroutine(mb, routine, null);
			}
		}

		static void Call(Component c, string name)
		{
			var method = FindMethod(c.GetType(), name, 0);
			if (method != null) {
				Invoke(c, method, null);
			}
		}

		/// <summary>Calls a method by name (SendMessage); false when the object has none.</summary>
		internal static bool CallMethod(MonoBehaviour mb, string name, object value)
		{
			var method = FindMethod(mb.GetType(), name, value == null ? 0 : 1) ?? (value == null ? null : FindMethod(mb.GetType(), name, 0));
			if (method == null) {
				return false;
			}
			object result = Invoke(mb, method, method.GetParameters().Length == 1 ? new[] { value } : null);
			if (result is IEnumerator routine) {
				StartCoroutine(mb, routine, name);
			}
			return true;
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			var key = (type, name, parameters);
			if (_methods.TryGetValue(key, out var found)) {
				return found;
			}
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsAbstract);
				if (found != null) {
					break;
				}
			}
			_methods[key] = found;
			return found;
		}

		static object Invoke(object target, MethodInfo method, object[] args)
		{
			try {
				return method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) {
				return null;
			}
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine, methodName);
			owner._coroutines.Add(c);
			_coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			c.lastFrame = Time.frameCount;
			c.waitingFor = null;
			while (!c.done) {
				var top = c.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					more = false;
					c.stack.Clear();
					c.stack.Push(top);
				}
				if (c.done) {
					return;
				}
				if (!more) {
					c.stack.Pop();
					if (c.stack.Count == 0) {
						Finish(c);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested) {
					c.stack.Push(nested);
					continue;
				}
				if (current is Coroutine other) {
					if (other.done) {
						continue;
					}
					c.waitingFor = other;
					other.waiters.Add(c);
					return;
				}
				// Any yielded value other than an enumerator, a coroutine or WaitForSeconds
				// resumes in the next frame's coroutine pass. That includes WaitForEndOfFrame,
				// which Unity resumes at the end of the same frame, after rendering.
				c.resumeTime = current is WaitForSeconds wait ? Time.time + wait.seconds : float.NegativeInfinity;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			c.owner._coroutines.Remove(c);
			_coroutines.Remove(c);
			foreach (var waiter in c.waiters.ToArray()) {
				if (!waiter.done && waiter.waitingFor == c) {
					Advance(waiter);
				}
			}
		}

		internal static void Stop(Coroutine c)
		{
			if (!c.done) {
				c.stack.Clear();
				Finish(c);
			}
		}

		// Destruction

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj._destroyed) {
				return;
			}
			if (obj is GameObject go) {
				foreach (Transform child in go.transform) {
					DestroyNow(child.gameObject);
				}
				foreach (var c in go._components.ToArray()) {
					DestroyComponent(c);
				}
				go._destroyed = true;
				var parent = go.transform._parent;
				if (!ReferenceEquals(parent, null)) {
					parent._children.Remove(go.transform);
				}
				_objects.Remove(go);
			} else if (obj is Transform) {
				DestroyNow(((Transform)obj).gameObject);
			} else if (obj is Component c) {
				DestroyComponent(c);
				c.gameObject._components.Remove(c);
			} else {
				obj._destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c._destroyed) {
				return;
			}
			if (c is Behaviour b && b._onEnableCalled) {
				b._onEnableCalled = false;
				Call(b, "OnDisable");
			}
			if (c is MonoBehaviour mb) {
				mb.StopAllCoroutines();
				if (mb._awoken) {
					Call(mb, "OnDestroy");
				}
				_behaviours.Remove(mb);
			}
			c._destroyed = true;
		}

		// Cloning (Instantiate)

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (ReferenceEquals(original, null) || original._destroyed) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			var sourceObject = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceObject == null) {
				return original.CloneAsset();
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<(Component, Component)>();
			BeginDefer();
			GameObject copy;
			try {
				copy = CloneTree(sourceObject, null, map, pairs);
				copy._name = sourceObject._name + "(Clone)";
				copy.transform._localPosition = position ?? sourceObject.transform.position;
				copy.transform._localRotation = rotation ?? sourceObject.transform.rotation;
				foreach (var (from, to) in pairs) {
					CopyFields(from, to, from.GetType(), map, 0);
				}
			} finally {
				EndDefer();
			}
			return original is GameObject ? copy : map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var copy = new GameObject(source._name);
			copy._activeSelf = source._activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			map[source.transform] = copy.transform;
			var t = copy.transform;
			t._localPosition = source.transform._localPosition;
			t._localRotation = source.transform._localRotation;
			t._localScale = source.transform._localScale;
			if (parent != null) {
				t._parent = parent;
				parent._children.Add(t);
			}
			foreach (var c in source._components) {
				if (c is Transform || c._destroyed) {
					continue;
				}
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) {
					((Behaviour)cc)._enabled = b._enabled;
				}
				copy.Attach(cc);
				map[c] = cc;
				pairs.Add((c, cc));
			}
			foreach (var child in source.transform._children) {
				CloneTree(child.gameObject, t, map, pairs);
			}
			return copy;
		}

		static readonly HashSet<Type> _engineBases = new HashSet<Type> {
			typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
		};

		/// <summary>Copies what the engine serializes: public and [SerializeField] fields of serializable types.</summary>
		static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (var t = type; t != null && !_engineBases.Contains(t) && t != typeof(object); t = t.BaseType) {
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))
						|| !IsSerializable(f.FieldType)) {
						continue;
					}
					f.SetValue(to, CloneValue(f.GetValue(from), f.FieldType, map, depth));
				}
			}
		}

		static bool IsSerializable(Type t)
		{
			// Every struct counts as serializable here, so its fields are copied on Instantiate.
			// Unity copies only its own built-in structs and those marked [Serializable].
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType) {
				return true;
			}
			if (t.IsArray) {
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				return IsSerializable(t.GetGenericArguments()[0]);
			}
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object CloneValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || type.IsPrimitive || type.IsEnum) {
				return value;
			}
			if (value is Object o) {
				if (o._destroyed) {
					return null;
				}
				return map.TryGetValue(o, out var mapped) ? mapped : o;
			}
			if (depth > 10) {
				return null;
			}
			if (value is Array array) {
				var elementType = type.GetElementType() ?? value.GetType().GetElementType();
				var copy = Array.CreateInstance(elementType, array.Length);
				for (int i = 0; i < array.Length; ++i) {
					copy.SetValue(CloneValue(array.GetValue(i), elementType, map, depth + 1), i);
				}
				return copy;
			}
			var runtime = value.GetType();
			if (value is IList list && runtime.IsGenericType && runtime.GetGenericTypeDefinition() == typeof(List<>)) {
				var elementType = runtime.GetGenericArguments()[0];
				var copy = (IList)Activator.CreateInstance(runtime);
				foreach (var item in list) {
					copy.Add(CloneValue(item, elementType, map, depth + 1));
				}
				return copy;
			}
			if (runtime.IsValueType) {
				object boxed = RuntimeHelpers.GetUninitializedObject(runtime);
				foreach (var f in runtime.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					f.SetValue(boxed, CloneValue(f.GetValue(value), f.FieldType, map, depth + 1));
				}
				return boxed;
			}
			var instance = runtime.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(runtime, true) : RuntimeHelpers.GetUninitializedObject(runtime);
			CopyFields(value, instance, runtime, map, depth + 1);
			return instance;
		}
	}
}
