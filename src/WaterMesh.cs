using System;
using UnityEngine;

/// <summary>
/// Holds the data for a water mesh; the MeshFilter is required on the same object.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class WaterMesh : MonoBehaviour {

	/**
	 * dynamic mesh
	 */
	public Mesh mesh;

	/**
	 * array of water lines
	 */
	public WaterMeshLine[] lines;

	public float uvFactor = 1.0f;

	public Vector2 uvShift = Vector2.zero;
}

/**
 * water line
 */
[Serializable]
public struct WaterMeshLine {

	/**
	 * side point A
	 */
	public Vector2 a;

	/**
	 * side point B
	 */
	public Vector2 b;

	public float blendFactor;

	/**
	 * a center between both sides
	 */
	public Vector2 Center {
		// Midpoint of the two side points, e.g. a (0,0) and b (4,2) give (2,1).
		get { return (a + b) / 2.0f; }
	}

	/**
	 * a length between both sides
	 */
	public float Length {
		// Distance between the side points, e.g. a (0,0) and b (3,4) give 5.
		get { return (b - a).magnitude; }
	}

	public float density;
}
