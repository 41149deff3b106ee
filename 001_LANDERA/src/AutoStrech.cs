/*
 * Compares the camera's pixel rect with a logical design size once, and stores per-axis scale
 * factors, a scaling basis and a horizontal scroll range. Scaling and WorldToStrech then convert
 * points using what that computation stored.
 */
using UnityEngine;

public class AutoStrech : MonoBehaviour
{
	Camera			tcamera;
	public float	logicalWidth = 640;
	public float	logicalHeight = 960;
	public bool		restricProportion = true;
	public bool     strechW;
	[HideInInspector] public float   fix_offset;

	[HideInInspector] public float   fix_sx = 1;
	[HideInInspector] public float   fix_sy = 1;
	
	enum ScalingBasis {
		WIDTH,
		HEIGHT,
	}
	
	ScalingBasis			scalingBasis = ScalingBasis.HEIGHT;
	
	protected RangeN		scaledW;
	protected RangeN		fixedW;
	protected RangeN		basisW;
	
	
	protected bool			is_computed;
	
	protected RangeN		scrollRange;

	void OnEnable() {
		tcamera =  NGUITools.FindCameraForLayer(gameObject.layer);
	}

	void Start()
	{
	}
	
	void Update()
	{
		// This runs once, after OnEnable has found a camera; is_computed then stops later frames
		// from recomputing, so a resolution change made afterwards is not picked up.
		if( tcamera != null && !is_computed ) {
			Rect rect = tcamera.pixelRect ;
			float pw = rect.width;
			float ph = rect.height;
			float tw = pw/logicalWidth;
			float th = ph/logicalHeight;

			fix_sx = tw ;
			fix_sy = th ;
			
			// The smaller ratio picks the basis: 600x1200 pixels against 640x960 logical gives tw
			// 0.9375 and th 1.25, so the basis is WIDTH.
			if(tw < th ) {
				scalingBasis = ScalingBasis.WIDTH;
			} else {
				scalingBasis = ScalingBasis.HEIGHT;
			}
			
			Debug.Log( string.Format("{0} RES RAW({1}x{2}) / Logical({3}x{4}) ratioW{6}:H{7} mode:{5} ", gameObject.name , pw , ph , logicalWidth , logicalHeight , scalingBasis.ToString(), tw , th ));
			
			
			// Fits the logical height to the screen and measures the logical width left over: for
			// 600x1200 pixels, sx is 0.8, sw is 480 and ow is 160, so the scroll range is -80 to
			// 80.
			float sx = logicalHeight/ph;
			float sw = pw * sx;
			float ow = (logicalWidth - (sw));
			
			scrollRange = new RangeN(-ow/2, ow/2);
			
			Debug.Log( "scroll-range: " + scrollRange.ToString() );
			
			is_computed = true;
		}
		
	}
	
	
	
	public Vector2 Scaling(Vector2 v) {
		return new Vector2(v.x * fix_sx, v.y * fix_sy);
	}
	
	
	/// <summary>
	/// Under WIDTH, x is divided by its scale factor and y is passed through the three ranges;
	/// under HEIGHT the two axes swap roles.
	/// </summary>
	public Vector2 WorldToStrech(Vector2 pt) {
		
		switch(scalingBasis)
		{
		case ScalingBasis.WIDTH:
			pt.x = pt.x/fix_sx;
			pt.y = scaledW.GetR2V(fixedW.GetV2R(basisW.GetV2R(pt.y)));
			break;
		case ScalingBasis.HEIGHT:
			pt.x = scaledW.GetR2V(fixedW.GetV2R(basisW.GetV2R(pt.x)));
			pt.y = pt.y/fix_sy;
			break;
		}
		return pt;
	}


}
