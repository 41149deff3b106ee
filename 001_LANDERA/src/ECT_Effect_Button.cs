/*
 * Holds one effect slot's playback settings as text fields: lifetime and delay in seconds, speed
 * and Z. It also holds the move type that ECT_EffectManager reads when it plays the slot.
 * SettingReset zeroes the fields and returns the type to None. Each moveSet_ handler picks a type,
 * shows it on MoveTypeText and closes the chooser.
 */
using UnityEngine;

public class ECT_Effect_Button : MonoBehaviour 
{
	public UIInput LifeTime;// 초로 되어있음. 0이면 무한
	public UIInput Delay; // 초로 되어있음, 0이면 즉시
	public UIInput Speed;
	public UIInput Pos_Z;

	public GameObject MoveSetOpen;
	public GameObject MoveSetClose;

	public EFFECT_MOVE_TYPE move_type;
	public tk2dTextMesh MoveTypeText;

	//이펙트 이동 타입
	public enum EFFECT_MOVE_TYPE
	{
		/// <summary>
		/// None has no case in IE_Move_Effect, so an effect with this type never moves.
		/// </summary>
		None = 0, 
		Right, 
		Left, 
		Up, 
		Down,
		Arrow,
	}

	public void SettingReset()
	{
		LifeTime.value = "0";// 초로 되어있음. 0이면 무한
		Delay.value = "0"; // 초로 되어있음, 0이면 즉시
		Speed.value = "0";
		Pos_Z.value = "0";

		moveSetting(ECT_Effect_Button.EFFECT_MOVE_TYPE.None);
	}

	//--------------------------------------------

	private void moveSetting(EFFECT_MOVE_TYPE m_type)
	{
		move_type = m_type;
		MoveTypeText.text = m_type.ToString();

		moveSet_Close();
	}

	private void moveSet_Close()
	{
		MoveSetOpen.SetActive(true);
		MoveSetClose.SetActive(false);
	}

	private void moveSet_Open()
	{
		MoveSetOpen.SetActive(false);
		MoveSetClose.SetActive(true);
	}

	private void moveSet_None()
	{
		moveSetting(ECT_Effect_Button.EFFECT_MOVE_TYPE.None);
	}

	private void moveSet_Right()
	{
		moveSetting(ECT_Effect_Button.EFFECT_MOVE_TYPE.Right);
	}

	private void moveSet_Left()
	{
		moveSetting(ECT_Effect_Button.EFFECT_MOVE_TYPE.Left);
	}
	private void moveSet_Up()
	{
		moveSetting(ECT_Effect_Button.EFFECT_MOVE_TYPE.Up);
	}
	private void moveSet_Down()
	{
		moveSetting(ECT_Effect_Button.EFFECT_MOVE_TYPE.Down);
	}
	private void moveSet_Arrow()
	{
		moveSetting(ECT_Effect_Button.EFFECT_MOVE_TYPE.Arrow);
	}
}
