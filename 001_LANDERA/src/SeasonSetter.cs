/*
 * Shows or hides its GameObject once at Start, according to the current GlobalSettingData season,
 * using one inspector flag for each season.
 */
using UnityEngine;

public class SeasonSetter : MonoBehaviour
{
	private enum ETYPE
	{
		Activator = 0,
	}

	[SerializeField]
	private ETYPE _type;

	[SerializeField]
	private bool _isSpring = false;

	[SerializeField]
	private bool _isSummer = false;

	[SerializeField]
	private bool _isFall = false;

	[SerializeField]
	private bool _isWinter = false;

	private void Start()
	{
		switch(_type)
		{
			case ETYPE.Activator:
				{
					Activator();
				}
				break;
		}
	}

	private void Activator()
	{
		// A season value outside these four cases leaves the object's active state unchanged.
		switch(GlobalSettingData.Shared.Season)
		{
			case GlobalSettingData.ESEASON.SPRING:
				{
					this.gameObject.SetActive(_isSpring);
				}
				break;
			case GlobalSettingData.ESEASON.SUMMER:
				{
					this.gameObject.SetActive(_isSummer);
				}
				break;
			case GlobalSettingData.ESEASON.FALL:
				{
					this.gameObject.SetActive(_isFall);
				}
				break;
			case GlobalSettingData.ESEASON.WINTER:
				{
					this.gameObject.SetActive(_isWinter);
				}
				break;
		}
	}
}
