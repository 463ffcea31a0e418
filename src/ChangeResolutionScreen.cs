/*
 * Changes the screen resolution by loading a dedicated scene; this component applies the stored
 * request there and then returns to the level that was open. A new resolution saves the previous
 * one in PlayerPrefs and marks it unconfirmed, so shouldConfirm is true until Confirm runs. Revert
 * switches back to the saved resolution and counts as confirmed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HSCore;

public class ChangeResolutionScreen : MonoBehaviour
{
	private const string SceneName = "change_resolution";
	private const string WidthKey = "VideoOptions.PrevScreenWidth";
	private const string HeightKey = "VideoOptions.PrevScreenHeight";
	private const string FullScreenKey = "VideoOptions.PrevFullScreen";
	private const string ConfirmedKey = "VideoOptions.Confirmed";

	public static bool shouldConfirm
	{
		get
		{
			// A missing key defaults to 1, so nothing needs confirming until a change has been
			// made.
			return PlayerPrefs.GetInt(ConfirmedKey, 1) == 0;
		}
	}

	/// <summary>
	/// Calls to this method are compiled only into standalone builds.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_STANDALONE")]
	public static void ConfigureResolution()
	{
	}

	static int _width;
	static int _height;
	static bool _fullScreen;
	static int _level;

	/// <summary>
	/// The request is kept in static fields so it survives the scene load that follows.
	/// </summary>
	public static void ChangeResolution(int width, int height, bool fullScreen)
	{
		_width = width;
		_height = height;
		_fullScreen = fullScreen;
		_level = Application.loadedLevel;
		Application.LoadLevel(SceneName);
	}

	public static void Confirm()
	{
		PlayerPrefs.SetInt(ConfirmedKey, 1);
		PlayerPrefs.Save();
	}

	public static void Revert()
	{
		PlayerPrefs.SetInt(ConfirmedKey, 1);
		ChangeResolution(PlayerPrefs.GetInt(WidthKey), PlayerPrefs.GetInt(HeightKey), PlayerPrefs.GetInt(FullScreenKey) != 0);
	}

	private IEnumerator Start()
	{
		yield return null;
		var curRes = Screen.currentResolution;
		// With no request (width or height 0), or when the current mode already matches, this just
		// returns to the stored level.
		if (_width != 0 && _height != 0)
		{
			if (curRes.width != _width || curRes.height != _height || Screen.fullScreen != _fullScreen)
			{
				// A request that matches the saved previous mode is a revert and counts as
				// confirmed. Any other request saves the current mode as the one to revert to.
				if (_width == PlayerPrefs.GetInt(WidthKey) && _height == PlayerPrefs.GetInt(HeightKey) && _fullScreen == (PlayerPrefs.GetInt(FullScreenKey) != 0))
				{
					PlayerPrefs.SetInt(ConfirmedKey, 1);
				}
				else
				{
					PlayerPrefs.SetInt(WidthKey, curRes.width);
					PlayerPrefs.SetInt(HeightKey, curRes.height);
					PlayerPrefs.SetInt(FullScreenKey, Screen.fullScreen ? 1 : 0);
					PlayerPrefs.SetInt(ConfirmedKey, 0);
				}
				PlayerPrefs.Save();
				Screen.SetResolution(_width, _height, _fullScreen, curRes.refreshRate);
				// Waits one frame after setting the resolution before leaving the scene.
				yield return null;
			}
		}
		Application.LoadLevel(_level);
	}
}
