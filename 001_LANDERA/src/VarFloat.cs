/*
 * Parses a float spec that is a single number, a "[a~b]" range or a "(a,b,...)" list, and yields a
 * fresh pick from it on each read of Value.
 */
using UnityEngine;
using System.Globalization;

/// <summary>
/// variable float types
/// 
/// [d~d]
/// (d,d,d,d,...)
/// d
/// </summary>
public struct VarFloat
{
	public enum ValueType
	{
		UNKNOWN = 0,
		SINGLE_VALUE,
		RANGE_RANDOM,
		LIST_RANDOM,
	}
	
	private ValueType currentValueType;
	/// <summary>
	/// Holds a boxed float for a single value and a float[] for a range or a list.
	/// </summary>
	private object val;

	public float Value
	{
		get
		{
			switch(currentValueType)
			{
			case ValueType.SINGLE_VALUE:
				{
					return (float)val;
				}
			case ValueType.RANGE_RANDOM:
				{
					// The float overload includes both ends of the range.
					return UnityEngine.Random.Range(((float[])val)[0], ((float[])val)[1]);
				}
			case ValueType.LIST_RANDOM:
				{
					float[] vlist = (float[])val;
					// The int overload excludes the upper bound, so every index from 0 to Length-1
					// can be picked.
					return vlist[UnityEngine.Random.Range(0, vlist.Length)];
				}
			}

			return 0f;
		}
	}

	/// <summary>
	/// Shifts every possible value by f: a "[1~3]" range plus 2 becomes 3 to 5. Range and list
	/// arrays are shared by copies of the struct, so those copies see the shift too; a single value
	/// changes only in this copy.
	/// </summary>
	public void AddVal(float f)
	{
		switch(currentValueType)
		{
		case ValueType.SINGLE_VALUE:
			{
				val = (float)val + f;
			}
			break;
		case ValueType.RANGE_RANDOM:
			{
				float[] v = ((float[])val);
				v[0] += f;
				v[1] += f;
			}
			break;
		case ValueType.LIST_RANDOM:
			{
				float[] v = ((float[])val);
				int cnt = v.Length;
				for(int i = 0; i < cnt; ++i)
				{
					v[i] += f;
				}
			}
			break;
		}
	}


	public static VarFloat Parse(object raw_value)
	{
		VarFloat val;
		val = new VarFloat();
		
		if(raw_value is string)
		{
			string str = (raw_value as string);
			str = str.Replace(" ", string.Empty);
			
			// An empty string leaves the type UNKNOWN, so Value returns 0.
			if(str.Length == 0)
				return val;
			switch(str[0])
			{
			case '[':
				{
					// Drops the first and last characters, so "[1~3]" becomes "1~3" and then {1,
					// 3}; a part that fails to parse stays 0.
					str = str.Substring(1, (str.Length -2));
					
					string[] values = str.Split('~');
					Debugx.Assert(values.Length == 2);
					
					float[] v = new float[2];
					float.TryParse(values[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v[0]);
					float.TryParse(values[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v[1]);
					
					val.currentValueType = ValueType.RANGE_RANDOM;
					val.val = v;
				}
				break;
			case '(':
				{
					str = str.Substring(1, (str.Length -2));
					
					// Here the comma separates items, so "(2,4,8)" gives {2, 4, 8}; in a plain
					// number, AllowThousands reads "1,000" as 1000 instead.
					string[] values = str.Split(',');
					float[] v = new float[values.Length];
					for(int i = 0; i < values.Length; i++)
					{
						float.TryParse(values[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v[i]);
					}
					
					val.currentValueType = ValueType.LIST_RANDOM;
					val.val = v;
				}
				break;
			default:
				{
					float v = 0f;
					// An unparseable string leaves the type UNKNOWN, so Value returns 0.
					if(float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v))
					{
						val.currentValueType = ValueType.SINGLE_VALUE;
						val.val = v;
					}
				}
				break;
			}
		}	
		else {
			val.currentValueType = ValueType.SINGLE_VALUE;
			// Non-strings must be a boxed int or float; anything else throws on the cast.
			val.val = (raw_value is int) ? (float)(int)raw_value : (float)raw_value;
		}
		
		return val;
	}
}

/// <summary>
/// variable float types
/// </summary>
public class VarFloatVector2
{
	public VarFloat x;
	public VarFloat y;

	public VarFloatVector2() {}

	public UnityEngine.Vector2 GetLevelValue(int index)
	{
		// Each call draws new x and y values from their specs.
		return new UnityEngine.Vector2(x.Value, y.Value);
	}
}
