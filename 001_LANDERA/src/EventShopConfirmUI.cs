/*
 * Confirms an event shop purchase by showing the item's name, price, item image and event currency
 * image. Set must be called to supply the definition; it starts the image loads. The OK and Cancel
 * handlers play a sound, raise OnClose with the matching result, and close the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class EventShopConfirmUI : Popup
{    
    [SerializeField]
    private tk2dTextMesh txtItemName;

    [SerializeField]
    private tk2dSpriteFromTexture spriteItem;

    [SerializeField]
    private tk2dSpriteFromTexture spriteCostType;

    [SerializeField]
    private tk2dTextMesh txtCost;

    private EventItemDefinition _definition;
    
    public event PopupResultDelegate OnClose;

    public override void Init()
    {
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }

    /// <summary>
    /// The definition is stored before the coroutines start because Co_LoadImage reads _definition
    /// for the item image URL.
    /// </summary>
    public void Set( EventItemDefinition definition )
    {
        _definition = definition;

        this.txtItemName.text = DynamicTextLocaleDefinition.GetCurrentLocaleText(definition.Name);
        this.txtCost.text = definition.Price.ToString();
        this.StartCoroutine("Co_LoadImage", this.spriteItem);
        this.StartCoroutine("Co_LoadImage", this.spriteCostType);
    }

    /// <summary>
    /// The item sprite uses the definition's image URL. The cost sprite uses the current event's
    /// currency image from the shop manager. Each sprite stays hidden until its texture is assigned
    /// and rebuilt at unit scale.
    /// </summary>
    private IEnumerator Co_LoadImage(tk2dSpriteFromTexture sprTexture)
    {
        sprTexture.renderer.enabled = false;
        string image_url = null;

        if(sprTexture == this.spriteItem)
        {
            image_url = _definition.ImgURL;
        }
        else if( sprTexture == this.spriteCostType)
        {
            image_url= DynamicTextLocaleDefinition.GetCurrentLocaleText(EventItemShopManager.Shared.CurrEventItemInfo.EventItemURLDynamicTextID);
        }

        yield return StartCoroutine( "Co_GetImage", image_url );

        sprTexture.renderer.enabled = true;
        sprTexture.texture = TextureCache.Inst.GetTexture(image_url);        
        sprTexture.texture.filterMode = FilterMode.Point;
        sprTexture.spriteCollectionSize.pixelsPerMeter = 1.0f;
        sprTexture.ForceBuild();

        sprTexture.gameObject.GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);
    }

    /// <summary>
    /// Unlike the shop popups, this only waits for the cache to report the texture loaded. It never
    /// calls LoadFromDisk and records nothing, so the texture must be loaded by other code.
    /// </summary>
    private IEnumerator Co_GetImage( string image_url )
    {
        //텍스쳐캐시에서 불러올수 있는지 체크한다.
        while( false == TextureCache.Inst.OnLoaded(image_url) )
        {
            yield return null;
        }
    }

    /// <summary>
    /// Listeners get PopupResult.OK before the popup is popped; with no listeners the popup simply
    /// closes.
    /// </summary>
    private void OnClick_BtnOK()
    {
        AudioManager.Shared.Play("SND_MESSAGE_CHECK");
        
        if (this.OnClose != null)
        {
            this.OnClose(this, PopupResult.OK);
        }

        this.Exit();
    }

    /// <summary>
    /// Same order as OK, reporting PopupResult.CANCEL before closing.
    /// </summary>
    private void OnClick_BtnCancel()
    {
        AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
        
        if (this.OnClose != null)
        {
            this.OnClose(this, PopupResult.CANCEL);
        }

        this.Exit();
    }
}
