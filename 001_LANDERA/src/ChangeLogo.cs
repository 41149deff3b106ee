using UnityEngine;

/// <summary>
/// The title logo in the player's language: Load shows the sprite named the prefix plus the
/// language's country code, e.g. "ui_title_logo_KR".
/// </summary>
public class ChangeLogo : MonoBehaviour
{
	[SerializeField] private tk2dSprite _logo;
	[SerializeField] private string _spritePrefix = "ui_title_logo_";

	public void Load()
	{
		_logo.SetSprite(_spritePrefix + TextLocaleDefinition.CurrentType.GetCountryCode());
	}
}
