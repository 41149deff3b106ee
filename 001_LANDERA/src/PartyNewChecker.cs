/*
 * Turns every new-badge renderer on or off depending on whether the class matching the configured
 * type has something new.
 */
using UnityEngine;

public class PartyNewChecker : MonoBehaviour {
	[SerializeField]
	private Renderer[] newIcons;
	
	[SerializeField]
	private UnitClassType _type;
	
	public void CheckNew() {
		foreach(Renderer renderer in newIcons)
			renderer.enabled = BattleUnitDefinition.HasNewClass(GetClassType());
	}
	
	private BattleClassDefinition GetClassType() {
		BattleClassDefinition[] definitions = LocalDatabase.Shared.GetDefinitions<BattleClassDefinition>() as BattleClassDefinition[];
		// Linear search over all class definitions; when none matches, null is passed to
		// HasNewClass.
		for(int i = 0; i < definitions.Length; i++) {
			if(_type == definitions[i].unitClassType) return definitions[i];
		}
		return null;
	}
}
