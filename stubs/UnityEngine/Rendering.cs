// Stand-in for the game engine (UnityEngine): the camera, renderers, meshes, materials, text meshes,
// particles and animations. They keep what is set on them and draw nothing; the camera maps screen
// points to the world and back for real.
using System;
using System.Linq;

namespace UnityEngine
{
	/// <summary>An orthographic camera; its view is orthographicSize high and aspect times that wide.</summary>
	public class Camera : Behaviour
	{
		[SerializeField] float _orthographicSize = 5f;
		[SerializeField] float _aspect = -1f;
		[SerializeField] float _depth;
		[SerializeField] int _cullingMask = -1;

		public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
		public float depth { get { return _depth; } set { _depth = value; } }
		public int cullingMask { get { return _cullingMask; } set { _cullingMask = value; } }

		/// <summary>The screen's width over its height unless set.</summary>
		public float aspect {
			get { return _aspect > 0f ? _aspect : (float)Screen.width / Screen.height; }
			set { _aspect = value; }
		}

		public static Camera[] allCameras {
			get {
				return Engine.SceneObjects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Camera>())
					.Where(c => c.enabled).OrderBy(c => c.depth).ToArray();
			}
		}

		public static Camera main {
			get {
				var cameras = allCameras;
				return cameras.FirstOrDefault(c => c.tag == "MainCamera") ?? cameras.FirstOrDefault();
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
			var offset = new Vector3((position.x / Screen.width * 2f - 1f) * halfWidth, (position.y / Screen.height * 2f - 1f) * halfHeight, position.z);
			return transform.position + transform.rotation * offset;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
			return new Vector3((local.x / halfWidth + 1f) / 2f * Screen.width, (local.y / halfHeight + 1f) / 2f * Screen.height, local.z);
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool _enabled = true;
		[SerializeField] Material _sharedMaterial;
		Material _material;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }

		/// <summary>Nothing is culled: a renderer is visible while it is on.</summary>
		public bool isVisible { get { return _enabled && gameObject.activeInHierarchy; } }

		public Material sharedMaterial { get { return _sharedMaterial; } set { _sharedMaterial = value; _material = null; } }

		/// <summary>The renderer's own copy of its shared material, made on first use.</summary>
		public Material material {
			get {
				if (_material == null && _sharedMaterial != null) {
					_material = new Material(_sharedMaterial);
				}
				return _material ?? _sharedMaterial;
			}
			set { _sharedMaterial = value; _material = null; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh _sharedMesh;

		public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }
		public Mesh mesh { get { return _sharedMesh; } set { _sharedMesh = value; } }
	}

	public class Mesh : Object
	{
		public Color32[] colors32 { get; set; } = new Color32[0];
	}

	public class Material : Object
	{
		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
		}

		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }

		public void SetFloat(string name, float value) { }

		internal override Object CloneAsset() { return new Material(this); }
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
	}

	public class Texture : Object
	{
		public TextureWrapMode wrapMode { get; set; }
	}

	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight,
	}

	public class TextMesh : Component
	{
		[SerializeField] string _text = "";
		[SerializeField] TextAnchor _anchor;
		[SerializeField] float _characterSize = 1f;
		[SerializeField] Color _color = Color.white;

		public string text { get { return _text; } set { _text = value; } }
		public TextAnchor anchor { get { return _anchor; } set { _anchor = value; } }
		public float characterSize { get { return _characterSize; } set { _characterSize = value; } }
		public Color color { get { return _color; } set { _color = value; } }
	}

	/// <summary>
	/// Emits nothing, but keeps its timing: unless played before, it starts on the first Stop or
	/// IsAlive while its object is active (the engine plays it on awake); it emits for duration
	/// seconds (or until Stop when it loops) and is alive while its last particles live,
	/// startLifetime seconds more.
	/// </summary>
	public class ParticleSystem : Component
	{
		[SerializeField] float _emissionRate = 10f;
		[SerializeField] float _startSpeed = 5f;
		[SerializeField] float _duration = 1f;
		[SerializeField] float _startLifetime = 1f;
		[SerializeField] bool _loop;
		[SerializeField] bool _playOnAwake = true;
		float _playedAt = float.NaN;
		float _stoppedAt = float.NaN;

		public float emissionRate { get { return _emissionRate; } set { _emissionRate = value; } }
		public float startSpeed { get { return _startSpeed; } set { _startSpeed = value; } }

		public void Play()
		{
			_playedAt = Time.time;
			_stoppedAt = float.NaN;
		}

		public void Stop()
		{
			Begin();
			if (!float.IsNaN(_playedAt) && float.IsNaN(_stoppedAt)) {
				_stoppedAt = Math.Min(Time.time, _loop ? float.MaxValue : _playedAt + _duration);
			}
		}

		public bool IsAlive()
		{
			Begin();
			if (float.IsNaN(_playedAt)) {
				return false;
			}
			float end = !float.IsNaN(_stoppedAt) ? _stoppedAt : _loop ? float.MaxValue : _playedAt + _duration;
			return Time.time < end + _startLifetime;
		}

		void Begin()
		{
			if (_playOnAwake && float.IsNaN(_playedAt) && float.IsNaN(_stoppedAt) && gameObject.activeInHierarchy) {
				_playOnAwake = false;
				Play();
			}
		}
	}

	/// <summary>A legacy animation: its clip is length seconds long and animates nothing.</summary>
	public class Animation : Behaviour
	{
		[SerializeField] float _length;
		float _playedAt = float.NaN;

		public bool Play()
		{
			if (_length <= 0f) {
				return false;
			}
			_playedAt = Time.time;
			return true;
		}

		public void Stop() { _playedAt = float.NaN; }

		public bool isPlaying { get { return !float.IsNaN(_playedAt) && Time.time < _playedAt + _length; } }
	}

	public class Animator : Behaviour
	{
		public string currentState { get; private set; }

		public void Play(string stateName) { currentState = stateName; }
	}

	/// <summary>Editor drawing aids: they keep what is set and draw nothing.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
