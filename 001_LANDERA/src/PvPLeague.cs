/*
 * Shows a league's name and icon, either part optional; the icon sprite name is a prefix chosen by
 * Normal or Mini mode plus a two-digit league number.
 */
using UnityEngine;

public class PvPLeague : MonoBehaviour
{
	#region Inspector
	[SerializeField] private tk2dSprite _icon;
	[SerializeField] private tk2dTextMesh _name;
	[SerializeField] private EICON_TYPE _type;
	#endregion

	#region Icon Mode
	public enum EICON_TYPE
	{
		Normal,
		Mini
	}
	#endregion

	#region Member Function
	public void Set(ELEAGUE_TYPE type)
	{
		if (_name != null)
			_name.text = PvPResultData.GetLeagueName(type);

		if (_icon != null)
			_icon.SetSprite(GetIconName(type));
	}

	private string GetIconName(ELEAGUE_TYPE type)
	{
		string prefix = string.Empty;
		switch (_type)
		{
			case EICON_TYPE.Normal:
				prefix = "ui_pvp_icon_";
				break;
			case EICON_TYPE.Mini:
				prefix = "ui_pvp_icon_mini_";
				break;
		}

		// E.g. Mini mode with GOLD gives "ui_pvp_icon_mini_03"; an unlisted league yields an empty
		// sprite name.
		switch (type)
		{
			case ELEAGUE_TYPE.BRONZE:
				return prefix + "01";
			case ELEAGUE_TYPE.SILVER:
				return prefix + "02";
			case ELEAGUE_TYPE.GOLD:
				return prefix + "03";
			case ELEAGUE_TYPE.MASTER:
				return prefix + "04";
			default:
				return string.Empty;
		}
	}
	#endregion
}
