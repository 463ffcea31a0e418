/*
 * Holds the shape settings for an ocean mesh and gives access to the mesh on this object's
 * MeshFilter and on an optional extra filter. Getters return null when a filter is missing, and
 * setters then do nothing. When the object is selected in the editor, it draws the extra rectangle
 * in green and the minDistance and maxDistance circles in yellow, all in local space.
 */
using RalteNex;
using UnityEngine;

[RequireComponent(
    typeof(MeshFilter)
    )]
public class OceanMesh : MonoBehaviour 
{
    public MeshFilter extraMeshFilter;
    public float minDistance = 0.17f;
    public float maxDistance = 0.4f;
    public int segmentCount = 32;
    public int stripCount = 5;
    
    public Vector2 offset = Vector2.zero;
    public Vector2 coreScale = Vector2.one;
    public Vector2 coreOffset = Vector2.zero;
    
    public Rect extraRect = new Rect(-1, -1, 2, 2);
    public Vector2 extraTiles = Vector2.one;
    
    public Mesh mesh
    {
        get
        {
            var meshFilter = GetComponent<MeshFilter>();
            // Uses sharedMesh, so reading does not create a per-instance copy of the mesh.
            return meshFilter ? meshFilter.sharedMesh : null;
        }
        set
        {
            var meshFilter = GetComponent<MeshFilter>();
            if (meshFilter)
            {
                meshFilter.sharedMesh = value;
            }
        }
    }
    
    public Mesh extraMesh
    {
        get
        {
            return extraMeshFilter ? extraMeshFilter.sharedMesh : null;
        }
        set
        {
            if (extraMeshFilter)
            {
                extraMeshFilter.sharedMesh = value;
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        // Uses the local-to-world matrix so the gizmos follow this object's position, rotation and
        // scale.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.green;
        PPGizmos.DrawRect(extraRect, offset, Vector2.one);
        Gizmos.color = Color.yellow;
        // Both circles are centred at offset + coreOffset and stretched by coreScale.
        PPGizmos.DrawCircle(minDistance, offset + coreOffset, coreScale);
        PPGizmos.DrawCircle(maxDistance, offset + coreOffset, coreScale);
    }
    
}
