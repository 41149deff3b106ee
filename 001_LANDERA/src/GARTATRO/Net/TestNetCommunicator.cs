/*
 * Works as a debug harness for NetCommunicator inside a Unity scene. Awake loads Config before
 * Start logs NetCommunicator.Shared, so settings are in place before the shared communicator is
 * first touched. Each Test_ method builds a request from an action name, an optional Hashtable of
 * parameters and a tag string, attaches the two trace handlers, and sends it with Call(). The
 * handlers log the request's UniqueKey once when it goes out and again when its response comes
 * back. OnGUI draws a single button that logs the local UUID.
 */
using UnityEngine;
using System.Collections;

namespace GARTATRO.Net
{
    public class TestNetCommunicator : MonoBehaviour
    {
        void Awake()
        {
            // Runs in Awake because Unity calls Awake before Start, so the settings are loaded
            // before Start reads NetCommunicator.Shared.
            Config.LoadSetting();
        }

        void Start()
        {
            // String concatenation prints the instance through ToString(), or nothing after the
            // prefix when it is null.
            Debug.Log("NetCommunicator " + NetCommunicator.Shared);
        }

        void Update()
        {
        }

        void Test()
        {
            Debug.Log("UUID[" + LocalDatabase.UUID + "]");
        }

        protected void Test_GetBattleSettings()
        {
            Debug.Log("[Test] GetBattleSettings");
            // The third argument is the tag, the same value RequestContainer.Parse passes back as
            // tag when it rebuilds a saved request. The two handlers only log, so nothing from the
            // response is kept.
            NetCommunicator.NewRequest("get_battlesettings", null, "개굴개굴개구리", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetCharacter()
        {
            Debug.Log("[TEST] GetCharacter");
            NetCommunicator.NewRequest("get_character", null, "냠냠냠", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetWeapon()
        {
            Debug.Log("[TEST] GetWeapon");
            NetCommunicator.NewRequest("get_weapon", null, "무기무기", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetSkill()
        {
            Debug.Log("[TEST] GetSkill");
            NetCommunicator.NewRequest("get_skill", null, "스킬스킬", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetProjectile()
        {
            Debug.Log("[TEST] GetProjectile");
            NetCommunicator.NewRequest("get_projectile", null, "projecprojec", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetLevelupGold()
        {
            Debug.Log("[TEST] GetLevelupGold");
            NetCommunicator.NewRequest("get_levelup_gold", null, "lvlvlvgoldgold", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetTextLocale()
        {
            Debug.Log("[TEST] GetTextLocal");
            NetCommunicator.NewRequest("get_textlocale", null, "txt locale", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetCharacterClass()
        {
            Debug.Log("[TEST] GetCharacterClass");
            NetCommunicator.NewRequest("get_characterclass", null, "cccc", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetWeaponcategory()
        {
            Debug.Log("[TEST] GetWeaponcategory");
            NetCommunicator.NewRequest("get_weaponcategory", null, "wcwcwc", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_Init()
        {
            Debug.Log("[TEST] Init");
            Hashtable param = new Hashtable();
            // Player-scoped actions send the local UUID as playerid. Catalog requests such as
            // get_character pass null parameters instead.
            param["playerid"] = LocalDatabase.UUID;
            NetCommunicator.NewRequest("init", param, "initinit", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_PlayerInfo()
        {
            Debug.Log("[TEST] GetPlayerInfo");

            Hashtable param = new Hashtable();
            param["playerid"] = LocalDatabase.UUID;
            NetCommunicator.NewRequest("get_playerinfo", param, "pipipipipi", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetPlayerOwnUnits()
        {
            Debug.Log("[TEST] GetPlayerOwnUnits");


            Hashtable param = new Hashtable();
            param["playerid"] = LocalDatabase.UUID;
            NetCommunicator.NewRequest("get_playercharall", param, "pwpwpwpwpwpwpwpwp", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetPlayerParty()
        {
            Debug.Log("[TEST] GetPlayerParty");
            Hashtable param = new Hashtable();
            param["playerid"] = LocalDatabase.UUID;
            NetCommunicator.NewRequest("get_playerparty", param, "pppppppp", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetVFX()
        {
            Debug.Log("[TEST] GetVFX");
            NetCommunicator.NewRequest("get_visualeffect", null, "vfxvfxvfx", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetStageWaveThreat()
        {
            Debug.Log("[TEST] GetWaveThreat");
            NetCommunicator.NewRequest("get_wave_threatlevel", null, "wtwtwtwt", HandleTraceRequest, HandleTraceResponse).Call();
        }

        protected void Test_GetStageWaveSpawn()
        {
            Debug.Log("[TEST] GetWaveSpawn");
            NetCommunicator.NewRequest("get_wave_enemyspawn", null, "wpwpwpwpwpwp", HandleTraceRequest, HandleTraceResponse).Call();
        }

        /// <summary>
        /// Every Test_ method wires this in as the send callback. Logging Context.UniqueKey lets a
        /// send line be paired with its response line.
        /// </summary>
        protected void HandleTraceRequest(NetCommunicator.Request req)
        {
            string key = req.Context.UniqueKey;
            Debug.Log("[Request] " + key);
        }

        /// <summary>
        /// Logs the UniqueKey taken from the response's request context, so it matches the line
        /// HandleTraceRequest wrote for the same request.
        /// </summary>
        protected void HandleTraceResponse(NetCommunicator.Response res)
        {
            string key = res.Context.UniqueKey;
            Debug.Log("[Response] " + key);
        }

        void OnGUI()
        {
            // A fixed 100 by 80 rectangle at x 5, y 155. GUI.Button returns true only on the event
            // where it is clicked, so Test runs once per click.
            Rect rect = new Rect(5, 155, 100, 80);
            if (GUI.Button(rect, "Test"))
            {
                Test();
            }
        }
    }
}
