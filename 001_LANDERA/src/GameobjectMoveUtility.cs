/*
 * Bobs one object between its local position and that position plus an offset, half a second each
 * way, in an endless coroutine. NewMover sets the object and target and stops any running loop.
 * Update then starts a new loop within about a second through the timer in MoveObjectUpDown, and
 * disabling the component stops it.
 */
using UnityEngine;
using System.Collections;

public class GameobjectMoveUtility : MonoBehaviour
{

    private float coroutineTime;
    private GameObject movingObject;
    private Vector3 destinationPoint;
    private Coroutine moveRoutine;

    // Use this for initialization
    void Start()
    {
        coroutineTime = 0;
    }

    // Update is called once per frame
    void Update()
    {
        MoveObjectUpDown(movingObject, destinationPoint);
    }

    void OnDisable()
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
        }
    }

    public void NewMover(GameObject o, Vector3 destPoint)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
        }
        movingObject = o;
        // destPoint is an offset, so a target for an object at (0,10,0) with offset (0,5,0) is
        // (0,15,0).
        destinationPoint = o.transform.localPosition + destPoint;
    }
    
    public void MoveObjectUpDown(GameObject o, Vector3 destPoint)
    {
        // Runs every frame and, about once a second, starts the endless bob loop if none is
        // running; only one loop runs at a time.
        if(coroutineTime <= 0)
        {
            coroutineTime = 1f;
            if (moveRoutine == null)
                moveRoutine = StartCoroutine(StartMove(o, destPoint));
        }
        coroutineTime -= Time.deltaTime;        
    }

    IEnumerator StartMove(GameObject o, Vector3 pointB)
    {
        // The start point is captured when the loop begins, so it is wherever the object is at
        // that moment.
        Vector3 pointA = o.transform.localPosition;
        while (true)
        {
            yield return MoveObject(o.transform, pointA, pointB, 0.5f);
            yield return MoveObject(o.transform, pointB, pointA, 0.5f);
        }
    }

    /// <summary>
    /// i grows by deltaTime divided by time; Vector3.Lerp clamps it, so the last frame lands
    /// exactly on endPos. With a time of 0.5 at 60 frames a second, that takes about 30 frames.
    /// </summary>
    IEnumerator MoveObject(Transform thisTransform, Vector3 startPos, Vector3 endPos, float time)
    {
        float i = 0.0f;
        float rate = 1.0f / time;
        while (i < 1.0f)
        {
            i += Time.deltaTime * rate;
            thisTransform.localPosition = Vector3.Lerp(startPos, endPos, i);
            yield return null;
        }
    }
    
}
