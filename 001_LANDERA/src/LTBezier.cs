// LeanTween BÃ©zier Curve helper object/pseudo class 
using UnityEngine;

/// <summary>
/// Cubic Bezier curve sampled into a table of cumulative lengths, so point() moves at a
/// near-constant speed.
/// </summary>
public class LTBezier {
	
	public float length;
	private Vector3 a;
	private Vector3 aa;
	private Vector3 bb;
	private Vector3 cc;
	private float len;
	private float[] arcLengths;
	
	public LTBezier (Vector3 a, Vector3 b, Vector3 c, Vector3 d, float precision) {
		this.a = a;
		// Power-basis coefficients of the cubic, evaluated in bezierPoint by Horner's rule.
		this.aa = -a+3f*(b-c)+d;
		this.bb = 3f*(a+c)-6f*b;
		this.cc = 3f*(b-a);
		
		// The step count is 1/precision; precision 0.05 gives 20 steps and 21 table entries.
		len = 1/precision;
		arcLengths = new float[(int)len+1];
		arcLengths[0]=0;
		
		Vector3 ov = a;
		Vector3 v;
		float clen = 0;
		for(int i=1; i<=len; i+=1) {
			v = bezierPoint(i*precision);
			clen += (ov-v).magnitude; 
			this.arcLengths[i] = clen;
			ov = v;
		}
		this.length = clen;
	}
	
	// maps a u in the range (0-1) to the corresponding u in the range (0-1) along the Bezier Curve taking into account arc length. 
	private float map (float u) {
		float targetLength = u*this.arcLengths[(int)this.len];
		var low = 0;
		var high = (int)len;
		var index = 0;
		while (low < high) {
			index = low + ((int)((high-low)/2f) | 0);	// this will round 5.5 down to 5
			if (this.arcLengths[index] < targetLength) {
				low = index+1;
			}else{
				high = index;
			}
		}
		if(this.arcLengths[index]>targetLength){
			index--;
		}
		// Keeps u = 0 from indexing below the table.
		if(index<0){index=0;}
		return (index+(targetLength-this.arcLengths[index])/(this.arcLengths[index+1]-this.arcLengths[index]))/this.len;
	}

	private Vector3 bezierPoint (float t) {
		return ((aa * t + bb) * t + cc ) * t + a;
	}
	
	public Vector3 point (float t) {
		return this.bezierPoint(map(t));
	}
}
