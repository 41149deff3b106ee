using UnityEngine;

/// <summary>
/// While enabled, each target sits at a random offset of up to ± its size on each axis; disabling
/// puts it back. DebugMode skips both steps.
/// </summary>
public class fx_CreatePosRand : MonoBehaviour 
{
	[System.Serializable]
	public struct trans_pos
	{
		public Transform target;
		public float rand_Xsize;
		public float rand_Ysize;
		public float rand_Zsize;
	
		[HideInInspector]
		public Vector3 save_pos;
	}	
	
	public bool DebugMode = false;
	public trans_pos[] targets;
	
	float _x;
	float _y;
	float _z;		
	
	void OnEnable()
	{
		if ( !DebugMode )
		{
			for ( int i=0; i<targets.Length; i++ ) 
			{
				_x = Random.RandomRange( -targets[i].rand_Xsize, targets[i].rand_Xsize );
				_y = Random.RandomRange( -targets[i].rand_Ysize, targets[i].rand_Ysize );
				_z = Random.RandomRange( -targets[i].rand_Zsize, targets[i].rand_Zsize );
				
				// The position is saved before the offset is added, so OnDisable returns the
				// target to where it was, not to the shifted spot.
				targets[i].save_pos = targets[i].target.localPosition;
				targets[i].target.localPosition += new Vector3( _x, _y, _z );
			}
		}
	}
	
	void OnDisable()
	{
		if ( !DebugMode )
		{
			for ( int i=0; i<targets.Length; i++ ) 
			{			
				Debug.Log ( "save : " + targets[i].save_pos );
				Debug.Log ( "pos : " + targets[i].target.localPosition );
				
				targets[i].target.localPosition = targets[i].save_pos;
				Debug.Log ( "save2 : " + targets[i].save_pos );
				Debug.Log ( "pos2 : " + targets[i].target.localPosition );
			}
		}
	}
}
