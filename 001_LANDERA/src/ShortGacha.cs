/*
 * A popup that, when pressed, plays a horse animation and a particle effect, waits for the
 * particles to stop, then opens the unit gacha confirmation popup with the stored draw results and
 * closes itself. Set must run before the press so the result fields are filled. Init raises two
 * lobby flags, which only the single-draw path clears. An empty character id list picks the
 * single-draw confirmation; otherwise the lists go to the consecutive-draw view.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ShortGacha : Popup
{
    /// <summary>
    /// Extra drawn character ids; an empty list means a single draw, as PlayAnim checks.
    /// </summary>
    private List<string> Char_ids = new List<string>();
    /// <summary>
    /// The main result unit; its grade picks the animation, the bread bonus and whether a chat
    /// broadcast goes out.
    /// </summary>
    private BattleUnitDefinition D;

    private List<bool> IsBread = new List<bool>();
    private List<string> Weapon_Ids = new List<string>();
    private ShopCategoryGoods ShopItem;
    private bool Bread;
    private string BonusWeapon;

    public Animation Horse;
    public ArrowMover arrow;
    public ParticleSystem particle;
    public BoxCollider _collider;

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    public override void Init()
    {
        LobbyUIManager.Shared.inskill = true;
        LobbyUIManager.Shared.inconseqgacha = true;
    }

    /// <summary>
    /// Stores the draw results for PlayAnim; the three lists are passed through Clone before being
    /// kept.
    /// </summary>
    public void Set(List<string> char_ids, BattleUnitDefinition d, List<bool> isbread, bool bread, List<string> weapon_ids,
        string bonusWeapon, ShopCategoryGoods item)
    {
        Char_ids = char_ids.Clone();
        IsBread = isbread.Clone();
        Weapon_Ids = weapon_ids.Clone();
        Bread = bread;
        BonusWeapon = bonusWeapon;
        D = d;
        ShopItem = item;
    }

    private void onPress()
    {
        // Hides the press target while the animation runs.
        _collider.gameObject.SetActive(false);

        StartCoroutine(PlayAnim());
    }

    private IEnumerator PlayAnim()
    {
        // Grades 3 and below play "opendoor"; grade 4 and up play "idle".
        if (D.character.grade <= 3)
            Horse.Play("opendoor");
        else
            Horse.Play("idle");

        particle.Play();

        // Waits one frame at a time until the particle effect ends, so results appear only after
        // it.
        while (particle.isPlaying)
        {
            yield return null;
        }

        if (Char_ids.Count == 0)
        {
            var confirm =
                PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true)
                    .GetComponent<GachaGetConfirmUI>();

            confirm.Set(D, ShopItem);
            confirm.OnSingleConfirm();

            if (Bread)
                confirm.SetBreadBonus(D.character.grade);

            confirm.SetWeaponBonus(BonusWeapon);
            AudioManager.Shared.Play("SND_SHOP_GACHA_GET");

            // Heroes whose grade reaches the global broadcast limit are announced in chat together
            // with the shop item's name.
            if (D.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
            {
                ChatCommunicator.Broadcast_LinkedText_Hero(D.character.keyname, ShopItem.Name);
            }

            // Clears the two flags set in Init once this confirmation closes.
            confirm.OnClose += (p, result) =>
            {
                LobbyUIManager.Shared.inskill = false;
                LobbyUIManager.Shared.inconseqgacha = false;

                LocalNewController.Shared.Refresh();
            };
        }
        else
        {
            var confirm =
                PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true)
                    .GetComponent<GachaGetConfirmUI>();

            confirm.Set(D, ShopItem);
            confirm.SetConseq(Char_ids, IsBread, Weapon_Ids, ShopItem);

            if (Bread)
                confirm.SetBreadBonus(D.character.grade);

            confirm.SetWeaponBonus(BonusWeapon);
            
            AudioManager.Shared.Play("SND_SHOP_GACHA_GET");
            if (D.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
            {
                ChatCommunicator.Broadcast_LinkedText_Hero(D.character.keyname, ShopItem.Name);
            }

            // Only refreshes; the flags set in Init stay set on this path.
            confirm.OnClose += (p, result) =>
            {
                LocalNewController.Shared.Refresh();
            };
        }

        StopCoroutine(PlayAnim());
        // Lists this popup out through the popup manager after the confirmation has opened.
        Exit();

        yield return null;
    }
}
