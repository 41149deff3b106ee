/*
 * Runs the guardian upgrade popup: five cards (two common, three private to the selected
 * guardian), a GP gauge, and a start button that unlocks after a respawn delay. Start computes the
 * delay and subscribes to GP changes, and Init fills the cards. Tapping a card selects it; tapping
 * the same card again buys it through BtnConfirm, which spends GP, applies the upgrade, records
 * levels, informs other players in a multiplayer game and refreshes the cards. Exit unsubscribes
 * and closes the popup after a short delay.
 */
using UnityEngine;

public class TWCardSelectUIManager : Popup {

    [SerializeField] TWCardSelectItem[] _items;

    [SerializeField] GameObject _goInfoLayer;
    [SerializeField] tk2dTextMesh _txtName;
    [SerializeField] tk2dTextMesh _txtDesc;
    [SerializeField] MovingText _movingtxtDesc;

    [SerializeField] TweenPosition _tpBottom;

    [SerializeField] tk2dSprite[] _sprGPs;

    [SerializeField] GameObject _goBtnStart;
    [SerializeField] GameObject _goLockStart;
    [SerializeField] tk2dSprite _sprTime;

    private float _respawnTime;
    private float _elapsedTime;

    private int _selectedIndex;
    private GuardianUpgradeDefinition _selectedDef;

   public event VoidDelegate OnExit;

    void Start()
    {
        for (int i = 0; i < _sprGPs.Length;i++ )
            _sprGPs[i].renderer.enabled = false;

        // The delay grows with the spawn count and is capped at respawnTimeMax. For example, init
        // 5 plus 2 per spawn with three spawns gives min(11, max).
        _respawnTime = Mathf.Min( BattleSettingData.Shared.guardianSetting.respawnTimeInit + TWContext.Shared.ownSpawnNumber * BattleSettingData.Shared.guardianSetting.respawnTimePlus, BattleSettingData.Shared.guardianSetting.respawnTimeMax);
        _elapsedTime = 0f;

        _goBtnStart.SetActive(false);
        _goLockStart.SetActive(true);

        TWContext.Shared.OnOwnGPChanged += HandleOnChangeGP;
        HandleOnChangeGP( TWContext.Shared.OwnGP );
    }

    void Update()
    {
        _elapsedTime += Time.deltaTime;
        if (_elapsedTime >= _respawnTime && !_goBtnStart.activeSelf)
        {
            _goBtnStart.SetActive(true);
            _goLockStart.SetActive(false);
        }
        else
        {
            // The remaining whole seconds, clamped to 0–9, pick a digit sprite. For example, 3.7
            // seconds left shows 3.
            int Time = (int)(_respawnTime - _elapsedTime);
            Time = Mathf.Clamp( Time, 0,9 );
            _sprTime.SetSprite(string.Format("ui_ingame_damage01txt_{0}", Time));
        }
        _movingtxtDesc.AdvanceTime(Time.deltaTime);

    }

    public override void Init()
    {
        BattleUiManager.Shared.HideActionblock();
        ShowUI();
        _txtName.text = string.Empty;
        _txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_PVP_SMASH_INGAME_SKILL_DESC_DEFAULT");
        _movingtxtDesc.Text = _txtDesc.text;
        // Cards 0 and 1 use COMMON option numbers 1 and 2, and cards 2–4 use the guardian's
        // private category with option numbers 1–3. Each card offers the next level and falls back
        // to the current level when no next one exists.
        for(int i=0; i < 5;i++)
        {
            GuardianUpgradeDefinition def = null;
            bool canhave = false;
            if ( i < 2 )
            {
                def = GetDefinition(SisterSkillDefinition.Category.COMMON, i + 1, TWContext.Shared.guardianUpgradeLevelList[i] + 1);
                if (def == null)
                {
                    def = GetDefinition(SisterSkillDefinition.Category.COMMON, i + 1, TWContext.Shared.guardianUpgradeLevelList[i]);
                }
                // Common cards stay unlocked even when only the current level was found.
                canhave = true;
            }
            else
            {
                def = GetDefinition(TWContext.Shared.selectedGuardian.GetPrivateSisCategory(), i - 1, TWContext.Shared.guardianUpgradeLevelList[i] + 1);
                if (def != null)
                {
                    canhave = true;
                }
                else
                {
                    def = GetDefinition(TWContext.Shared.selectedGuardian.GetPrivateSisCategory(), i - 1, TWContext.Shared.guardianUpgradeLevelList[i]);
                }

                // Private cards lock once the guardian level reaches 5, whatever definition was
                // found.
                if (TWContext.Shared.OwnGuardianLevel >= 5)
                {
                    canhave = false;
                }
            }

            _items[i].Init( def, (!canhave) );
            _items[i].SetSelected( false );
        }
        // -1 means nothing is selected, so the first tap on any card only selects it.
        _selectedIndex = -1;
    }

