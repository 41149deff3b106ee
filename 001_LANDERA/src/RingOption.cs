/*
 * Holds one rolled ring option as a value type: its ID, an obscured value, and a quality grade
 * that is computed lazily. GetOptionGrade places the value within the option definition's min and
 * max and caches the grade. ConvertOptionGradeText then turns that grade into a localization key.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public struct RingOption
{
	public string ID;				// 옵션 ID
	public ObscuredFloat Value;		// 옵션값
	public int ConvertCount;		// 교체횟수
	public string OptionType;		// 옵션 타입
	public RING_OPTION_GRADE_TYPE OptionGrade;	// 옵션 품질

	public RING_OPTION_GRADE_TYPE GetOptionGrade()
	{
		// NONE means not computed yet. The grade is written back into this struct, so the cache
		// lasts only when this is called on a stored field or array slot, not on a copy.
		if (OptionGrade == RING_OPTION_GRADE_TYPE.NONE)
		{
			if (!string.IsNullOrEmpty(ID))
			{
				RingOptionDefinition def = LocalDatabase.Shared.GetDefinition<RingOptionDefinition>(ID);
				if (Value <= def.valueMin)
				{
					OptionGrade = RING_OPTION_GRADE_TYPE.WORST;
				}
				else if (Value >= def.valueMax)
				{
					OptionGrade = RING_OPTION_GRADE_TYPE.BEST;
				}
				else
				{
					// Splits the range into thirds. With min 10 and max 40, a value of 25 gives 15
					// / 30 = 0.5, which is NORMAL. Values at or beyond either end have already
					// become WORST or BEST before this division.
					float min = def.valueMax - def.valueMin;
					float cur = Value - def.valueMin;
					float per = cur / min;
					if (per < 0.3333f)
					{
						OptionGrade = RING_OPTION_GRADE_TYPE.BAD;
					}
					else if (per < 0.6666f)
					{
						OptionGrade = RING_OPTION_GRADE_TYPE.NORMAL;
					}
					else if (per < 1.0f)
					{
						OptionGrade = RING_OPTION_GRADE_TYPE.GOOD;
					}
				}
			}
		}
		return OptionGrade;
	}

	public string GetOptionGradeText()
	{
		return TextLocaleDefinition.GetCurrentLocaleText(ConvertOptionGradeText(GetOptionGrade()));
	}

	public RingOptionDefinition GetOptionDefinition()
	{
		if (string.IsNullOrEmpty(ID))
		{
			return null;
		}

		return LocalDatabase.Shared.GetDefinition<RingOptionDefinition>(ID);
	}

	public static RingOption Default
	{
		get
		{
			// Every field is assigned, as a struct local requires before it can be returned.
			RingOption o;
			o.ID = string.Empty;
			o.Value = 0.0f;
			o.ConvertCount = 0;
			o.OptionType = string.Empty;
			o.OptionGrade = RING_OPTION_GRADE_TYPE.NONE;
			return o;
		}
	}

	/// <summary>
	/// Grades without a case, including NONE, return an empty key.
	/// </summary>
	public static string ConvertOptionGradeText(RING_OPTION_GRADE_TYPE grade)
	{
		switch (grade)
		{
			case RING_OPTION_GRADE_TYPE.BEST: return "TEXT_RING_OPTION_BEST";
			case RING_OPTION_GRADE_TYPE.GOOD: return "TEXT_RING_OPTION_GOOD";
			case RING_OPTION_GRADE_TYPE.NORMAL: return "TEXT_RING_OPTION_NORMAL";
			case RING_OPTION_GRADE_TYPE.BAD: return "TEXT_RING_OPTION_BAD";
			case RING_OPTION_GRADE_TYPE.WORST: return "TEXT_RING_OPTION_WORST";
			default:
				break;
		}

		return string.Empty;
	}
}
