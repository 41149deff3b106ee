/*
 * Shows or hides all the "new" icon renderers depending on whether the configured class has a new
 * passive skill.
 */
using UnityEngine;

public class RuneNewChecker : MonoBehaviour
{
	[SerializeField]
	private Renderer[]		newIcons;
	[SerializeField]
	private UnitClassType	_type;

	public void CheckNew()
	{
		// The class key is the enum name with its first four characters removed, in lower case. A
		// name shorter than four characters makes Remove throw.
		bool active = PassiveSkillDefinition.HasNewPassive(_type.ToString().Remove(0, 4).ToLower());

		foreach (var newIcon in newIcons)
		{
			newIcon.enabled = active;
		}
	}
}
