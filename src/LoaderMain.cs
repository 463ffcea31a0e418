using UnityEngine;

/// <summary>
/// The main loading screen shown while the game boots (the prefab at the book's MainLoaderPath):
/// a full-screen picture drawn by its own camera. It is the first Loader; the main menu hides it.
/// The picture is fitted again whenever the camera's size or shape changes.
/// </summary>
public class LoaderMain : Loader {
	public PPBackgroundArea background;

	float _size = -1f;
	float _aspect = -1f;

	protected virtual void Start() {
		Fit();
	}

	protected virtual void Update() {
		Fit();
	}

	/// <summary>
	/// Fits the picture to a camera of the given orthographic size: by default it is stretched
	/// over the whole view.
	/// </summary>
	protected virtual void ConfigureBackground(float newSize) {
		background.uvArea = new Rect(0f, 0f, 1f, 1f);
		background.backgroundSize = new Vector2(2f * camera.aspect * newSize, 2f * newSize);
	}

	protected override float opacity {
		get { return background != null ? background.opacity : base.opacity; }
		set {
			base.opacity = value;
			if (background != null) {
				background.opacity = value;
			}
		}
	}

	void Fit() {
		Camera cam = camera;
		if (cam == null || background == null) {
			return;
		}
		if (cam.orthographicSize == _size && cam.aspect == _aspect) {
			return;
		}
		_size = cam.orthographicSize;
		_aspect = cam.aspect;
		ConfigureBackground(_size);
	}
}
