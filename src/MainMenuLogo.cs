/*
 * Base for menu logos; MainMenuScreen fits them using the local span heightOffset to heightOffset
 * plus height, which the gizmo draws.
 */
using UnityEngine;


public abstract class MainMenuLogo : MonoBehaviour
{
	public float heightOffset;
	public float height;
	
	public virtual void ConfigureScale()
	{
	}
	
	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawLine(new Vector3(0, heightOffset), new Vector3(0, heightOffset + height));
	}
}
