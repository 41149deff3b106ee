/*
 * Shows one guardian's portrait, HP, level, GP pips and upgrade history, for the own side or the
 * enemy side as set by _isOwner. The object stays hidden until TWContext raises OnBuildGuardian.
 * Run then binds this panel to that side's GP, level and history events and to the guardian's HP
 * event, fills in the starting values and shows the panel.
 */
using UnityEngine;
using System;

public class TWGuardianInfoUI : MonoBehaviour
{

    [SerializeField] private tk2dClippedSprite _sprFace;
    [SerializeField] private  tk2dTextMesh    _txtLevel;
    [SerializeField] private  tk2dTextMesh _txtHp;
    [SerializeField] private tk2dUIProgressBar _barHp;
    [SerializeField] private  tk2dSprite[] _sprGPs;
    [SerializeField] private bool _isOwner;
    [SerializeField] private TWCardSelectHistoryManager _historyManager;

    void Start()
    {
        gameObject.SetActive(false);
        // Subscribed before the object is hidden; the delegate still reaches Run while the object
        // is inactive.
        TWContext.Shared.OnBuildGuardian += Run;

        for(int i=0; i< _sprGPs.Length; i++){
            _sprGPs[i].renderer.enabled = false;
        }
    }

    /// <summary>
    /// Subscribes to the events on each call, then resets both guardian levels to zero before
    /// showing the panel.
    /// </summary>
    private void Run(){
        BattleUnit gur;
        if(_isOwner){
            gur = TWContext.Shared.ownGuardian;
            TWContext.Shared.OnOwnGPChanged += HandleOnChangeGP;
            TWContext.Shared.OnOwnLevelChanged += HandleOnLevel;
            TWContext.Shared.OnOwnHistoryChanged += HandleOnChangeHistory;
            HandleOnChangeHistory(true);
            
        }else{
            gur = TWContext.Shared.enemyGuardian;
            TWContext.Shared.OnEnemyGPChanged += HandleOnChangeGP;
            TWContext.Shared.OnEnemyLevelChanged += HandleOnLevel;
            TWContext.Shared.OnEnemyHistoryChanged += HandleOnChangeHistory;
            HandleOnChangeHistory(false);
        }


        if(gur != null){
            _sprFace.SetSprite( gur.unitDefinition.GetUnitFaceTexture() );
            // HP is shown as full at build time, with MaxHP used for both numbers.
            _txtHp.text = String.Format("{0}/{1}",gur.MaxHP, gur.MaxHP);
            _barHp.Value = 1;
            gur.OnChangedHp += HandleOnChangeHP;
        }

        TWContext.Shared.OwnGuardianLevel = 0;
        TWContext.Shared.EnemyGuardianLevel = 0;

        gameObject.SetActive(true);
    }

    void HandleOnChangeHP(BattleUnit u){
        _txtHp.text = String.Format("{0}/{1}",u.CurrentHp, u.MaxHP);
        _barHp.Value = u.CurrentHp/u.MaxHP;
    }

    private void HandleOnChangeGP(float f){
        // Converts GP to whole spaces by truncation: with GPPerSpace 10, 35 GP gives 3, so pips 0
        // to 2 are lit and the rest hidden.
        int GP = (int) (f/BattleSettingData.Shared.guardianSetting.GPPerSpace);
        
        for(int i=0; i< _sprGPs.Length; i++){
            if(i < GP ){
                _sprGPs[i].renderer.enabled = true;
            }else{
                _sprGPs[i].renderer.enabled = false;
            }
        }
    }
    private void HandleOnLevel(int i){
        _txtLevel.text = String.Format("LV {0}/{1}",i, BattleSettingData.Shared.guardianSetting.maxLevel);
    }

    /// <summary>
    /// The flag, not _isOwner, picks which history list is shown.
    /// </summary>
    private void HandleOnChangeHistory(bool isOwn){
        if(isOwn){
            _historyManager.Set(TWContext.Shared.upgradeHistory.ToArray());
        }else{
            _historyManager.Set(TWContext.Shared.e_upgradeHistory.ToArray());
        }
        
    }
}
