/*
 * Pool object holding its cached transform and the info it currently shows.
 */
using UnityEngine;

public class RecycleScrollItem : MonoBehaviour 
{
    public Transform Tr;
	public RecycleItemInfo _info;
	
	private void Awake()
	{
	    Tr = transform;
	}
}
