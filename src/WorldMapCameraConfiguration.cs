/*
 * Shrinks the camera's orthographic size once graphics are configured, so the view never exceeds
 * the map's width or height; the size is never enlarged.
 */
using UnityEngine;

public class WorldMapCameraConfiguration : MonoBehaviour
{
    public float iPhoneZoomSize;
    
    void OnPPGraphicsCoreConfigured()
    {
        // Adjust camera size to fit the whole map
        Camera cam = camera;
        float orthographicSize = AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;
        WorldMapView view = SingletonBehaviour<WorldMapView>.current;
        if (!Mathf.Approximately(view.size.y, 0))
            orthographicSize = Mathf.Min(orthographicSize, 0.5f * view.size.y);
        if (!Mathf.Approximately(view.size.x, 0))
            orthographicSize = Mathf.Min(orthographicSize, 0.5f * view.size.x / cam.aspect);
        if (cam.orthographicSize >= orthographicSize)
            cam.orthographicSize = orthographicSize;
    }
}
