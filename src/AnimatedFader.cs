/*
 * Draws a full-screen quad in a given material whose vertex alpha follows opacity, and fades it in
 * or out over a quarter second. The quad mesh is taken from PPQuadMeshFactory only while opacity
 * is above zero, and it is returned when opacity drops to zero or the object is destroyed. Opacity
 * changes made before Start are stored and applied once Start runs. A fader built with Create is
 * standalone and destroys its own game object after hiding.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class AnimatedFader : MonoBehaviour, IPPOpaque {
	public Material material;
	
	private MeshRenderer _renderer;
	private MeshFilter _filter;
	private PPQuadMesh _mesh;
	private float _opacity;
	private bool _isStarted;
	
	private Camera _camera;
	private bool _standalone;
	
	private bool _hiding;
	private bool _showing;
	/// <summary>
	/// Opacity that ShowCoroutine fades up to.
	/// </summary>
	private float _targetOpacity;
	
	public float opacity {
		get { return this._opacity; }
		set {
			value = Mathf.Clamp01(value);
			if (value == _opacity) {
				return;
			}
			this._opacity = value;
			
			if (this._isStarted) {
				this.UpdateState();
			}
		}
	}
	
	public static AnimatedFader Create (float z, Material material = null) {
		GameObject retObj = new GameObject("AnimatedFader");
		retObj.transform.position = new Vector3(0.0f, 0.0f, z);
		
		AnimatedFader retFader = retObj.AddComponent<AnimatedFader>();
		retFader.material = (material == null ? (Material)Resources.Load("RalteNex/Materials/Black") : material);
		retFader._standalone = true;
		return retFader;
	}
	
	/// <summary>
	/// Ignored while hiding or already showing; it only fades upward, so a target at or below the
	/// current opacity changes nothing. Before Start the target is kept and Start launches the
	/// fade.
	/// </summary>
	public void Show (float opacity) {
		if (this._hiding) {
			return;
		}
		if (!this._showing) {
			this._targetOpacity = Mathf.Clamp01(opacity);
			if (!this._isStarted) {
				return;
			}
			
			if (this.opacity < this._targetOpacity) {
				this.StartCoroutine("ShowCoroutine");
			}
		}
	}
	
	public void Hide () {
		if (this._showing) {
			this.StopCoroutine("ShowCoroutine");
			this._showing = false;
		}
		if (!this._hiding) {
			this._targetOpacity = 0.0f;
			
			if (!this._isStarted) {
				// Before Start there is nothing to animate, so the hide completes at once.
				if (this._standalone) {
					Destroy(this.gameObject);
				} else {
					this.opacity = 0.0f;
				}
				return;
			}
			this.StartCoroutine("HideCoroutine");
		}
	}
	
	private IEnumerator HideCoroutine () {
		this._hiding = true;
		
		do {
			// Dividing by 0.25 makes a fade from 1 to 0 take a quarter second; the do-while steps
			// at least once and the clamped setter ends at exactly 0.
			this.opacity -= Time.deltaTime / 0.25f;
			yield return null;
		} while (this.opacity > 0.0f);
		this._hiding = false;
		
		if (this._standalone) {
			Destroy(this.gameObject);
		}
	}
	
	private IEnumerator ShowCoroutine () {
		this._showing = true;
		for (float f = (this.opacity + Time.deltaTime / 0.25f); f < this._targetOpacity; f += Time.deltaTime / 0.25f) {
			this.opacity = f;
			yield return null;
		}
		// Snaps to the target because the loop stops short of it.
		this.opacity = this._targetOpacity;
		this._showing = false;
	}
	
	public void UpdateCamera () {
		// The current camera is kept while it still renders this object's layer; otherwise the
		// last matching camera in Camera.allCameras is used.
		if (this._camera != null && (this._camera.cullingMask & (1 << this.gameObject.layer)) != 0) {
			return;
		}
		
		Camera foundCam = null;
		Camera[] cameras = Camera.allCameras;
		for (int i = 0; i < cameras.Length; ++i) {
			if ((cameras[i].cullingMask & (1 << this.gameObject.layer)) != 0) {
				foundCam = cameras[i];
			}
		}
		
		if (foundCam != null) {
			this._camera = foundCam;
			if (this._mesh != null) {
				float height = this._camera.orthographicSize;
				float width = this._camera.aspect * height;
				// One unit of margin on each side: orthographic size 5 at aspect 1.6 gives an 18
				// by 12 quad.
				++width;
				++height;
				
				this._mesh.Adjust(new Rect(-width, -height, (2.0f * width), (2.0f * height)), Vector2.one, Vector2.zero, new Rect(0.0f, 0.0f, 1.0f, 1.0f));
			}
			
			Vector3 pos = this._camera.transform.position;
			// Centres the quad on the camera but keeps this object's depth.
			pos.z = this.transform.position.z;
			this.transform.position = pos;
		}
	}

	void Start () {
		this._isStarted = true;
		
		this._filter = this.GetComponent<MeshFilter>();
		if (this._filter == null) {
			this._filter = this.gameObject.AddComponent<MeshFilter>();
		}
		
		this._renderer = this.GetComponent<MeshRenderer>();
		if (this._renderer == null) {
			this._renderer = this.gameObject.AddComponent<MeshRenderer>();
		}
		
		this._renderer.castShadows = false;
		this._renderer.receiveShadows = false;
		this._renderer.sharedMaterial = this.material;
		
		if (this._camera == null) {
			this._camera = Camera.main;
		}
		
		this.UpdateState();
		
		if (this.opacity < this._targetOpacity) {
			this.StartCoroutine("ShowCoroutine");
		}
	}
	
	void OnDestroy () {
		if (this._mesh != null) {
			PPQuadMeshFactory.Release(this._mesh);
		}
	}
	
	void UpdateState () {
		if (this._opacity > 0.0f) {
			if (this._mesh == null) {
				if (!this._standalone) {
					// Non-standalone faders are moved to the origin at depth 5.
					this.transform.position = new Vector3(0.0f, 0.0f, 5.0f);
				}
				
				float height = this._camera.orthographicSize;
				float width = this._camera.aspect * height;
				++width;
				++height;
				
				this._mesh = PPQuadMeshFactory.Acquire(new Rect(-width, -height, (2.0f * width), (2.0f * height)), Vector2.one, Vector2.zero, new Rect(0.0f, 0.0f, 1.0f, 1.0f), this);
				this._filter.mesh = this._mesh.Mesh;
			}
			
			for (int i = this._mesh.Colors.Length - 1; i >= 0; --i) {
				// Alpha is floor(256 * opacity) capped at 255, so 0.5 gives 128 and 1.0 gives 255.
				this._mesh.Colors[i].a = (byte)Mathf.Clamp(Mathf.FloorToInt(256.0f * this._opacity), 0, 255);
			}
			this._mesh.Mesh.colors32 = this._mesh.Colors;
			
			this._renderer.enabled = true;
		} else {
			this._renderer.enabled = false;
			this._filter.mesh = null;
			
			if (this._mesh != null) {
				PPQuadMeshFactory.Release(this._mesh);
				this._mesh = null;
			}
		}
	}
}
