/*
 * Review prompt popup: OnEnable loads its background texture from the Etc bundle and OnDisable
 * unloads it, so each showing reloads the image, and Btn_Review requests a reward before sending
 * the player to the market page.
 */
using LANDERA;
using UnityEngine;

public class reviewUI : Popup
{
    [SerializeField]
    private tk2dTextMesh gemPrice;

    [SerializeField]
    private tk2dSpriteFromTexture _texture;

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    public void Btn_Exit()
    {
        Exit();
    }

    public override void Init()
    {
    }

    public void Set()
    {
        // The localized review text goes into the field named gemPrice.
        gemPrice.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REVIEW_DESC");
    }

    public void Btn_Review()
    {
        var param = NetHelper.PlayerIdParam;

        NetCommunicator.NewRequest("review_reward",
            param,
            "ReviewReward",
            null,
            (res) =>
            {
                if (res.IsSucceed)
                {
                    // The market URL opens only on a successful response; the popup exits right
                    // after sending, without waiting.
                    Application.OpenURL(GlobalSettingData.Shared.MarketURL);
                }
            }).Call(true);

        this.Exit();
    }

    void OnEnable()
    {
        // The renderer stays hidden when the load returns null, leaving no empty sprite visible.
        _texture.renderer.enabled = false;

        var obj = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Etc,  "ui_bgimage_review_01"));

        if (obj != null)
        {
            _texture.renderer.enabled = true;

            _texture.texture = (Texture2D)obj;
            _texture.spriteCollectionSize.pixelsPerMeter = 1f;
            _texture.ForceBuild();
        }
    }

    void OnDisable()
    {
        if (_texture != null && _texture.texture != null)
        {
            UnityEngine.Resources.UnloadAsset(_texture.texture);

            _texture.texture = null;
            _texture.Clear();
        }
    }
}
