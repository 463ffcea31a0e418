using System.Collections;
using Braveland.GameData;
using UnityEngine;

/// <summary>
/// The loading screen between scenes. LoadLevel fades it in over the current scene, keeps it
/// across the load and loads the scene (by the book's scene name, see ProductsManager); the new
/// scene's start takes it with FinishLoading and fades it out with Hide once it is ready. While it
/// shows it takes every touch.
/// </summary>
public class Loader : MonoBehaviour {
	const float FadeTime = 0.25f;

	static Loader _current;

	/// <summary>Fades the loader's visuals; may be empty.</summary>
	public PPOpacityController opacityController;

	string _level;
	bool _isLoading;

	/// <summary>Shows the loader, then loads the named scene ("worldmap" becomes "b2_worldmap").</summary>
	public static void LoadLevel(string level) {
		Loader loader = _current;
		if (loader == null) {
			loader = Create(ProductsManager.CurrentProduct.LoaderPath);
			loader.opacity = 0f;
		}
		loader._level = level;
		// A second request while the first is still fading in only changes the scene loaded.
		if (loader._isLoading) {
			return;
		}
		loader._isLoading = true;
		loader.StopAllCoroutines();
		loader.StartCoroutine(loader.LoadCoroutine());
	}

	/// <summary>
	/// Called by each scene's start: the loader that brought the scene (one fully shown is made
	/// when the scene was loaded without one). Hide it once the scene is ready.
	/// </summary>
	public static Loader FinishLoading() {
		if (_current == null) {
			Create(ProductsManager.CurrentProduct.LoaderPath).opacity = 1f;
		}
		_current._isLoading = false;
		return _current;
	}

	/// <summary>
	/// Ends the boot: the saved volumes are applied and the main loading screen of the first scene
	/// becomes the loader that the next scene hides.
	/// </summary>
	public static void FinishLoadingMain() {
		SettingsVolumePopup.ApplySaved();
		LoaderMain main = ShowMain();
		if (_current != null && _current != main) {
			Destroy(_current.gameObject);
		}
		_current = main;
		DontDestroyOnLoad(main.gameObject);
		main._isLoading = false;
		main.opacity = 1f;
	}

	/// <summary>Fades the loader out and removes it; stops at once if a new load has started.</summary>
	public IEnumerator Hide() {
		float start = opacity;
		for (float time = 0f; time < FadeTime; time += Time.deltaTime) {
			if (_isLoading || this == null) {
				yield break;
			}
			opacity = Mathf.Lerp(start, 0f, time / FadeTime);
			yield return null;
		}
		if (_isLoading || this == null) {
			yield break;
		}
		opacity = 0f;
		if (_current == this) {
			_current = null;
		}
		Destroy(gameObject);
	}

	/// <summary>The main loading screen of the first scene, made from the book's MainLoaderPath if the scene has none.</summary>
	internal static LoaderMain ShowMain() {
		LoaderMain main = (LoaderMain)FindObjectOfType(typeof(LoaderMain));
		if (main != null) {
			return main;
		}
		GameObject prefab = (GameObject)Resources.Load(ProductsManager.CurrentProduct.MainLoaderPath);
		GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject("LoaderMain");
		go.SetActive(true);
		main = go.GetComponent<LoaderMain>();
		return main != null ? main : go.AddComponent<LoaderMain>();
	}

	protected virtual void Awake() {
		TouchLayerArea area = GetComponent<TouchLayerArea>();
		if (area == null) {
			area = gameObject.AddComponent<TouchLayerArea>();
		}
		area.FullScreen = true;
	}

	protected virtual void OnDestroy() {
		if (_current == this) {
			_current = null;
		}
	}

	/// <summary>How much the loader shows (0 hidden, 1 covering the scene).</summary>
	protected virtual float opacity {
		get { return opacityController != null ? opacityController.opacity : 1f; }
		set {
			if (opacityController != null) {
				opacityController.opacity = value;
			}
		}
	}

	IEnumerator LoadCoroutine() {
		float start = opacity;
		for (float time = 0f; time < FadeTime; time += Time.deltaTime) {
			opacity = Mathf.Lerp(start, 1f, time / FadeTime);
			yield return null;
		}
		opacity = 1f;
		// One frame fully covered, so nothing of the old scene shows while the new one builds.
		yield return null;
		ProductsManager.LoadLevel(_level);
	}

	static Loader Create(string path) {
		GameObject prefab = string.IsNullOrEmpty(path) ? null : (GameObject)Resources.Load(path);
		GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject("Loader");
		go.SetActive(true);
		Loader loader = go.GetComponent<Loader>();
		if (loader == null) {
			loader = go.AddComponent<Loader>();
		}
		DontDestroyOnLoad(go);
		_current = loader;
		return loader;
	}
}
