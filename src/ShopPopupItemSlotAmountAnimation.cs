/*
 * Fades a spawned label out, grows its target transform, then destroys itself. Each frame both
 * change by speed times deltaTime, with the growth scaled by transformFactor; at speed 1 an
 * opacity of 1 is gone in about one second.
 */
using System.Collections;
using UnityEngine;

public class ShopPopupItemSlotAmountAnimation : MonoBehaviour {

	// opacity
	public PPOpacityController opacityController;

	// transform to scale
	public Transform targetTransform;

	// text
	public PPTextMesh label;

	// fade out speed
	public float speed = 1.0f;

	// transform scale
	public float transformFactor = 1.0f;

	private IEnumerator Start()
	{
		Vector3 s = targetTransform.localScale;

		while (opacityController.opacity > 0.0f)
		{
			yield return null;

			float t = speed * Time.deltaTime;

			opacityController.opacity -= t;

			s.x += t * transformFactor;
			s.y += t * transformFactor;
			targetTransform.localScale = s;
		}

		Destroy(gameObject);
	}
}
