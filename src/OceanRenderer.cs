/*
 * Adds a MeshRenderer and gives it a material acquired from the texture bundle, and it also runs
 * in edit mode. Unity calls OnEnable before the first Start, so OnEnable returns early until Start
 * sets _started and calls it itself. After that, each enable reacquires the material, and each
 * disable clears the renderer's material and releases the acquired one.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(
    typeof(MeshFilter)
    )]
public class OceanRenderer : MonoBehaviour 
{
    public PPTextureBundleBase textureBundle;
    
    
    PPMaterial _material;
    Material _effectiveMaterial;
    MeshRenderer _renderer;
    
    bool _started;
    
    public bool isVisible
    {
        get
        {
            return _renderer && _renderer.isVisible;
        }
    }

	void Start ()
	{
	    _started = true;
	    OnEnable();
	}

    void OnEnable()
    {
        if (!_started)
        {
            return;
        }
        
        if (_material == null && textureBundle)
        {
            _material = textureBundle.AcquireMaterial();
            _effectiveMaterial = _material.material;
        }

        // The renderer is added only once and then reused on later enables.
        if (!_renderer)
        {
            _renderer = gameObject.AddComponent<MeshRenderer>();
            _renderer.castShadows = false;
            _renderer.receiveShadows = false;
        }

        _renderer.sharedMaterial = _effectiveMaterial;
        
    }

    void OnDisable()
    {
        if (_renderer)
        {
            _renderer.sharedMaterial = null;
        }
        // The material is detached from the renderer before Release, and _material is nulled so
        // the next OnEnable acquires a new one.
        _effectiveMaterial = null;
        if (_material != null)
        {
            _material.Release();
            _material = null;
        }
    }
}
