/*
 * Hides its object once elapsed time reaches lifeTime, which defaults to one second.
 */
using UnityEngine;

public class TimeObject : MonoBehaviour 
{
	void Update()
	{
		elapsedTime	+= Time.deltaTime;
		if(elapsedTime >= lifeTime)
		{
			gameObject.SetActive(false);
		}
	}
	
	public void SetTime(float time)
	{
		lifeTime = time;
	}
	float elapsedTime;
	float lifeTime	= 1.0f;
}
