/*
 * Scrolls a cloud leftwards from x 10000 to -2000 over 300 to 400 seconds, then jumps back with a
 * new random duration.
 */
using UnityEngine;

public class SQ_CloudAnimation : MonoBehaviour
{
	const float _kSTART_X = 10000f;
	const float _kEND_X = -2000f;
	
	Transform _trans;
	float _moveTime = 1f;
	float _time = 0f;
	
	void Awake()
	{
		_trans = transform;
	}
	
	void Start()
	{
		_moveTime = Random.Range(300f, 400f);
		// With x 4000, the rate is 6000 / 12000 = 0.5, so the time starts at half the duration.
		float x = _trans.localPosition.x - _kEND_X;
		float rate = x / 12000f;
		rate = rate < 0f ? 0f : rate > 1f ? 1f : rate;
		_time = rate * _moveTime;
	}
	
	void Update()
	{
		_time += Time.smoothDeltaTime;
        _trans.SetLocalX(Mathf.Lerp(_kSTART_X, _kEND_X, _time / _moveTime));
		if (_trans.localPosition.x <= _kEND_X) {
			ResetPosition();
		}
	}

	void ResetPosition()
	{
		_time = 0f;
		_trans.SetLocalX(_kSTART_X); 
		_moveTime = Random.Range(300f, 400f);
	}
}
