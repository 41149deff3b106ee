/*
 * Drives the battle's fever gauge and its three point sprites from battle events. Start zeroes the
 * gauge and hooks the per-tick and state-change events. The fever amount and number events are
 * hooked only between the START and FINISHED states. Amount changes set a target that the gauge
 * eases toward on each tick, while number changes light or darken one point sprite.
 */
using UnityEngine;

public class BattleFeverGuageController : MonoBehaviour 
{
	public tk2dHpGaugeController	feverGauge;

	/// <summary>
	/// Fraction the gauge eases toward: the fever amount divided by 100, so an amount of 100 maps
	/// to a full gauge.
	/// </summary>
	float	targetGauageValue;

	public tk2dSprite	point1;
	public tk2dSprite	point2;
	public tk2dSprite	point3;

	int feverNumber;

	void Awake() 
	{
	}

	// Use this for initialization
	void Start () 
	{
		feverGauge.GaugeValue = 0.0f;
		
		if( ScreenHelper.Shared.IsNarrowThanGuide == true )
		{
			transform.SetLocalY(-185f);
		}
				
		BattleController.Shared.OnAdvanceTime += AdvanceTime;
		
		BattleController.Shared.OnChangedState += HandleBattleController_OnChangedState;
	}
	
	void HandleBattleController_OnChangedState (BattleController con, BattleController.State newstate, BattleController.State oldstate)
	{
		switch(newstate)
		{
		case BattleController.State.START:
			BattleContext.Shared.OnChangedFeverAmount += HandleChangedFeverAmount;
			BattleContext.Shared.OnChangedFeverNumber += HandleChangedFeverNumber;
			break;
		case BattleController.State.RUNNING:
			break;
		case BattleController.State.FINISHED:
			BattleContext.Shared.OnChangedFeverAmount -= HandleChangedFeverAmount;
			BattleContext.Shared.OnChangedFeverNumber -= HandleChangedFeverNumber;
			break;
		}
	}
	
	public void Dispose()
	{
		try
		{
			BattleController.Shared.OnAdvanceTime -= AdvanceTime;
			BattleController.Shared.OnChangedState -= HandleBattleController_OnChangedState;			
		}
		catch
		{
		}
	}

	protected void AdvanceTime( float dt_sec )
	{
		AdvanceGuage(dt_sec);
	}
	
	protected void HandleChangedFeverAmount(float fever_amount)
	{
		targetGauageValue = fever_amount/100f;
	}

	public int FeverNumber 
	{
		get { return feverNumber; }
		set { feverNumber = value; }
	}

	protected void HandleChangedFeverNumber(int fever_number)
	{
		tk2dSprite point = null;
		
		// A drop darkens the point of the previous number, so 3 to 2 blackens point3. Otherwise
		// the point of the new number turns white, so 1 to 2 whitens point2. Numbers outside 1 to
		// 3 leave every point unchanged.
		if(fever_number - FeverNumber < 0)
		{
			switch(FeverNumber)
			{
			case 1:
				point = point1;
				break;
			case 2:
				point = point2;
				break;
			case 3:
				point = point3;
				break;
			}
			
			if (point != null) 
			{
				point.color = Color.black;
			}
		}
		else
		{
			switch(fever_number)
			{
			case 1:
				point = point1;
				break;
			case 2:
				point = point2;
				break;
			case 3:
				point = point3;
				break;
			}
			
			if (point != null) 
			{
				point.color = Color.white;
			}
		}

		FeverNumber = fever_number;
	}

	protected void AdvanceGuage( float dt_sec )
	{
		// Closes one fifth of the remaining gap per tick, whatever dt_sec is. With a target of 0.5
		// and a gauge at 0, it reads 0.1, then 0.18.
		feverGauge.GaugeValue += (targetGauageValue-feverGauge.GaugeValue)/5f;
	}
}
