/*
 * Restarts every tween in the array from its beginning, either after a configurable delay through
 * OnEnd or at once through StartTweener or ResetTweener.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitUpgradeBadge : MonoBehaviour
{
	[SerializeField] private UITweener[] tweeners;
	
	public bool _isUpgradable = false;
	
	[SerializeField] private float kINTERVAL_TIME = 1f;

	public void OnEnd()
	{
		// Started by name so that StopCoroutine in StartTweener can cancel a pending delayed
		// restart.
		StartCoroutine("Co_End");
	}

	private IEnumerator Co_End()
	{
		yield return new WaitForSeconds(kINTERVAL_TIME);
		StartTweener();
	}
	
	public void StartTweener()
	{
		StopCoroutine("Co_End");
		
		foreach(UITweener tweener in tweeners)
		{
			tweener.Reset();
			tweener.PlayForward();
		}
	}
	
	public void ResetTweener()
	{
		foreach(UITweener tweener in tweeners)
		{
			tweener.onFinished = null;
			
			tweener.Reset();
			tweener.PlayForward();
		}
	}
}
