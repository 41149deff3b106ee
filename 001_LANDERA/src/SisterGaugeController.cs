/*
 * Shows the selected sister's face, three fever gauge bars and, in TW scenes, a guardian charge
 * bar. Start hides the whole object when no sister is selected or the world has none. Otherwise it
 * collects the FeverBar children, their Glow children and the glow fade tweens, then subscribes to
 * the battle controller. Fever events are subscribed on START and dropped on FINISHED, and
 * FeverNumber records how many bars are full so the amount handler knows which bar to fill.
 */
using UnityEngine;
using System.Collections.Generic;

public class SisterGaugeController : MonoBehaviour {
	[SerializeField] private tk2dClippedSprite face;
	[SerializeField] private tk2dUIProgressBar _guardianBar;
	[SerializeField] private TweenAlpha _guardianGlow;
	private List<tk2dUIProgressBar> gauges;
	private List<GameObject> glows;
	private List<TweenAlpha> alphas;
	float GaugeValue;
	private int feverNumber;
	int gaugeCount = 3;

	#region -=-=-=- Unity Event Method -=-=-=-=-
	void Start () {
		if(string.IsNullOrEmpty(PlayerInfo.Shared.SelectedSister) || BattleWorldManager.Shared.isNoSister)
		{
			gameObject.SetActive(false);
			return;
		}


		gauges = new List<tk2dUIProgressBar>();
		// Child names count from 1, so gauges[0] is "FeverBar1".
		for(int i = 1; i <= gaugeCount; i++)
		{
			GameObject o = gameObject.GetChild(string.Format("FeverBar{0}",i));
			tk2dUIProgressBar ub = o.GetComponent<tk2dUIProgressBar>();
			gauges.Add(ub);
		}
		glows = new List<GameObject>();

		for(int j = 0; j < gaugeCount; j++)
		{
			GameObject go = gauges[j].gameObject.GetChild("Glow");
			glows.Add (go);
		}
		alphas = new List<TweenAlpha>();
		for(int i = 0; i < gaugeCount; i++)
		{
			TweenAlpha glowAlpha = glows[i].GetComponent<TweenAlpha>();
			alphas.Add (glowAlpha);
			glows[i].SetActive(false);
		}
		BattleController.Shared.OnAdvanceTime += this.AdvanceTime;
		BattleController.Shared.OnChangedState += HandleBattleController_OnChangedState;

		if(_guardianBar != null)
		{
			// The guardian bar is only fed when it is assigned and the scene is TW.
			if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
				TWContext.Shared.OnGuardianChargeGaugeChanged += HandleChangeGuardianChargeGauge;
		}

		if(_guardianGlow != null)
			_guardianGlow.gameObject.SetActive(false);
	}

	void HandleBattleController_OnChangedState (BattleController con, BattleController.State newstate, BattleController.State oldstate)
	{
		switch(newstate)
		{
		case BattleController.State.START:
			BattleContext.Shared.OnChangedFeverAmount += HandleChangedFeverAmount;
			BattleContext.Shared.OnChangedFeverNumber += HandleChangedFeverNumber;

			// The face sprite is set on the next frame from the selected sister's skill
			// definition.
			MuInterval.NextFrameOnceUnique(()=>{
				if(!string.IsNullOrEmpty(PlayerInfo.Shared.SelectedSister))
				{
					SisterSkillDefinition def = LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);
					face.SetSprite (def.DspTexture);
				}
				else
				{
					face.gameObject.SetActive(false);
				}
			}, false);
			break;
		case BattleController.State.RUNNING:
			return;
		case BattleController.State.FINISHED:
			BattleContext.Shared.OnChangedFeverAmount -= HandleChangedFeverAmount;
			BattleContext.Shared.OnChangedFeverNumber -= HandleChangedFeverNumber;

			break;
		}
	}

	public void RemoveThis()
	{
		// Any exception thrown by these unsubscriptions is ignored.
		try
		{
			BattleController.Shared.OnAdvanceTime -= this.AdvanceTime;
			BattleController.Shared.OnChangedState -= HandleBattleController_OnChangedState;
			BattleContext.Shared.OnChangedFeverAmount -= HandleChangedFeverAmount;
			BattleContext.Shared.OnChangedFeverNumber -= HandleChangedFeverNumber;
		}
		catch{}
	}

	public void Dispose()
	{
		UnityEngine.Object.DestroyImmediate(face);
		face = null;
	}
	#endregion

	#region -=-=-=- Unity Event Hendler -=-=-=-=-
	protected void AdvanceTime(float dt_sec) 
	{
		AdvanceGuage(dt_sec);
	}
	
	protected void HandleChangedFeverAmount(float fever_amount) 
	{
		GaugeValue = fever_amount;
		// The full bars' share is subtracted and the rest is scaled to one bar. With sisAmount
		// 100, one full bar and an amount of 150, bar index 1 shows 0.5. When all three bars are
		// full, no bar is updated.
		float gauge = GaugeValue - BattleContext.Shared.sisAmount * FeverNumber;
		if(FeverNumber != gaugeCount)
			gauges[FeverNumber].Value = gauge / BattleContext.Shared.sisAmount;
	}

	public int FeverNumber
	{
		get
		{
			return feverNumber;
		}
		set
		{
			feverNumber = value;
		}
	}

	protected void HandleChangedFeverNumber(int fever_number) 
	{
		// FeverNumber still holds the old count here, so both branches compare the old count with
		// the new one.
		if(fever_number - FeverNumber < 0)
		{
			// On a drop, the bar just above the new count is emptied (the last bar if all three
			// were full), and the glow at the new count is hidden.
			if(FeverNumber == gaugeCount)
			{
				gauges[gaugeCount - 1].Value = 0;
			}
			else
			{
				gauges[FeverNumber].Value = 0;
			}
			glows[fever_number].SetActive(false);
		}
		else
		{
			// On a rise, the glow at the old count is shown, and every bar below the new count is
			// filled with its fade tween reset. Going from 1 to 2 shows glow 1 and fills bars 0
			// and 1.
			glows[FeverNumber].SetActive(true);
			if(fever_number >= 1)
			{
				for(int i = 0; i < fever_number; i++)
				{
					gauges[i].Value = 1;
					alphas[i].Reset();
				}
			}
		}
		FeverNumber = fever_number;
	}

	protected void AdvanceGuage(float dt_sec)
	{
	}
	#endregion

	void OnDestroy()
	{
		Dispose();
	}

	void HandleChangeGuardianChargeGauge(float f)
	{
		// The charge is scaled by rp_max and clamped to 0–1, so 30 with rp_max 60 gives 0.5. The
		// glow is shown and played only when the bar is exactly full.
		_guardianBar.Value = Mathf.Clamp(f / BattleSettingData.Shared.guardianSetting.rp_max,0f,1f);
		if(_guardianBar.Value == 1f)
		{
			_guardianGlow.gameObject.SetActive(true);
			_guardianGlow.PlayForward();
		}
		else
		{
			_guardianGlow.gameObject.SetActive(false);
		}
	}
}
