/*
 * Holds one VillageUnit for a party slot and drives its motion. SetPartyMember creates, retargets
 * or disposes the unit and records three X positions around the slot for Roam to use. Update
 * passes frame time to the unit, so the unit only moves and animates while this component updates.
 * MoveUnit reads unitDefinition, so SetPartyMember must have run first with a non-null definition.
 */
using UnityEngine;
using System;

public class PartyMember : MonoBehaviour
{
    public VillageUnit unit;
    public BattleUnitDefinition unitDefinition = null;

    // 유닛 이동 관련 변수
    float _leftPosX;
    float _rightPosX;
    float _centerPosX;

    void Update()
    {
        if (unit != null)
        {
            unit.AdvanceTime(Time.deltaTime);
        }
    }

    public void Dispose()
    {
        if (unit != null)
        {
            unit.Dispose();
        }
    }

    /// <summary>
    /// 위치초기화
    /// </summary>
    public void InitUnitAnim()
    {
        if (unit == null)
            return;

        unit.StopMove();
        unit.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// 파티원 일렬로 오타!
    /// </summary>
    public void MoveUnit()
    {
        if (unit == null)
            return;

        unit.transform.Reset();

        unit.WeaponDefinition = unitDefinition.Weapon;
        unit.Fbx.Play("idle");

        unit.MovePerSec = 192f;
        // MoveTo toward X 1000 is handed to MuInterval.NextFrameOnceUnique, so it is not issued in
        // this call. Its completion callback is empty, so nothing follows the move.
        MuInterval.NextFrameOnceUnique(() =>
        {
            unit.MoveTo(new Vector2[] { new Vector2(1000f, 0f) }, true, 1, delegate (VillageUnit vu)
            {

            });
        });
    }

    /// <summary>
    /// 파티원 무브무브
    /// </summary>
    public void Move()
    {
        if (unit == null)
            return;

        unit.transform.Reset();
        unit.WeaponDefinition = null;
        unit.MovePerSec = 100f;

        // Each call picks a new half-width between 100 and 150. For example, with slot X 0 and
        // addXPos 20, the unit shuttles between -120 and 120.
        float addXPos = UnityEngine.Random.Range(0f, 50f);
        unit.Move2Point(this.transform.localPosition.GetXY() - new Vector2(100f + addXPos, 0f), this.transform.localPosition.GetXY() + new Vector2(100f + addXPos, 0f), true, 999);
    }

    /// <summary>
    /// Plays idle, then on its end picks one of six actions: walk to the left, right or center X,
    /// or play tada, ceremony or groggy. Each action's completion calls Roam again, so the cycle
    /// re-arms itself from callbacks. unit must be set before calling this, because there is no
    /// null check here.
    /// </summary>
    public void Roam()
    {
        unit.Fbx.Play("idle", (o) =>
        {
            // The int overload excludes the upper bound, so rand is 0 to 5 and every case is
            // reachable.
            int rand = UnityEngine.Random.Range(0, 6);
            switch (rand)
            {
                case 0:
                    // Left
                    unit.MoveTo(new Vector2[] { new Vector2(_leftPosX, 0f) }, true, 1, delegate (VillageUnit vu)
                    {
                        this.Roam();
                    });
                    break;
                case 1:
                    // Right
                    unit.MoveTo(new Vector2[] { new Vector2(_rightPosX, 0f) }, true, 1, delegate (VillageUnit vu)
                    {
                        this.Roam();
                    });
                    break;
                case 2:
                    // Center
                    unit.MoveTo(new Vector2[] { new Vector2(_centerPosX, 0f) }, true, 1, delegate (VillageUnit vu)
                    {
                        this.Roam();
                    });
                    break;
                case 3:
                    // Tada
                    unit.Fbx.Play("tada", (o2) => { this.Roam(); }, null, true);
                    break;
                case 4:
                    // Ceremony
                    unit.Fbx.Play("ceremony", (o2) => { this.Roam(); }, null, true);
                    break;
                case 5:
                    // Groggy
                    unit.Fbx.Play("groggy", (o2) => { this.Roam(); }, null, true);
                    break;
            }
        }, null, true);
    }

    /// <summary>
    /// A null definition disposes the unit and empties the slot. Otherwise an existing unit is
    /// reused by swapping its UnitDefinition, and a new unit is created under this transform only
    /// when none exists.
    /// </summary>
    public void SetPartyMember(BattleUnitDefinition definition)
    {
        if (definition == null)
        {
            if (unit != null)
                unit.Dispose();
            unit = null;
            unitDefinition = null;
            return;
        }
        if (unit == null)
            unit = VillageUnit.New(definition, this.transform, Vector3.zero);
        else
            unit.UnitDefinition = definition;

        unitDefinition = definition;
        unit.transform.Reset();
        unit.Fbx.Play("idle", null, null, true);

        // 유닛 좌우 이동 포지션 세팅
        _centerPosX = this.transform.localPosition.x;
        _leftPosX = this.transform.localPosition.x - 100f;
        _rightPosX = this.transform.localPosition.x + 100f;
    }
}
