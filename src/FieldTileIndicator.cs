using UnityEngine;

/// <summary>
/// A short-lived sign shown above a tile (damage, healing, miss, coins, fear): once a tile shows
/// it (FieldTile.AddIndicator) it rises, fades out and destroys itself after `time` seconds of
/// gameplay time.
/// </summary>
public class FieldTileIndicator : MonoBehaviour
{
	/// <summary>
	/// The number shown, when the indicator has one.
	/// </summary>
	public PPTextMesh value;
	/// <summary>
	/// Fades the whole indicator; optional.
	/// </summary>
	public PPOpacityController opacityController;
	/// <summary>
	/// Seconds the indicator is shown.
	/// </summary>
	public float time = 1.0f;
	/// <summary>
	/// Rising speed, in units per second.
	/// </summary>
	public float speed = 40.0f;

	private TimeController _time;
	private float _elapsed;

	void Start()
	{
		_time = TimeManager.current.GetController(TimeManager.Type.Gameplay);
	}

	void Update()
	{
		_elapsed += _time.dt;
		if (_elapsed >= time)
		{
			Destroy(gameObject);
			return;
		}
		if (opacityController)
		{
			opacityController.opacity = 1.0f - _elapsed / time;
		}
		var t = transform;
		var position = t.position;
		position.y += _time.dt * speed;
		t.position = position;
	}
}
