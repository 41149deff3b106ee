/*
 * Shows the player's PvP party and an opponent party as VillageUnit models, each with star, level
 * and training labels, plus one sister-skill icon per side. Awake builds the player's side from
 * the PvP party preset and hides the enemy stars, and CreateEnemyUnits replaces the enemy side.
 * Every Update advances all units by hand, since IsAutoUpdate is turned off on each unit created
 * here. Slots are matched by position: party entry i uses transform, star and label i, so these
 * arrays must be at least as long as the party.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPUnit : MonoBehaviour
{
    [SerializeField]
    Transform[] _myUnitPos;
    [SerializeField]
    Transform[] _enemyUnitPos;

    [SerializeField]
    StarSetting[]   _myUnitStar;            // 내 유닛 성급
    [SerializeField]
    tk2dTextMesh[]  _myUnitLevel;           // 내 유닛 레벨
    [SerializeField]
    tk2dTextMesh[] _myUnitTrainingStep;     // 내 유닛 각성상태
    [SerializeField]
    GameObject      _mySisterLayer;         // 내 자매 유닛 레이어
    [SerializeField]
    tk2dClippedSprite   _mySisterIcon;      // 내 자매 유닛 아이콘

    [SerializeField]
    StarSetting[]   _enemyUnitStar;         // 상대 유닛 성급
    [SerializeField]
    tk2dTextMesh[]  _enemyUnitLevel;        // 상대 유닛 레벨
    [SerializeField]
    tk2dTextMesh[]  _enemyUnitTrainingStep; // 상대 유닛 각성상태
    [SerializeField]
    GameObject      _enemySisterLayer;      // 상대 자매 유닛 레이어
    [SerializeField]
    tk2dClippedSprite _enemySisterIcon;     // 상대 자매 유닛 아이콘

    List<VillageUnit> _enemies = new List<VillageUnit>();
    List<VillageUnit> _myUnits = new List<VillageUnit>();
    
    void Awake()
    {
        CreateMyUnits();

        foreach (StarSetting star in _enemyUnitStar)
        {
            star.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        foreach (VillageUnit unit in _enemies)
        {
            unit.AdvanceTime(Time.smoothDeltaTime);
        }

        foreach (VillageUnit unit in _myUnits)
        {
            unit.AdvanceTime(Time.smoothDeltaTime);
        }
    }

    public void CreateMyUnits()
    {
        // Disposes existing units from the end of the list, so a repeated call rebuilds the side
        // from empty.
        while (_myUnits.Count > 0)
        {
            VillageUnit unit = _myUnits[_myUnits.Count - 1];
            _myUnits.RemoveAt(_myUnits.Count - 1);

            unit.Dispose();
        }

        int i = 0;

        PartyPreset preset = PlayerInfo.Shared.partyPreset[(int)PlayerInfo.PartyModeEnum.PVP];

        foreach (string id in preset.PartyIDList)
        {
            // An empty party slot clears its labels but still advances i, keeping later units in
            // their own slots.
            if (string.IsNullOrEmpty(id))
            {
                _myUnitStar[i].SetStar(0, StarSetting.Anchor.Center);
                _myUnitLevel[i].text = string.Empty;
                _myUnitTrainingStep[i].text = string.Empty;
            }
            else
            {
                BattleUnitDefinition def = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(id);

                // An unknown id skips the ++i below, so the next entry takes this slot and the
                // slot's labels keep their old text.
                if (def == null)
                    continue;

                VillageUnit unit = VillageUnit.New(def, transform, _myUnitPos[i].localPosition, null);

                _myUnits.Add(unit);

                unit.IsAutoUpdate = false;
                unit.Fbx.Play("idle", null, null, true);

                _myUnitStar[i].SetStar(def.character.grade, StarSetting.Anchor.Center);
                _myUnitLevel[i].text = string.Format("LV{0}", def.PlayerUnitExData.level);
                // A training step of 0 shows nothing, the maximum step shows "MAX", and any other
                // step shows "+n"; for example, step 3 of 5 shows "+3".
                _myUnitTrainingStep[i].text = def.trainingStep == 0 ? string.Empty : def.trainingStep == def.maxTrainingStep ? "MAX" : string.Format("+{0}", def.trainingStep);
            }
            ++i;
        }

        // Hidden first and shown only when the preset's sister maps to a skill definition.
        _mySisterLayer.SetActive(false);

        // The preset's sister ID finds the player's sister record, whose SisterID is then matched
        // against the skill definitions' Id.
        PlayerSisterData _playerSisterData = PlayerSisterData.GetValue_PlayerSisterID(preset.SisterID);

        if (_playerSisterData != null)
        {
            foreach (SisterSkillDefinition _sisterSkillDef in LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>())
            {
                if (_sisterSkillDef.Id == _playerSisterData.SisterID)
                {
                    _mySisterLayer.SetActive(true);
                    _mySisterIcon.SetSprite(_sisterSkillDef.DspTexture);
                    break;
                }
            }
        }
    }

    public void CreateEnemyUnits(List<BattleUnitDefinition> defs, string sisterID)
    {
        // Clears the previous opponent first, so a null list leaves the enemy side empty.
        DestroyEnemyUnits();

        if (defs == null)
            return;

        int i = 0;

        foreach (BattleUnitDefinition def in defs)
        {
            // Each enemy spawns 350 units to the right of its slot and walks in at 200 units per
            // second.
            VillageUnit unit = VillageUnit.New(def, transform, _enemyUnitPos[i].localPosition + Vector3.right * 350.0f, null);

            unit.IsAutoUpdate = false;
            unit.MovePerSec = 200.0f;
            unit.MoveTo(new Vector2[] { _enemyUnitPos[i].localPosition }, true, 1, null);

            _enemies.Add(unit);
            _enemyUnitStar[i].gameObject.SetActive(true);
            _enemyUnitStar[i].SetStar(def.character.grade, StarSetting.Anchor.Center);
            _enemyUnitLevel[i].text = string.Format("LV{0}", def.PlayerUnitExData.level);
            _enemyUnitTrainingStep[i].text = def.trainingStep == 0 ? string.Empty : def.trainingStep == def.maxTrainingStep ? "MAX" : string.Format("+{0}", def.trainingStep);

            ++i;
        }

        // With no matching Id, the sister layer stays hidden from DestroyEnemyUnits.
        foreach (SisterSkillDefinition _sisterSkillDef in LocalDatabase.Shared.GetDefinitions<SisterSkillDefinition>())
        {
            if (_sisterSkillDef.Id == sisterID)
            {
                _enemySisterLayer.SetActive(true);
                _enemySisterIcon.SetSprite(_sisterSkillDef.DspTexture);
                break;
            }
        }
    }

    public void DestroyEnemyUnits()
    {
        // Resets exactly three slots, so each enemy label array needs at least three entries.
        for (int i = 0; i < 3; ++i)
        {
            _enemyUnitStar[i].SetStar(0, StarSetting.Anchor.Center);
            _enemyUnitStar[i].gameObject.SetActive(false);
            _enemyUnitLevel[i].text = string.Empty;
            _enemyUnitTrainingStep[i].text = string.Empty;
        }

        foreach (VillageUnit unit in _enemies)
        {
            // Enemies are removed by destroying their GameObject, whereas CreateMyUnits calls
            // Dispose on the player's units.
            Destroy(unit.gameObject);
        }

        _enemies.Clear();

        _enemySisterLayer.SetActive(false);
    }
}
