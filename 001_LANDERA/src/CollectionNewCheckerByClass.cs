/*
 * Shows or hides a set of renderers that mark whether any collected unit of one class is still new
 * in the collection. It recomputes on Awake and on every LocalNewController change, and
 * unsubscribes on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionNewCheckerByClass : MonoBehaviour
{
	[SerializeField]
	private CollectionUIManager _owner;
	[SerializeField]
	private Renderer[] newIcons;
	[SerializeField]
	private UnitClassType _classType;
	
	void Awake()
	{
		LocalNewController.Shared.OnChange += CheckNew;

		CheckNew();
	}

	void OnDestroy()
	{
		LocalNewController.Shared.OnChange -= CheckNew;
	}

	public void CheckNew()
	{
		bool isNew = false;
		
		List<string> collectedUnitIdList = _owner.GetCollectedUnitIDList();
		
		foreach (BattleCharacterDefinition character in DataCaches.CharacterDefByClass[_classType])
		{
			// Only units the owner reports as collected count, and the first new one ends the
			// search.
			if (collectedUnitIdList.Contains(character.keyname) &&
			    LocalNewController.Shared.IsNew(LocalNewController.NewType.Collection, character.keyname))
			{
				isNew = true;
				break;
			}
		}
		
		SetNewEnable(isNew);
	}
	
	private void SetNewEnable(bool enable)
	{
		foreach (Renderer newIcon in newIcons)
		{
			newIcon.enabled = enable;
		}
	}
}
