/*
 * Two plain data holders: one keeps an item's index, size and data key, the other a target size
 * with remaining and total time, both starting at the given time.
 */
using UnityEngine;

public class RecycleItemInfo
{
	public float _size;
	public string _dataKey;
	public int _index = -1;

	public RecycleItemInfo(int index, float size)
	{
		_index = index;
		_size = size;
	}
}

public class RecycleItemInfo_ChangeTimer
{
	public float _targetSize;
	public float _remainTime;
	public float _totalTime;

	public RecycleItemInfo_ChangeTimer(float targetSize, float time)
	{
		_targetSize = targetSize;
		_remainTime = time;
		_totalTime = time;
	}
}
