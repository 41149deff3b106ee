/*
 * Fills a speech bubble with localized text and, when a buff is given, a buff icon, then sizes the
 * background to the measured text width. Set reads the text, picks a font variant from the buff
 * and from whether the text spans lines, and then shifts the anchor left by half the text width
 * plus padding.
 */
using UnityEngine;

public class SpeechPanel : MonoBehaviour 
{
	[SerializeField]
	private tk2dSlicedSprite _bg = null;

	[SerializeField]
	private tk2dSprite _icon = null;
	
	[SerializeField]
	private tk2dTextMesh _name = null;

    [SerializeField]
    private TextFontChanger _changer = null;

    [SerializeField]
    private Transform _anchor = null;

    void Start()
	{

	}

	void Update()
	{

	}

    public void Set(string nameKey, PassiveSkillDefinition.BuffIcon bufficon)
    {
        string text = TextLocaleDefinition.GetCurrentLocaleText(nameKey);
        bool longText = false;
        // Text containing a line break counts as long and selects the even font index in each
        // pair. A null text would throw here.
        if (text.Contains("\n"))
            longText = true;

        if (bufficon != PassiveSkillDefinition.BuffIcon.UNKNOWN)
        {
            _bg.SetSprite("ui_ingame_script_bg_01");

            switch (bufficon)
            {
                case PassiveSkillDefinition.BuffIcon.ATK:
                    if (longText)
                        _changer.Change(0);
                    else
                        _changer.Change(1);
                    _icon.SetSprite("ui_icon_buff_01");
                    break;
                case PassiveSkillDefinition.BuffIcon.DEF:
                    if (longText)
                        _changer.Change(2);
                    else
                        _changer.Change(3);
                    _icon.SetSprite("ui_icon_buff_02");
                    break;
                case PassiveSkillDefinition.BuffIcon.SPD:
                    if (longText)
                        _changer.Change(4);
                    else
                        _changer.Change(5);
                    _icon.SetSprite("ui_icon_buff_03");
                    break;
                // Any other known buff falls back to the ATK font indices and icon.
                default:
                    if (longText)
                        _changer.Change(0);
                    else
                        _changer.Change(1);
                    _icon.SetSprite("ui_icon_buff_01");
                    break;
            }

            _name.text = text;
            // The estimated width drives both the background width and the anchor shift. For
            // example, a width of 200 gives a 260 by 63 background and moves the anchor by -103.
            Bounds textSize = _name.GetEstimatedMeshBoundsForString(_name.text);
            _bg.dimensions = new Vector2(textSize.size.x + 60, 63);

            _anchor.AddLocalX(-(textSize.size.x / 2f + 3f));
        }
        else
        {
            _bg.SetSprite("ui_ingame_script_bg_02");

            if (longText)
                _changer.Change(0);
            else
                _changer.Change(1);

            // Without a buff the icon is hidden. The background is taller with wider padding, and
            // the anchor moves by -(width/2 + 24) and up 3.
            _icon.gameObject.SetActive(false);
            _name.text = text;
            Bounds textSize = _name.GetEstimatedMeshBoundsForString(_name.text);
            _bg.dimensions = new Vector2(textSize.size.x + 69, 81);

            _anchor.AddLocalX(-(textSize.size.x / 2f + 24f));
            _anchor.AddLocalY(3f);
        }
    }
}
