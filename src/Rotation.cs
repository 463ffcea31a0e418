using UnityEngine;

public class Rotation : MonoBehaviour {

  public float speed;
  
  private Transform _t;

	// Use this for initialization
	void Awake () {
    _t = transform;
	}
	
	// Update is called once per frame
	void Update () {
    // Spins about local Z at speed degrees per second.
    _t.Rotate(Vector3.forward, speed * Time.deltaTime);
  }
}
