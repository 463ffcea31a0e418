/*
 * On screens at most 640 pixels tall, shifts the object once by offset, then removes itself.
 */
using UnityEngine;

public class PhoneOffset : MonoBehaviour {

  public Vector2 offset;

	// Use this for initialization
	void Start () {
    if (Screen.height <= 640)
      transform.Translate(offset.x, offset.y, 0, Space.World);
    Destroy(this);
	}
}
