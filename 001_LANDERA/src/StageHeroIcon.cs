using UnityEngine;

/// <summary>
/// A hero slot of a party strip: the hero's face with grade, level and class, a leader mark, or
/// an empty frame in the given colour.
/// </summary>
public class StageHeroIcon : MonoBehaviour
{
	[SerializeField]
	private tk2dClippedSprite faceIcon;
	[SerializeField]
	private tk2dTextMesh txtGrade;
	[SerializeField]
	private tk2dTextMesh txtLevel;
	[SerializeField]
	private tk2dSprite classType;
	[SerializeField]
	private GameObject infoObj;
	[SerializeField]
	private GameObject leaderMark;
	[SerializeField]
	private tk2dSprite emptyFrame;

	// The screens that own the icon, when it sits in one of them.
	public PartySelectUI _partySelectUI;
	public PvPWavesPartySelect _PvPWavesPartySelect;

	private PartySelectUI.UIType _uiType = PartySelectUI.UIType.STAGE;

	public BattleUnitDefinition Definition { get; private set; }

	public void SetUIType(PartySelectUI.UIType type)
	{
		_uiType = type;
	}

	public void Set(BattleUnitDefinition definition)
	{
		Definition = definition;
		if (definition == null)
		{
			SetEmpty(Color.white);
			return;
		}

		emptyFrame.gameObject.SetActive(false);
		faceIcon.gameObject.SetActive(true);
		infoObj.SetActive(true);

		faceIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, definition.character.FaceImageResourceName);
		txtGrade.text = definition.character.grade.ToString();
		txtLevel.text = string.Format("LV{0}", definition.PlayerUnitExData.level);
		classType.ChangeClassLabelByClass(definition.character.battleClass.unitClassType);
		UnSetLeader();
	}

	/// <summary>
	/// An empty slot: only the frame shows, tinted with color.
	/// </summary>
	public void SetEmpty(Color color)
	{
		Definition = null;
		faceIcon.gameObject.SetActive(false);
		infoObj.SetActive(false);
		emptyFrame.gameObject.SetActive(true);
		emptyFrame.color = color;
		UnSetLeader();
	}

	public void SetLeader()
	{
		leaderMark.SetActive(true);
	}

	public void UnSetLeader()
	{
		leaderMark.SetActive(false);
	}
}
