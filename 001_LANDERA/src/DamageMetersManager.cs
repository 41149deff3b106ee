/*
 * Builds the battle damage meter panel. It removes itself when the meter setting is off; otherwise
 * it listens to battle state changes, creating one DamageMetersItem row for each hero plus the
 * friend unit at START, and keeping the panel hidden until RUNNING.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageMetersManager : MonoBehaviour
{
    List<BattleUnit> players;
	void Start () 
    {
        if (!BattleSettingData.Shared.BattleMeterInformation)
        {
            Destroy(gameObject); return;
        }

        BattleController.Shared.OnChangedState += HandleBattleController_OnChangedState;
	}

    void HandleBattleController_OnChangedState(BattleController con, BattleController.State newstate, BattleController.State oldstate)
    {
        switch (newstate) {
            case BattleController.State.START:              // 영웅 얻어옴
                Run();
                // Rows are built while the panel is hidden and appear only once the battle reaches
                // RUNNING.
                gameObject.SetActive(false);
                break;
            case BattleController.State.READY_STAGE:        // 카메라 이동...
                break;

            case BattleController.State.RUNNING:            // Start 포토까지 끝난 후!
                gameObject.SetActive(true);
                break;

            case BattleController.State.FINISHED:
                break;
        }
    }

    void Run()
    {
        // 히어로 + 친구
        players = new List<BattleUnit>(BattleContext.Shared.GetHeroes());

        // The friend unit, when present, gets the last row.
        if (BattleContext.Shared.friendUnit != null) {
            players.Add(BattleContext.Shared.friendUnit);
        }

        int i = 0;
        // item list
        foreach (BattleUnit p in players)
        {
            var go = (GameObject)Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.DamageMetersItem));
            go.transform.parent = transform;
            go.transform.Reset();
            // Rows stack downward 20 units apart, starting at -36: the first at -36, the second at
            // -56, the third at -76.
            go.SetLocalY(-36f - (float)(i * 20));

            var item = go.GetComponent<DamageMetersItem>();
            item.Init(p);

            i++;
        }
    }   // Run()

}   // DamageMetersManager
