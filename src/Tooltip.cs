using System.Collections;
using RalteNex;
using UnityEngine;

/// <summary>
/// A speech-bubble hint placed at a point of a popup (an attribute, a skill). It fills in its
/// text when it starts; when the bubble would leave the screen on the right or at the top it is
/// mirrored to the other side. Close fades it out and removes it.
/// </summary>
public class Tooltip : MonoBehaviour {
	const float FadeTime = 0.15f;
	const int WrapLength = 33;

	/// <summary>The text of the bubble.</summary>
	[System.NonSerialized]
	public string text;
	public TextMesh textMesh;
	/// <summary>Fades the bubble; the one on the object when empty.</summary>
	public PPOpacityController opacityController;

	bool _closing;

	/// <summary>Fades the tooltip out and removes it; later calls do nothing.</summary>
	public void Close() {
		if (_closing) {
			return;
		}
		_closing = true;
		StopAllCoroutines();
		Cleanup();
		if (gameObject.activeInHierarchy) {
			StartCoroutine(Disappear());
		} else {
			Destroy(gameObject);
		}
	}

	/// <summary>Fills in the content; the text is wrapped at 33 characters.</summary>
	protected virtual void Configure() {
		Utilities.SetText(textMesh, PPText.Wrap(text ?? string.Empty, WrapLength));
	}

	/// <summary>Drops what the tooltip holds (button handlers) when it closes.</summary>
	protected virtual void Cleanup() {
	}

	/// <summary>Mirrors the bubble left-right and/or up-down about its point, then its content.</summary>
	protected virtual void Invert(bool invertX, bool invertY) {
		PPSprite sprite = GetComponent<PPSprite>();
		if (sprite != null) {
			Vector2 scale = sprite.scale;
			Vector2 offset = sprite.offset;
			if (invertX) {
				scale.x = -scale.x;
				offset.x = -offset.x;
			}
			if (invertY) {
				scale.y = -scale.y;
				offset.y = -offset.y;
			}
			sprite.scale = scale;
			sprite.offset = offset;
		}
		InvertContent(invertX, invertY);
	}

	/// <summary>Moves the content to the mirrored side: by default the text.</summary>
	protected virtual void InvertContent(bool invertX, bool invertY) {
		if (textMesh == null) {
			return;
		}
		Transform t = textMesh.transform;
		Vector3 p = t.localPosition;
		if (invertX) {
			p.x = -p.x;
		}
		if (invertY) {
			p.y = -p.y;
		}
		t.localPosition = p;
	}

	protected virtual void Awake() {
		if (opacityController == null) {
			opacityController = GetComponent<PPOpacityController>();
		}
		SetOpacity(0f);
	}

	protected virtual IEnumerator Start() {
		Configure();
		bool invertX, invertY;
		CheckScreen(out invertX, out invertY);
		if (invertX || invertY) {
			Invert(invertX, invertY);
		}
		for (float time = 0f; time < FadeTime; time += Time.deltaTime) {
			SetOpacity(time / FadeTime);
			yield return null;
		}
		SetOpacity(1f);
	}

	/// <summary>Whether the bubble passes the right or the top edge of the UI camera's view.</summary>
	void CheckScreen(out bool invertX, out bool invertY) {
		invertX = invertY = false;
		PPSprite sprite = GetComponent<PPSprite>();
		PPGraphicsCore core = AutoSingletonBehaviour<PPGraphicsCore>.current;
		Camera cam = core != null ? core.camera : null;
		if (sprite == null || cam == null) {
			return;
		}
		Rect area = sprite.GetSpriteArea();
		Vector3 position = transform.position;
		Vector3 center = cam.transform.position;
		float halfHeight = cam.orthographicSize;
		float halfWidth = halfHeight * cam.aspect;
		invertX = position.x + area.xMax > center.x + halfWidth;
		invertY = position.y + area.yMax > center.y + halfHeight;
	}

	IEnumerator Disappear() {
		float start = GetOpacity();
		for (float time = 0f; time < FadeTime; time += Time.deltaTime) {
			SetOpacity(Mathf.Lerp(start, 0f, time / FadeTime));
			yield return null;
		}
		Destroy(gameObject);
	}

	float GetOpacity() {
		return opacityController != null ? opacityController.opacity : 1f;
	}

	void SetOpacity(float value) {
		if (opacityController != null) {
			opacityController.opacity = value;
		}
	}
}