    public override void Exit()
    {
        // While the world UI is locked, Exit returns at once and the GP handler stays subscribed.
        if (TWWorldManager.Shared.isUILock)
            return;
        TWContext.Shared.OnOwnGPChanged -= HandleOnChangeGP;
        BattleUiManager.Shared.ShowActionblock();
        HideUI();
        // The callback runs once, 0.5 seconds after HideUI starts the bottom panel's tween. It
        // raises OnExit, moves to the next party and removes this popup from the list.
        MuInterval.SetUnique((int runcount) =>
        {
            if (this.OnExit != null)
                OnExit();
            TWWorldManager.Shared.RunGoNextOwnParty();
            PopupUIManager.Shared.ListPop(this, true);
        }, 0.5f, 1, false);
        
    }
    
    /// <summary>
    /// num is the card index 0–4, passed in by the button handlers below. A second tap on the
    /// already selected card confirms the purchase.
    /// </summary>
    void BtnSelected(int num)
    {
        if (num == _selectedIndex)
        {
            BtnConfirm();
            return;
        }

        for( int i=0;i< 5;i++)
        {
            if (num == i)
                _items[i].SetSelected(true);
            else
                _items[i].SetSelected(false);
        }

        this._selectedDef = _items[num].definition;
        this._selectedIndex = num;
        _txtName.text = TextLocaleDefinition.GetCurrentLocaleText(_selectedDef.name);
        _txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText(_selectedDef.desc);
        _movingtxtDesc.Text = _txtDesc.text;
    }

    /// <summary>
    /// Returns the first definition matching category, option number and level, fetched again by id
    /// from the database, or null when none matches.
    /// </summary>
    GuardianUpgradeDefinition GetDefinition(SisterSkillDefinition.Category sisCategory, int opNum, int level)
    {
        foreach (GuardianUpgradeDefinition definition in LocalDatabase.Shared.GetDefinitions<GuardianUpgradeDefinition>())
        {
            if (definition.sisCategory == sisCategory && definition.optionNum == opNum && definition.level == level)
            {
                return LocalDatabase.Shared.GetDefinition<GuardianUpgradeDefinition>(definition.id);
            }
        }

        return null;
    }

    void BtnConfirm()
    {
        // At max guardian level, only upgrades whose upgradeCategory is COMMON can still be
        // bought.
        if (TWContext.Shared.OwnGuardianLevel >= BattleSettingData.Shared.guardianSetting.maxLevel && _selectedDef.upgradeCategory != GuardianUpgradeDefinition.Category.COMMON)
            return;

        if (_selectedDef != null && TWContext.Shared.OwnGP >= _selectedDef.cost * BattleSettingData.Shared.guardianSetting.GPPerSpace)
        {
            TWContext.Shared.OwnGP -= _selectedDef.cost * BattleSettingData.Shared.guardianSetting.GPPerSpace;
            PassiveSkillHandler.InvokeOtherAddstate(_selectedDef.addKey, TWContext.Shared.ownGuardian, null, 1, -1, false, 0f, 0f);
            TWContext.Shared.guardianUpgradeLevelList[_selectedIndex]++;

            // Private upgrades are added to history, raise the guardian level by one, and store
            // this card's new level as the parts level.
            if (_selectedDef.sisCategory != SisterSkillDefinition.Category.COMMON)
            {
                TWContext.Shared.AddUpgradeHistory(_selectedDef);
                TWContext.Shared.OwnGuardianLevel++;
                TWContext.Shared.OwnPartsLevel = TWContext.Shared.guardianUpgradeLevelList[_selectedIndex];
            }
            else
            {
                // A common level that reaches 4 drops back to 3, so the next Init offers level 4
                // again.
                if (TWContext.Shared.guardianUpgradeLevelList[_selectedIndex] == 4)
                    TWContext.Shared.guardianUpgradeLevelList[_selectedIndex] = 3;
            }

            if (LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING)
            {
                // Sends the card index and its new level to the other players.
                LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("TW_Guardian_Upgrade", _selectedIndex, TWContext.Shared.guardianUpgradeLevelList[_selectedIndex]), false);
            }

            // Init rebuilds every card and resets the selection, so another purchase needs two new
            // taps.
            Init();
        }
    }

    private void HideUI()
    {
        if( _tpBottom != null)
            _tpBottom.Play(false);
    }

    private void ShowUI()
    {
        if (_tpBottom != null)
            _tpBottom.Play(true);
    }

    void BtnCommon1()
    {
        BtnSelected(0);
    }
    void BtnCommon2()
    {
        BtnSelected(1);
    }

    void BtnPrivate1()
    {
        BtnSelected(2);
    }

    void BtnPrivate2()
    {
        BtnSelected(3);
    }

    void BtnPrivate3()
    {
        BtnSelected(4);
    }

    void HandleOnChangeGP(float f)
    {
        // Each whole space of GP lights one gauge sprite. For example, 130 GP at 50 per space
        // lights two.
        int gp = (int)(f / BattleSettingData.Shared.guardianSetting.GPPerSpace);
        for ( int i=0;i < _sprGPs.Length;i++)
        {
            if ( i < gp)
                _sprGPs[i].renderer.enabled = true;
            else
                _sprGPs[i].renderer.enabled = false;
        }
    }
}
