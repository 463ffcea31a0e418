// Stand-in for the 2D framework's managers: sound (plays nothing, keeps the music and volumes
// asked for), textures (there are none; nothing is ever loading) and the graphics core (the
// main camera, its original size, and the OnPPGraphicsCoreConfigured message to each camera once its scene is built).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A sound asked for by its alias.</summary>
public class PPSound : UnityEngine.Object
{
	public readonly string alias;

	public PPSound(string alias)
	{
		this.alias = alias;
		name = alias;
	}
}

public class PPSoundManager : GlobalSingletonBehaviour<PPSoundManager>
{
	public float musicVolume = 1f;
	public float soundVolume = 1f;

	[NonSerialized] string _music;

	/// <summary>The music playing (null: none).</summary>
	public string music {
		get { return _music; }
	}

	public bool isLoading {
		get { return false; }
	}

	public void PlayMusic(string path, bool loop)
	{
		_music = path;
	}

	public void StopMusic()
	{
		_music = null;
	}

	public PPSound RequestSound(string alias)
	{
		if (string.IsNullOrEmpty(alias)) {
			return null;
		}
		return new PPSound(alias);
	}

	public void PreloadSound(string alias)
	{
	}

	public void PlaySound(PPSound sound)
	{
	}

	public void ReleaseSound(PPSound sound)
	{
	}
}

public enum PPTextureStorage
{
	Full,
	Half,
}

public class PPTextureManager : GlobalSingletonBehaviour<PPTextureManager>
{
	public bool isLoading {
		get { return false; }
	}

	/// <summary>A blank texture standing for the one at path.</summary>
	public Texture RequestTexture(string path, PPTextureStorage storage, object owner, ref object handle)
	{
		var texture = new Texture();
		texture.name = path;
		handle = texture;
		return texture;
	}

	public void ReleaseTexture(object handle, bool unload)
	{
	}

	public void IncrementBatch()
	{
	}

	public void UnloadUnusedTextures()
	{
	}
}

/// <summary>
/// The main camera and its size as the scene set it (originalCameraSize). Each camera gets the
/// OnPPGraphicsCoreConfigured message once, as soon as its scene is built (else on the next Update).
/// </summary>
public class PPGraphicsCore : AutoSingletonBehaviour<PPGraphicsCore>
{
	[NonSerialized] readonly Dictionary<Camera, float> _sizes = new Dictionary<Camera, float>();

	public new Camera camera {
		get { return Camera.main; }
	}

	public float originalCameraSize {
		get {
			var cam = camera;
			return cam == null ? 0f : OriginalSize(cam);
		}
	}

	float OriginalSize(Camera cam)
	{
		float size;
		if (!_sizes.TryGetValue(cam, out size)) {
			size = cam.orthographicSize;
			_sizes[cam] = size;
		}
		return size;
	}

	protected override void DoAwake()
	{
		Engine.SceneLoaded += OnSceneLoaded;
	}

	protected override void DoDestroy()
	{
		Engine.SceneLoaded -= OnSceneLoaded;
	}

	void OnSceneLoaded(string scene)
	{
		if (this != null) {
			ConfigureCameras();
		}
	}

	void Update()
	{
		ConfigureCameras();
	}

	/// <summary>Sends OnPPGraphicsCoreConfigured to each camera not told yet (right after its scene is built).</summary>
	void ConfigureCameras()
	{
		foreach (var cam in new List<Camera>(_sizes.Keys)) {
			if (cam == null) {
				_sizes.Remove(cam);
			}
		}
		_configured.RemoveWhere(c => c == null);
		foreach (var cam in Camera.allCameras) {
			if (!_configured.Contains(cam)) {
				_configured.Add(cam);
				OriginalSize(cam);
				cam.SendMessage("OnPPGraphicsCoreConfigured", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	[NonSerialized] readonly HashSet<Camera> _configured = new HashSet<Camera>();
}
