/*
 * Base for comic-style screens that show full-screen image frames and open chat windows.
 * SwitchFrame creates the next frame fully transparent and waits for textures to load. It then
 * either shows the frame at once or fades it in over about a second above the current frame, which
 * it then destroys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using HSCore;

public abstract class ComicsScreen : MonoBehaviour 
{
	public ChatBase chatPrototype;

	protected PPBackgroundArea _currentFrame;

	protected PPBackgroundArea CreateFrame(PPTextureBundle tex, float z)
	{
		var frame = CreateFrame(z);
		frame.textureBundle = tex;
		return frame;
	}

	protected PPBackgroundArea CreateFrame(float z)
	{
		var gobj = new GameObject("Image");
		gobj.transform.position = new Vector3(0f, 0f, z);
		var trans = gobj.transform;
		trans.parent = transform;
		var cam = PPGraphicsCore.current.camera;
		float imageWFactor = 1f;
		// Fits the UV area to the camera aspect and centres it. Example: aspect 4/3 gives a UV
		// width of about 0.75 starting at about 0.125. At 16/9 the factor is just above 1, so the
		// width stays 1 and the height drops to about 0.999.
		float imageHFactor = cam.aspect * 768f / 1364f;
		if (imageHFactor > 1f)
		{
			imageWFactor /= imageHFactor;
			imageHFactor = 1f;
		}
		var frame = gobj.AddComponent<PPBackgroundArea>();
		frame.uvArea = new Rect(0.5f * (1f - imageHFactor), 0.5f * (1f - imageWFactor), imageHFactor, imageWFactor);
		// The frame covers the orthographic camera's whole view.
		frame.size = new Vector2(2f * cam.orthographicSize * cam.aspect, 2f * cam.orthographicSize);
		frame.RequireUnload();
		return frame;
	}

	protected ChatBase OpenChat()
	{
		return OpenChat(chatPrototype);
	}

	protected ChatBase OpenChat(ChatBase prototype)
	{
		// Chat windows are spawned at z 50, while new frames sit at z 100.
		return (ChatBase)Instantiate(prototype, new Vector3(0f, 0f, 50f), Quaternion.identity);
	}

	protected YieldInstruction SwitchFrame(PPTextureBundle newFrameTex)
	{
		return StartCoroutine(SwitchFrameCoroutine(newFrameTex));
	}

	private IEnumerator SwitchFrameCoroutine(PPTextureBundle newFrameTex)
	{
		var newFrame = CreateFrame(newFrameTex, 100f);
		newFrame.opacity = 0f;
		yield return null;
		while (GlobalSingleton<PPTextureManager>.current.isLoading)
		{
			yield return null;
		}
		// With no current frame, the new one is shown at full opacity without a fade.
		if (_currentFrame == null)
		{
			newFrame.opacity = 1f;
			_currentFrame = newFrame;
			yield break;
		}
		// Moves the old frame 10 units along z so the two frames do not share a depth during the
		// fade.
		_currentFrame.transform.Translate(0f, 0f, 10f);
		const float TransitionTime = 1f;
		while (newFrame.opacity != 1f)
		{
			yield return null;
			// Opacity rises by frame time divided by TransitionTime, reaching full after about one
			// second.
			newFrame.opacity += Time.deltaTime / TransitionTime;
		}
		Destroy(_currentFrame.gameObject);
		_currentFrame = newFrame;
	}

	protected virtual void OnDestroy() 
	{
		// Increments the texture manager's batch when the screen is destroyed.
		GlobalSingleton<PPTextureManager>.current.IncrementBatch();
	}
}
