using UnityEngine;
using System.Collections;

/// <summary>
/// Moves the object to a fixed local point and back again, repeating once per duration.
/// </summary>
public class ArrowMover : MonoBehaviour {

	public float duration				= 1.0f;
	public float destLocalX					= 0f;
	public float destLocalY					= 0f;

	private float coroutineTime			= 0f;
	private Vector3 destinationPoint;
	private bool bMoving				= false;

	public bool bUseFirstPos			 = false;
	private Vector3 firstPos;

	void Awake()
	{
		// The starting position is taken once, before any movement, so that OnEnable can put the
		// object back there.
		firstPos = transform.localPosition;
	}

	// Use this for initialization
	void Start () {
		coroutineTime = 0f;
		destinationPoint = new Vector3(destLocalX, destLocalY);
	}

	void OnEnable()
	{
		// Coroutines do not survive a disable, so no round is running now.
		bMoving = false;
		if(bUseFirstPos) {
			transform.localPosition = firstPos;
			coroutineTime = 0f;
		}
	}

	// Update is called once per frame
	void Update () {
		MoveObjectUpDown(gameObject,destinationPoint);
	}

	public void MoveObjectUpDown(GameObject o, Vector3 destPoint)
	{
		// A new round starts only when the timer runs out and the round before has ended, so
		// rounds do not overlap.
		if(coroutineTime <= 0 && !bMoving) {
			bMoving = true;
			coroutineTime = duration;
			StartCoroutine(StartMove(o, destPoint));
		}
		coroutineTime -= Time.deltaTime;
	}
	
	Vector3 pointA;

	IEnumerator StartMove(GameObject o, Vector3 pointB) 
	{
		pointA = o.transform.localPosition;

		yield return StartCoroutine(MoveObject(o.transform, pointA, pointB, duration/2f));
		yield return StartCoroutine(MoveObject(o.transform, pointB, pointA, duration/2f));
		
		// Snaps back to the exact start, since the interpolation can overshoot by a frame.
		o.transform.localPosition = pointA;
		coroutineTime = 0f;
		bMoving = false;
	}
	
	IEnumerator MoveObject(Transform thisTransform, Vector3 startPos, Vector3 endPos, float time)
	{
		float i = 0.0f;
		// A time of 0 makes the rate infinite, so the move completes in one frame.
		float rate = 1.0f / time;
		while (i < 1.0f)
		{
			i += Time.deltaTime * rate;
			thisTransform.localPosition = Vector3.Lerp(startPos, endPos, i);
			yield return null;
		}
	}
}
