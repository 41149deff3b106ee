/*
 * Stores one value per skill level. Parse accepts an ArrayList with one entry per level, a float,
 * or a formula string; any other input leaves values null. GetLevelValue then reads a level by
 * index, and SkillLevelVarFloatVector2 pairs two of these into a Vector2.
 */
using UnityEngine;

public struct SkillLevelVarFloat {
	public VarFloat[] values;

	public float GetLevelValue(int index) {
		if (values == null) {
			return 0.0f;
		}

		// Out-of-range levels reuse the nearest entry, so with 3 values, index 5 reads values[2]
		// and index -1 reads values[0].
		index = Mathf.Clamp(index, 0, values.Length - 1);

		return values[index].Value;
	}	

	public void AddValue(float v) {
		// Collapses any per-level list into a single value, so after AddValue every level reads
		// the same number.
		SetSingleValue(GetLevelValue(0) + v);
	}
	
	public void SetSingleValue(float v) {
		values = new VarFloat[1];
		values[0] = VarFloat.Parse((object)v);
	}

	public static SkillLevelVarFloat Parse(object o) {
		SkillLevelVarFloat r = new SkillLevelVarFloat();

		if (o is System.Collections.ArrayList) {
			System.Collections.ArrayList la = o as System.Collections.ArrayList;
			r.values = new VarFloat[la.Count];
			
			for (int i = 0; i < la.Count; i++) {
				r.values[i] = VarFloat.Parse(la[i]);
			}
		}

		if (o is float) {
			r.values = new VarFloat[1];
			r.values[0] = VarFloat.Parse(o);
		}

		if (o is string) {//수치 연산 정보를 포함한 유효 수식
			r.values = new VarFloat[1];
			r.values[0] = VarFloat.Parse(o);
		}
		return r;
	}

}

public class SkillLevelVarFloatVector2 {
	public SkillLevelVarFloat a;
	public SkillLevelVarFloat b;

	public SkillLevelVarFloatVector2() {
	}
	
	public Vector2 GetLevelValue(int index) {
		return new Vector2(a.GetLevelValue(index), b.GetLevelValue(index));
	}
}
