using UnityEngine;

/// <summary>
/// The battle camera that scrolls sideways. Each AdvanceTime it follows TargetUnit, the front line
/// unit, and eases toward TargetPosition, kept between MinCameraPosX and MaxCameraPosX and, while
/// locked, inside the lock range. IsFixedPosition holds it still. Shakes move the view around the
/// position without changing it.
/// </summary>
public class MovingCamera : MonoBehaviour, ISceneSharedObject
{
	/// <summary>
	/// Share of the remaining distance to the target covered per second of AdvanceTime.
	/// </summary>
	public const float kFOLLOW_SPEED = 5f;
	public const float kSHAKE_AMOUNT = 8f;
	public const float kSHAKE_DECREASE_PER_SEC = 4f;

	public delegate void PositionDelegate(Vector2 newpos);

	#region Singleton
	static MovingCamera _shared = null;
	public static MovingCamera Shared { get { return _shared; } }
	#endregion

	public event PositionDelegate OnChangedPosition;

	public float MinCameraPosX = 0f;
	public float MaxCameraPosX = 0f;
	public bool IsFixedPosition = false;
	public BattleUnit TargetUnit;

	Vector2 _position;
	Vector2 _targetPosition;
	Vector2 _moveDelta;
	bool _isLocked = false;
	float _lockMinX;
	float _lockMaxX;
	float _shake = 0f;
	float _shakeDirection = 1f;
	bool _isShakePaused = false;

	public void RegisterToSceneSharedObjectManager() {
		SceneSharedObjectManager.Register(this);
	}

	public void DisposeSharedObject() {
		_shared = null;
	}

	void Awake()
	{
		_shared = this;
		_position = transform.position.GetXY();
		_targetPosition = _position;
	}

	void Start()
	{
		RegisterToSceneSharedObjectManager();
	}

	/// <summary>
	/// Setting it moves the camera at once and raises OnChangedPosition.
	/// </summary>
	public Vector2 Position
	{
		get { return _position; }
		set {
			_position = value;
			UpdateTransform();
			if (OnChangedPosition != null) {
				OnChangedPosition(value);
			}
		}
	}

	public float posX
	{
		get { return _position.x; }
		set { Position = new Vector2(value, _position.y); }
	}

	public Vector2 TargetPosition
	{
		get { return _targetPosition; }
		set { _targetPosition = value; }
	}

	/// <summary>
	/// How far the last AdvanceTime moved the camera.
	/// </summary>
	public Vector2 MoveDelta
	{
		get { return _moveDelta; }
	}

	/// <summary>
	/// The world rectangle the camera sees, centred on Position.
	/// </summary>
	public Rect CameraScreen
	{
		get {
			Vector2 size = ScreenHelper.Shared.CameraViewSize;
			return new Rect(_position.x - size.x / 2f, _position.y - size.y / 2f, size.x, size.y);
		}
	}

	/// <summary>
	/// Keeps the camera's x between min_x and max_x until Unlock.
	/// </summary>
	public void LockCamera(float min_x, float max_x)
	{
		_isLocked = true;
		_lockMinX = min_x;
		_lockMaxX = max_x;
	}

	public void Unlock()
	{
		_isLocked = false;
	}

	/// <summary>
	/// Starts a shake; direction is the side the hit came from, -1 or 1.
	/// </summary>
	public void AddShake(float direction)
	{
		_shake = 1f;
		_shakeDirection = direction;
	}

	public void PauseShake()
	{
		_isShakePaused = true;
		UpdateTransform();
	}

	public void ResumeShake()
	{
		_isShakePaused = false;
	}

	public void AdvanceTime(float dt_sec)
	{
		_moveDelta = Vector2.zero;

		if (TargetUnit != null) {
			_targetPosition = new Vector2(TargetUnit.PosX, _targetPosition.y);
		}
		_targetPosition.x = ClampX(_targetPosition.x);

		if (!IsFixedPosition) {
			float rate = Mathf.Clamp01(kFOLLOW_SPEED * dt_sec);
			Vector2 before = _position;
			Vector2 next = before + (_targetPosition - before) * rate;
			next.x = ClampX(next.x);
			_moveDelta = next - before;
			if (_moveDelta != Vector2.zero) {
				Position = next;
			}
		}

		if (_shake > 0f && !_isShakePaused) {
			_shake = Mathf.Max(0f, _shake - kSHAKE_DECREASE_PER_SEC * dt_sec);
		}
		UpdateTransform();
	}

	float ClampX(float x)
	{
		if (_isLocked) {
			x = Mathf.Clamp(x, _lockMinX, Mathf.Max(_lockMinX, _lockMaxX));
		}
		return Mathf.Clamp(x, MinCameraPosX, Mathf.Max(MinCameraPosX, MaxCameraPosX));
	}

	void UpdateTransform()
	{
		Vector2 shown = _position;
		if (_shake > 0f && !_isShakePaused) {
			shown += new Vector2(_shakeDirection * kSHAKE_AMOUNT * _shake, Random.Range(-1f, 1f) * kSHAKE_AMOUNT * _shake);
		}
		transform.position = shown.ToXYN(transform.position.z);
	}
}
