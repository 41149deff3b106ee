/*
 * Shows the battle's gold total, counting the displayed value up to each new total in ten steps of
 * 0.1 seconds. One instance is kept in a static slot, and a second Awake throws. Gold changes
 * arrive through the battle context event, and the count moves only when its owner calls
 * AdvanceTime.
 */
using UnityEngine;

public class BattleGoldUI : MonoBehaviour 
{
	static BattleGoldUI	_shared = null;
	public static BattleGoldUI Shared
	{
		get { return _shared; }
	}
	
	float	currentGold;
	int	sumGold;
	int	gap;
	float	animationTime;
	int updateNum = 10;
	float updateTime = 0.1f;

	AudioDefinition goldSound;

	tk2dSprite sprGold;
	tk2dTextMesh txtGold;
	Transform tmScore;

	void Awake()
	{
		if( _shared != null )
		{
			throw new System.Exception();
		}

		_shared = this;

		sprGold = transform.GetChild("sprGold").GetComponent<tk2dSprite>();

		txtGold = transform.GetChild("TGold").GetComponent<tk2dTextMesh>();

		tmScore = transform.GetChild("scorePos").transform;
	}

	void Start()
	{
		BattleContext.Shared.OnChangedGold += HandleChangedGold;
		goldSound = LocalDatabase.Shared.GetDefinition<AudioDefinition>("SND_BATTLE_COIN");
	}

	void OnDestroy()
	{
		try
		{
			BattleContext.Shared.OnChangedGold -= HandleChangedGold;
		}
		catch {}

		sprGold = null;
		txtGold = null;

		if( _shared == this )
		{
			_shared = null;
		}
	}

	void HandleChangedGold (int n)
	{
		if( n == 0 )
		{
			return;
		}

		// Restarts the ten-step count. The gap is the new total minus the displayed value, so
		// going from 0 to 250 adds 25 per step.
		updateNum = 0;

		sumGold = n;
		gap = sumGold - (int)currentGold;
	}

	public void AdvanceTime( float dt_sec )
	{
		if(updateNum < 10)
		{
			animationTime += dt_sec;
			
			if( animationTime > updateTime )
			{
				animationTime = 0.0f;
				updateNum++;
				
				currentGold += gap * updateTime;
				
				txtGold.text = string.Format("{0:n0}", (int)currentGold);
			}
		}
		else
		{
			// Once the ten steps are done, shows the exact total rather than the truncated float
			// sum.
			txtGold.text = string.Format("{0:n0}", sumGold);
		}
	}

	public Vector2 GoldGainGlobalPosition
	{
		get
		{
			return tmScore.position.GetXY();
		}
	}
}
