/*
 * Dismantles a batch of owned weapons, in a normal mode or in a premium mode whose gold cost is
 * checked locally, with the mode picked by a toggle group. Init spawns two NPC models and sets the
 * help text, Update advances their animation each frame, and Exit disposes them and pops this
 * popup. Set must run before confirm: it stores the calling screen and the weapon list and
 * computes the gold cost. tk2dEvent_OnConfirm then sends the weapon keys in a
 * dismantle_playerweapon request. On success the callback drops the weapons from local state,
 * plays one of two cutscenes and then opens a reward popup listing normal, great and VIP material
 * amounts.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class WeaponDismantleUI : Popup
{
   /// <summary>
   /// SelectedIndex 0 means normal dismantle and any other index means premium, both for the local
   /// gold check and for the is_ex flag sent to the server.
   /// </summary>
   [SerializeField] tk2dUIToggleButtonGroup _tg;
   [SerializeField] Transform _normalPivot;
   [SerializeField] Transform _specialPivot;
   [SerializeField] tk2dTextMesh _cost;
   [SerializeField] MovingText _helpText;
   /// <summary>
   /// Created in Init and released in Exit; Exit sets them to null so Update and a repeated Exit
   /// skip them.
   /// </summary>
   VillageUnit _normalNpc;
   VillageUnit _specialNpc;

   public override void Init()
   {
      // 캐릭터 로드
      _normalNpc = VillageUnit.New("NPC/NPC@WEAPON",
         "NPC/texture_npc_weapon", null,null, _normalPivot, Vector3.zero);
      _specialNpc = VillageUnit.New("NPC/NPC@WEAPON",
         "NPC/texture_npc_weapon", null,null, _specialPivot, Vector3.zero);

      ///////////chapter3 - unit loop 애니메이션////////

      _normalNpc.Fbx.PlayLoop("standard", 0.1f, 9999, 0.7f, 1f);
      _specialNpc.Fbx.PlayLoop("standard2", 0.1f, 9999, 0.7f, 1f);

      _helpText.Text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_DISMANTLE_DESC");
   }

   public override void Exit()
   {
      if (_normalNpc != null)
      {
         // Releases the NPC before clearing the reference, so the model is not left behind when
         // the popup closes.
         _normalNpc.Dispose();
         _normalNpc = null;
      }

      if (_specialNpc != null)
      {
         _specialNpc.Dispose();
         _specialNpc = null;
      }
      // Reached from Set on an empty list as well as from the dismantle callback, and runs after
      // both NPCs are released.
      PopupUIManager.Shared.ListPop(this, true);
   }

   public override void OnReactive()
   {
      // Called when the popup becomes active again; switches the player info bar to its weapon
      // view, but only if the bar exists.
      base.OnReactive();

      if (PlayerInfoBar.Shared != null)
         PlayerInfoBar.Shared.OnWeapon();
   }

   void Update()
   {
      // smoothDeltaTime drives the help text scroll and both NPC animations each frame.
      _helpText.AdvanceTime(Time.smoothDeltaTime);
      if (_specialNpc)
         _specialNpc.AdvanceTime(Time.smoothDeltaTime);

      if (_normalNpc)
         _normalNpc.AdvanceTime(Time.smoothDeltaTime);
   }
   /// <summary>
   /// Assigned in Set and refreshed in the dismantle callback so the owning screen reflects the
   /// removed weapons.
   /// </summary>
   WeaponManageUI Parent { get; set; }
   /// <summary>
   /// A null or empty list closes the popup at once and leaves Parent, Keys and cost unchanged.
   /// </summary>
   public void Set(WeaponManageUI parent, List<OwnedWeaponDefinition> keys)
   {
      if (keys == null || keys.Count <= 0)
      {
         Exit();
         return;
      }

      Parent = parent; 
      Keys = keys.Clone();
      // Integer division makes the cost rise in steps. With an ex cost of 100 and an ex count of
      // 10, 1 to 10 weapons cost 100, and 11 weapons cost 100 + 100 * ((11 - 1) / 10) = 200.
      cost = GlobalSettingData.Shared.WeaponDismantleExCost + GlobalSettingData.Shared.WeaponDismantleExCost * ((keys.Count - 1) / GlobalSettingData.Shared.WeaponDismantleExCount);
      _cost.text = cost.ToString();
   }
   /// <summary>
   /// Written only by Set and read by tk2dEvent_OnConfirm, so Set must have run for the confirm to
   /// use the right list and cost.
   /// </summary>
   int cost;
   List<OwnedWeaponDefinition> Keys;
   void tk2dEvent_OnConfirm()
   {
      // Only premium mode checks local gold against cost, and a failed check returns before
      // anything is sent. Normal mode has no local check.
      bool isPremium = _tg.SelectedIndex != 0;
      if (isPremium)
      {
         //프리미엄 분해
         if (!UserHelper.CheckLocalCost(GoodsType.GOLD, cost))
            return;
      }

      var sendData = NetHelper.PlayerIdParam;
      // Both collections get every key name: the ArrayList goes into the request and the string
      // list later clears the new-item markers.
      List<string> remove_new_list = new List<string>();
      ArrayList weaponIds = new ArrayList();
      foreach (var item in Keys)
      {
         weaponIds.Add(item.keyname);
         remove_new_list.Add(item.keyname);
      }
      sendData.Add("weaponids", weaponIds);
      sendData.Add("is_ex", _tg.SelectedIndex != 0);

      NetCommunicator.NewRequest("dismantle_playerweapon", sendData, "dismantle_playerweapon", null, (res) =>
         {
            // Exit runs for every response, but the weapons leave the local inventory and database
            // only when the response reports success.
            Exit();
            if (res.IsSucceed)
            {
               // Each weapon is removed from the in-memory owned list and from the local database,
               // and one dismantle analytics event is reported with its grade and its category as
               // an integer.
               foreach (OwnedWeaponDefinition owndef in Keys)
               {
                  PlayerInfo.Shared.ownWeapons.Remove(owndef);
                  LocalDatabase.Shared.RemoveDefinition<OwnedWeaponDefinition>(owndef.keyname);
                  // 무기 분해 이벤트
                  EventAnalysisManager.Inst.cgpCheck_weaponDismantle(
                         owndef.weaponDefinition.grade, EventAnalysisManager.Inst.weaponCategoryToInt(owndef.weaponDefinition.category.categoryType));
               }
               LocalNewController.Shared.RemoveOldList(LocalNewController.NewType.Weapon, remove_new_list.ToArray());
            }
            // Runs for every response, after the local removal when the request succeeded.
            Parent.Refresh();
            // The reward display is skipped unless the request succeeded and the response carries
            // a dismantle_playerweapon table.
            if (res.IsSucceed && res.JsonHash.ContainsKey("dismantle_playerweapon"))
            {
               var hash = res.JsonHash["dismantle_playerweapon"] as Hashtable;
               int iron = 0;
               int powder = 0;
               int piece = 0;
               int crystal = 0;

               int c_iron = 0;
               int c_powder = 0;
               int c_piece = 0;
               int c_crystal = 0;

               int v_iron = 0;
               int v_powder = 0;
               int v_piece = 0;
               int v_crystal = 0;

               // Each amount arrives as a boxed float and is truncated to int, and a missing key
               // leaves it at 0. The plain keys fill the normal amounts, great_ keys fill the c_
               // amounts and vip_ keys fill the v_ amounts.
               if (hash.ContainsKey("iron"))
                  iron = (int)(float)hash["iron"];
               if (hash.ContainsKey("powder"))
                  powder = (int)(float)hash["powder"];
               if (hash.ContainsKey("piece"))
                  piece = (int)(float)hash["piece"];
               if (hash.ContainsKey("crystal"))
                  crystal = (int)(float)hash["crystal"];

               if (hash.ContainsKey("great_iron"))
                  c_iron = (int)(float)hash["great_iron"];
               if (hash.ContainsKey("great_powder"))
                  c_powder = (int)(float)hash["great_powder"];
               if (hash.ContainsKey("great_piece"))
                  c_piece = (int)(float)hash["great_piece"];
               if (hash.ContainsKey("great_crystal"))
                  c_crystal = (int)(float)hash["great_crystal"];

               if (hash.ContainsKey("vip_iron"))
                  v_iron = (int)(float)hash["vip_iron"];
               if (hash.ContainsKey("vip_powder"))
                  v_powder = (int)(float)hash["vip_powder"];
               if (hash.ContainsKey("vip_piece"))
                  v_piece = (int)(float)hash["vip_piece"];
               if (hash.ContainsKey("vip_crystal"))
                  v_crystal = (int)(float)hash["vip_crystal"];

               // The second cutscene is chosen for premium mode, for any positive non-iron normal
               // amount, or for any positive great amount. Iron alone never selects it: a normal
               // dismantle that yields only 30 iron takes the else branch.
               if (isPremium || powder > 0 || piece > 0 || crystal > 0
                  || c_iron > 0 || c_powder > 0 || c_piece > 0 || c_crystal > 0)
               {
                  var sq = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPONUPGRADE_2).GetComponent<CutsceneFlowController>();
                  // The cutscene signal and a tap both open the result popup. Each path first
                  // disables the tap handler and pauses the cutscene, then passes sq.Exit as the
                  // popup's exit callback.
                  sq.OnSignalEvent = () =>
                  {
                     sq.GetComponent<SimpleInputEvent>().enabled = false;
                     sq.Pause();
                     CreateResultPopup(iron, powder, piece, crystal, c_iron, c_powder, c_piece, c_crystal, 
                        v_iron, v_powder, v_piece, v_crystal, sq.Exit);
                  };
                  var skip = sq.GetComponent<SimpleInputEvent>();
                  skip.inputUpEvent = () =>
                  {
                     skip.enabled = false;
                     sq.Pause();
                     CreateResultPopup(iron, powder, piece, crystal, c_iron, c_powder, c_piece, c_crystal, 
                        v_iron, v_powder, v_piece, v_crystal, sq.Exit);
                  };
                  sq.Play();
               }
               else
               {
                  // Only iron and the VIP amounts reach the popup here; the other normal and great
                  // values go in as 0, which matches the test above that found none of them
                  // positive.
                  var sq = PopupUIManager.Shared.CreatePopup(PopupType.SQ_WEAPONUPGRADE_1).GetComponent<CutsceneFlowController>();
                  sq.OnSignalEvent = () =>
                  {
                     sq.GetComponent<SimpleInputEvent>().enabled = false;
                     sq.Pause();
                     CreateResultPopup(iron, 0, 0, 0, 0, 0, 0, 0,
                        v_iron, v_powder, v_piece, v_crystal, sq.Exit);
                  };
                  var skip = sq.GetComponent<SimpleInputEvent>();
                  skip.inputUpEvent = () =>
                  {
                     skip.enabled = false;
                     sq.Pause();
                     CreateResultPopup(iron, 0, 0, 0, 0, 0, 0, 0,
                        v_iron, v_powder, v_piece, v_crystal, sq.Exit);
                  };
                  sq.Play();
               }
            }
         }).Call(true);
   }
      
   /// <summary>
   /// Builds a multi-reward popup that lists, in order, the normal rows, the great rows, then an
   /// optional VIP section. Each row appears only for an amount above 0, and iron rows use a
   /// different name font from the three crystal rows.
   /// </summary>
   void CreateResultPopup(int iron, int powder, int piece, int crystal, int c_iron, int c_powder, int c_piece, int c_crystal,
      int v_iron, int v_powder, int v_piece, int v_crystal, VoidDelegate onExit)
   {
      var result = PopupUIManager.Shared.CreatePopup(PopupType.MultiReward, true)
         .GetComponent<MultiRewardPopup>();
      result.ClearView();

      // Any positive great amount switches the title to the great-success text.
      if (c_iron > 0 || c_powder > 0 || c_piece > 0 || c_crystal > 0)
         result.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_DISMANTLE_GREAT_SUCCESS_TITLE"));
      else
         result.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_DISMANTLE_SUCCESS_TITLE"));
      result.OnExit = onExit;
      
      if (iron > 0)
      {
         var itemRes = MultiRewardView.New();

         result.AddView(itemRes.SetIcon("ui_icon_iron_s")
            .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                  "TEXT_MESSAGE_ITEM_GET_IRON_PREFIX"), iron), FontLinker.Get().Font2134)
            .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }

      if (powder > 0)
      {
         var itemRes = MultiRewardView.New();

         result.AddView(
            itemRes.SetIcon("ui_icon_crystal_s_01").SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                                  "TEXT_MESSAGE_ITEM_GET_SOUL_POWDER_PREFIX"), powder), FontLinker.Get().Font2138)
               .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }

      if (piece > 0)
      {
         var itemRes = MultiRewardView.New();

         result.AddView(
            itemRes.SetIcon("ui_icon_crystal_s_02").SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                                  "TEXT_MESSAGE_ITEM_GET_SOUL_PIECE_PREFIX"), piece), FontLinker.Get().Font2138)
               .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }

      if (crystal > 0)
      {
         var itemRes = MultiRewardView.New();

         result.AddView(
            itemRes.SetIcon("ui_icon_crystal_s_03")
               .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                     "TEXT_MESSAGE_ITEM_GET_SOUL_CRYSTAL_PREFIX"), crystal), FontLinker.Get().Font2138)
               .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }

      // Great rows repeat the normal row layout and set IsAddTag on each row.
      if (c_iron > 0)
      {
         var itemRes = MultiRewardView.New();
         itemRes.IsAddTag = true;
         result.AddView(itemRes.SetIcon("ui_icon_iron_s")
            .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                  "TEXT_MESSAGE_ITEM_GET_IRON_PREFIX"), c_iron), FontLinker.Get().Font2134)
            .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }

      if (c_powder > 0)
      {
         var itemRes = MultiRewardView.New();
         itemRes.IsAddTag = true;
         result.AddView(
            itemRes.SetIcon("ui_icon_crystal_s_01").SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                                  "TEXT_MESSAGE_ITEM_GET_SOUL_POWDER_PREFIX"), c_powder), FontLinker.Get().Font2138)
               .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }

      if (c_piece > 0)
      {
         var itemRes = MultiRewardView.New();
         itemRes.IsAddTag = true;
         result.AddView(
            itemRes.SetIcon("ui_icon_crystal_s_02").SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                                  "TEXT_MESSAGE_ITEM_GET_SOUL_PIECE_PREFIX"), c_piece), FontLinker.Get().Font2138)
               .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }

      if (c_crystal > 0)
      {
         var itemRes = MultiRewardView.New();
         itemRes.IsAddTag = true;
         result.AddView(
            itemRes.SetIcon("ui_icon_crystal_s_03")
               .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                     "TEXT_MESSAGE_ITEM_GET_SOUL_CRYSTAL_PREFIX"), c_crystal), FontLinker.Get().Font2138)
               .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
      }
      
      // With VIP on, a bonus header row is always added, followed by either one "none" row or a
      // tagged row for each positive VIP amount.
      if (GlobalSettingData.Shared.IsVIPOn)
      {
         float vipRateV = 0f;
         object data;
         // The benefit value is unboxed as a float; if the VIP has no dismantle bonus the rate
         // stays 0.
         if (VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.WEAPON_DISMANTLE_BONUS, out data))
         {
            vipRateV = (float) data;
         }
         
         var itemRes = MultiRewardView.New_VipBonus();
         result.AddView(itemRes);
         
         // A rate of 0 or less, or all four VIP amounts at 0, yields the "none" row. For example,
         // a rate above 0 with every v_ amount at 0 still shows "none".
         if (vipRateV <= 0 || (v_iron == 0 && v_powder == 0 && v_piece == 0 && v_crystal == 0))
         {
            var newResV = MultiRewardView.New_VipNone();
            result.AddView(newResV);
         }
         else
         {
            if (v_iron > 0)
            {
               var newResV = MultiRewardView.New();
               newResV.IsAddTag = true;
               result.AddView(newResV.SetIcon("ui_icon_iron_s")
                  .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                        "TEXT_MESSAGE_ITEM_GET_IRON_PREFIX"), v_iron), FontLinker.Get().Font2134)
                  .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
            }

            if (v_powder > 0)
            {
               var newResV = MultiRewardView.New();
               newResV.IsAddTag = true;
               result.AddView(
                  newResV.SetIcon("ui_icon_crystal_s_01").SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                                        "TEXT_MESSAGE_ITEM_GET_SOUL_POWDER_PREFIX"), v_powder), FontLinker.Get().Font2138)
                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
            }

            if (v_piece > 0)
            {
               var newResV = MultiRewardView.New();
               newResV.IsAddTag = true;
               result.AddView(
                  newResV.SetIcon("ui_icon_crystal_s_02").SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                                        "TEXT_MESSAGE_ITEM_GET_SOUL_PIECE_PREFIX"), v_piece), FontLinker.Get().Font2138)
                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
            }

            if (v_crystal > 0)
            {
               var newResV = MultiRewardView.New();
               newResV.IsAddTag = true;
               result.AddView(
                  newResV.SetIcon("ui_icon_crystal_s_03")
                     .SetItemName(string.Format(TextLocaleDefinition.GetCurrentLocaleText(
                           "TEXT_MESSAGE_ITEM_GET_SOUL_CRYSTAL_PREFIX"), v_crystal), FontLinker.Get().Font2138)
                     .SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_ITEM_GET_POSTFIX"), FontLinker.Get().Font2102));
            }
         }
      }
      
   }

   /// <summary>
   /// Single-reward variant: shows only the iron amount under the large iron icon, with an empty
   /// upper label and onExit as its exit callback.
   /// </summary>
   void CreateResultPopup(int iron, VoidDelegate onExit)
   {
      var result = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, true)
         .GetComponent<SingleRewardPopup>();
      result.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_DISMANTLE_SUCCESS_TITLE")).SetUpperLabel(string.Empty)
            .SetOnExit(onExit).SetDesc(String.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_MESSAGE_GACHA_RESULT_DESC"),
                  TextLocaleDefinition.GetCurrentLocaleText("TEXT_IRON")))
               .SetImage("ui_icon_iron_b", Vector2.one).SetLowerLabel(iron.ToString(), FontLinker.Get().Font2708);
   }

   void tk2dEvent_OnToggle()
   {
   }
}
