// Stand-in for the 2D framework's texts, backgrounds, anchors, texture bundles, materials and quad
// meshes. Renders nothing: texts keep their text (on the object's TextMesh), the rest keep what is
// set on them.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A text on the object's TextMesh, with an opacity and a colour.</summary>
public class PPTextMesh : MonoBehaviour
{
	[SerializeField] float _opacity = 1f;
	[SerializeField] Color _color = Color.white;

	[NonSerialized] internal PPOpacityController _listedBy;
	[NonSerialized] TextMesh _textMesh;

	public TextMesh textMesh {
		get {
			if (_textMesh == null) {
				_textMesh = GetComponent<TextMesh>();
				if (_textMesh == null) {
					_textMesh = gameObject.AddComponent<TextMesh>();
				}
			}
			return _textMesh;
		}
	}

	public string text {
		get { return textMesh.text; }
		set { textMesh.text = value ?? string.Empty; }
	}

	public Color color {
		get { return _color; }
		set {
			_color = value;
			textMesh.color = value;
		}
	}

	public float opacity {
		get { return _opacity; }
		set { _opacity = Mathf.Clamp01(value); }
	}

	/// <summary>The opacity seen: its own times that of the controller that lists it.</summary>
	public float effectiveOpacity {
		get { return _listedBy != null ? _opacity * _listedBy.effectiveOpacity : _opacity; }
	}

	public void SetLocalizedText(string key)
	{
		text = key == null ? string.Empty : RalteNex.Localization.GetMessage(key);
	}

	/// <summary>Shows text (the key's message when text is null), wrapped at wrap characters when wrap is above 0.</summary>
	public void SetLocalizedText(string key, string text, int wrap)
	{
		var value = text ?? (key == null ? string.Empty : RalteNex.Localization.GetMessage(key));
		this.text = wrap > 0 ? RalteNex.PPText.WrapRich(value, wrap) : value;
	}
}

/// <summary>A plain text label.</summary>
public class PPTextLabel : MonoBehaviour
{
	[SerializeField] string _text = string.Empty;

	public string text {
		get { return _text; }
		set { _text = value ?? string.Empty; }
	}
}

/// <summary>A picture filling `size` with its texture's uvArea.</summary>
public class PPBackgroundArea : MonoBehaviour
{
	public Vector2 size;
	public Rect uvArea = new Rect(0f, 0f, 1f, 1f);

	[SerializeField] float _opacity = 1f;
	[SerializeField] Vector2 _backgroundSize;
	[SerializeField] Texture _texture;
	[SerializeField] PPTextureBundle _textureBundle;

	public float opacity {
		get { return _opacity; }
		set { _opacity = Mathf.Clamp01(value); }
	}

	public Vector2 backgroundSize {
		get { return _backgroundSize; }
		set { _backgroundSize = value; }
	}

	public Texture texture {
		get { return _texture; }
		set { _texture = value; }
	}

	public PPTextureBundle textureBundle {
		get { return _textureBundle; }
		set { _textureBundle = value; }
	}

	public void RequireUnload()
	{
	}
}

/// <summary>A picture of a material over `size`.</summary>
public class PPBackground : MonoBehaviour
{
	[SerializeField] Material _material;
	[SerializeField] float _opacity = 1f;
	[SerializeField] Vector2 _size;

	public Material material {
		get { return _material; }
		set { _material = value; }
	}

	public float opacity {
		get { return _opacity; }
		set { _opacity = Mathf.Clamp01(value); }
	}

	public Vector2 size {
		get { return _size; }
		set { _size = value; }
	}
}

/// <summary>Pins an object to a screen edge; the screens here keep their positions as built.</summary>
public class PPAnchor : MonoBehaviour
{
	public void Apply()
	{
	}
}

/// <summary>A texture set (no pixels here).</summary>
public class PPTextureBundleBase : UnityEngine.Object
{
	public PPMaterial AcquireMaterial()
	{
		return new PPMaterial(new Material());
	}
}

public class PPTextureBundle : PPTextureBundleBase
{
}

/// <summary>A material handed out by a texture bundle; loaded at once.</summary>
public class PPMaterial
{
	readonly Material _material;

	public PPMaterial(Material material)
	{
		_material = material;
	}

	public bool isLoading {
		get { return false; }
	}

	public Material material {
		get { return _material; }
	}

	public void Release()
	{
	}

	public void RequireUnload()
	{
	}
}

/// <summary>A quad mesh over an area, with a colour per corner.</summary>
public class PPQuadMesh
{
	readonly Mesh _mesh = new Mesh();
	readonly Color32[] _colors = new Color32[4];

	internal PPQuadMesh()
	{
		for (int i = 0; i < _colors.Length; ++i) {
			_colors[i] = new Color32(255, 255, 255, 255);
		}
		_mesh.colors32 = _colors;
	}

	public Mesh Mesh {
		get { return _mesh; }
	}

	public Color32[] Colors {
		get { return _colors; }
	}

	public void Adjust(Rect area, Vector2 scale, Vector2 offset, Rect uv)
	{
	}
}

public static class PPQuadMeshFactory
{
	public static PPQuadMesh Acquire(Rect area, Vector2 scale, Vector2 offset, Rect uv, object owner)
	{
		var mesh = new PPQuadMesh();
		mesh.Adjust(area, scale, offset, uv);
		return mesh;
	}

	public static void Release(PPQuadMesh mesh)
	{
	}
}
