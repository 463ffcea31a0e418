/*
 * Fits the battle camera's orthographic size to a maximum view width and animates between
 * zoomed-out and zoomed-in framing. maxSize is computed lazily from the graphics core's original
 * camera size. Each frame, Update reads the scene's zoomIn flag, moves y and size toward the
 * target and stores the reached state only when both arrive.
 */
using UnityEngine;
using RalteNex;

public class BattleFieldCameraConfiguration : MonoBehaviour
{
	enum State
	{
		None,
		ZoomIn,
		ZoomOut
	}

	public float maxWidth;
	public float maxOffset;
	public float moveSpeed;
	public float zoomSpeed;
	public float iPhoneZoomSize;
	public float iPhoneZoomPosition;

	private BattleScene _scene;
	private Transform _t;
	private Camera _cam;
	private State _currentState;
	private float _zoomInPosition;
	private float _zoomInSize;
	private float _maxSize;

	// Max orthographic size for this camera.
	// It would produce max width of camera's view
	float maxSize
	{
		get
		{
			// Zero means the size is not yet computed. Example: an original size of 10 at aspect
			// 1.5 gives a width of 30. With maxWidth 24 the size becomes 0.5*24/1.5=8, then
			// floored.
			if(_maxSize == 0)
			{
				Camera cam = camera;

				_maxSize = AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;

				float width = 2.0f * cam.aspect * _maxSize;
				if(!Mathf.Approximately(width, maxWidth) && width > maxWidth)
				{
					_maxSize = 0.5f * maxWidth / cam.aspect;
				}

				_maxSize = Mathf.Floor(_maxSize);
			}

			return _maxSize;
		}
	}
	
	void OnPPGraphicsCoreConfigured()
	{
		Camera cam = camera;

		// A camera smaller than maxSize records its y and maxSize as the zoom-in target. Otherwise
		// it is set to maxSize and the component is disabled, so Update never runs.
		if(cam.orthographicSize < maxSize)
		{
			_zoomInPosition = transform.position.y;
			_zoomInSize = maxSize;
			return;
		}

		cam.orthographicSize = maxSize;
		enabled = false;
	}

	void Start()
	{
		_scene = BattleScene.current;
		_t = transform;
		_cam = camera;
		_cam.orthographicSize = maxSize;
		_currentState = State.ZoomOut;
	}

	void Update()
	{
		State requiredState = _scene.zoomIn ? State.ZoomIn : State.ZoomOut;
		if(requiredState == _currentState) return;

		bool done1 = false, done2 = false;
		// The state stays None while moving, so the target is re-checked every frame until both
		// position and size arrive.
		_currentState = State.None;
		if(requiredState == State.ZoomIn)
		{
			Vector3 pos = _t.position;
			if(pos.y > _zoomInPosition)
			{
				pos.y -= moveSpeed * Time.deltaTime;
			}

			if(pos.y <= _zoomInPosition)
			{
				done1 = true;
				pos.y = _zoomInPosition;
			}

			_t.position = pos;

			float zoom = _cam.orthographicSize;
			if(zoom > _zoomInSize)
			{
				zoom -= zoomSpeed * Time.deltaTime;
			}

			if(zoom <= _zoomInSize)
			{
				done2 = true;
				zoom = _zoomInSize;
			}

			_cam.orthographicSize = zoom;
		}
		else
		{
			// Zooming out targets y = 0 and the original camera size, not maxSize.
			Vector3 pos = _t.position;
			if(pos.y < 0)
			{
				pos.y += moveSpeed * Time.deltaTime;
			}

			if(pos.y >= 0)
			{
				done1 = true;
				pos.y = 0;
			}

			_t.position = pos;

			float zoom = _cam.orthographicSize;
			if(zoom < AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize)
			{
				zoom += zoomSpeed * Time.deltaTime;
			}

			if(zoom >= AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize)
			{
				done2 = true;
				zoom = AutoSingletonBehaviour<PPGraphicsCore>.current.originalCameraSize;
			}

			_cam.orthographicSize = zoom;
		}

		if(done2)
		{
			if(done1)
			{
				_currentState = requiredState;
			}
		}
	}

	void OnDrawGizmos()
	{
		// In the editor, draws a line maxOffset long downward from y equal to the orthographic
		// size.
		Vector3 p = new Vector3(0, camera.orthographicSize, 0);
		Gizmos.DrawLine(p, p - new Vector3(0, maxOffset, 0));
	}
}
