/*
 * Turns a logical position type into screen coordinates and mirrors it horizontally for the right
 * army side.
 */
using UnityEngine;

/// <summary>
/// logical skill . pos type for calculating relative prefix pos
/// </summary>
/// <seealso cref="SkillFX"/>
public class SkillPrefixPos
{
	public enum Type
	{
		UNKNOWN,

		LOGICAL_SCR_LT, // for viking skill
		LOGICAL_SCR_RT,

		LOGICAL_SCR_CT,

		PARTY_TOP,
		PARTY_LAST_TOP,
		PARTY_FRONT_TOP,
	}

	public SkillPrefixPos.Type type;

	public SkillPrefixPos() {}
	
	public Vector2 GetValue(BattleArmySide side)
	{
		Vector2 ret = Vector2.zero;
		switch(type)
		{
		case SkillPrefixPos.Type.LOGICAL_SCR_LT:
			{
				ret = new Vector2(ScreenHelper.Shared.LOGICAL_GUIDE_SCREEN_LEFT, 640f);
			}
			break;
		case SkillPrefixPos.Type.LOGICAL_SCR_RT:
			{
				ret = new Vector2(ScreenHelper.Shared.LOGICAL_GUIDE_SCREEN_RIGHT, 640f);
			}
			break;
		case SkillPrefixPos.Type.LOGICAL_SCR_CT:
			{
				ret = ScreenHelper.Shared.CameraViewSize / 2f;
			}
			break;
		// Party types, like UNKNOWN, leave the position at zero before mirroring.
		case SkillPrefixPos.Type.PARTY_TOP:
			break;
		case SkillPrefixPos.Type.PARTY_LAST_TOP:
			break;
		case SkillPrefixPos.Type.PARTY_FRONT_TOP:
			break;
		}
		
		
		switch(side)
		{
		case BattleArmySide.LEFT_SIDE:
			{
				//skip
			}
			break;
		case BattleArmySide.RIGHT_SIDE:
			{
				//change for right side
				ret.x = (ScreenHelper.Shared.CameraViewSize.x - ret.x);
			}
			break;
		}
		
		return ret;
	}
}
