/*
 * Shows the current stage name and wave progress during a battle. Start subscribes to the battle
 * controller's state changes. When the battle reaches START, it also subscribes to the context's
 * wave-count event and the stage manager's run-state event. Either event then rewrites both labels
 * through UpdateDesc.
 */
using UnityEngine;

public class BattleStageProgressUI : MonoBehaviour {
	[SerializeField]
	tk2dTextMesh		_txtStageName;

	[SerializeField]
	tk2dTextMesh		_txtWaveNum;


	// Use this for initialization
	void Start () {
		BattleController.Shared.OnChangedState		+= HandleBattleController_OnChangedState;
	}

	void HandleBattleController_OnChangedState ( BattleController con, BattleController.State newstate, BattleController.State oldstate )
	{
		switch ( newstate ) {
			case BattleController.State.READY_STAGE:
					break;
			case BattleController.State.START:
				// The labels follow wave and stage changes only from START on; before then they
				// keep their scene text.
				BattleContext.Shared.OnChangedStageWaveCount += this.Context_OnChangedCurrentStageWaveCount;
				BattleFlowManager.Shared.StageManager.OnChangedRunState += this.BattleStageManager_OnChangedRunState;
				break;
			case BattleController.State.RUNNING:
					break;
		}
	}

	void Context_OnChangedCurrentStageWaveCount( int n )
	{
		this.UpdateDesc();
	}

	//-----------------------------------------------
	// Battle Flow Manager
	//-----------------------------------------------
	// Stage 
	private void BattleStageManager_OnChangedRunState( BattleStageManager stage_manager )
	{
		switch ( stage_manager.CurrentRunState ) {
			case BattleStageManager.RunState.READY: break;

			// Refreshes as a stage transition starts showing, so the new stage name and wave total
			// appear with it.
			case BattleStageManager.RunState.TRANSITION_SHOWING:
				UpdateDesc();
				break;
		}
	}
	private void PvPStageManager_OnChangedRunState( PvPStageManager stage_manager )
	{
		switch ( stage_manager.CurrentRunState ) {
			case BattleStageManager.RunState.READY: break;

			case BattleStageManager.RunState.TRANSITION_SHOWING:
				UpdateDesc();
				break;
		}
	}

	public void Dispose()
	{
		// After this runs the labels are gone, so UpdateDesc must not be reached once the object
		// is destroyed.
		_txtStageName	= null;
		_txtWaveNum		= null;
	}

	void OnDestroy()
	{
		this.Dispose();
	}

	void UpdateDesc()
	{
		// Reads the stage manager's current definition. The chapter name is localized and followed
		// by the stage priority, e.g. "<chapter>-3" and "WAVE 2/5".
		BattleStageDefinition stage		= BattleFlowManager.Shared.StageManager.Definition;

		_txtStageName.text				= string.Format( "{0}-{1}", TextLocaleDefinition.GetCurrentLocaleText( stage.Chapter.Name ), stage.Priority );
		_txtWaveNum.text				= string.Format( "WAVE {0}/{1}", BattleContext.Shared.CurrentWaveCount , BattleContext.Shared.TotalStageWaveCount );
	}

}
