/*
 * Pop-up panel describing an owned ring. Set shows the object, switches to the ring layer, and
 * fills the name, the main option and one RingSlot per sub option. It also picks the all-class or
 * single-class badge. Update hides the panel on any left mouse release while tk2d input is
 * enabled. New instantiates the panel from a Resources prefab, while SetTop and SetNonRing adjust
 * the layout and the visible layer.
 */
using UnityEngine;

public class RingDescription : MonoBehaviour
{
    [SerializeField] tk2dTextMesh       _ringName               = null;
    [SerializeField] tk2dTextMesh       _ringMainOptionType     = null;
    [SerializeField] tk2dTextMesh       _ringMainOptionValue    = null;
    [SerializeField] RingSlot[]         _convertSlots           = null;
    [SerializeField] tk2dSlicedSprite   _sprBg                  = null;
    [SerializeField] tk2dSprite         _sprTail                = null;

    [SerializeField] GameObject _ringLayer                      = null;
    [SerializeField] GameObject _nonRingLayer                   = null;
    [SerializeField] tk2dSlicedSprite _sprNonRingBg             = null;

	[SerializeField] tk2dSprite         _sprClass               ;
	[SerializeField] tk2dSprite         _sprAllClass            ;

    /// <summary>
    /// Changes only through Activate. Set and the click-to-hide in Update change visibility without
    /// touching it, and Toggle inverts this flag rather than the object's active state.
    /// </summary>
    bool isActive;

    void Update()
    {
        if (Input.GetMouseButtonUp(0) && tk2dUIManager.Instance.InputEnabled == true)
        {
            gameObject.SetActive(false);
        }
    }

    public void Set(OwnedRingDefinition definition)
	{
        gameObject.SetActive(true);
        SetNonRing(false);

        _ringName.text = definition.ringDefinition.GetRingName();
        SetMainOptionInformation(definition);
		// For the ring view, the background goes to Y 180 with a height of 69.
		KyExtension.SetLocalY(_sprBg.transform, 180f);
        _sprBg.dimensions = new Vector2(_sprBg.dimensions.x, 69f);
        // Every slot is shown and given its index, and RingSlot.Set reads OptionSub at that index.
        // The ring therefore needs at least as many sub options as there are slots.
        for (int i = 0; i < _convertSlots.Length; ++i) 
		{
            _convertSlots[i].gameObject.SetActive(true);
			_convertSlots[i].Set(definition, i);
		}

        // A category list of exactly six entries shows the all-class badge. Any other size uses
        // entry 0 for the single-class label, so that list must not be empty when _sprClass is
        // assigned.
        if (definition.ringDefinition.categoryType.Count == 6)
        {
            if (null != _sprAllClass)
                _sprAllClass.gameObject.SetActive(true);

            if (null != _sprClass)
                _sprClass.gameObject.SetActive(false);
        }
        else
        {
            if (null != _sprAllClass)
                _sprAllClass.gameObject.SetActive(false);

            if (null != _sprClass)
                _sprClass.gameObject.SetActive(true);

			// The class label is set only when _sprClass is assigned.
			if (null != _sprClass)
				_sprClass.ChangeClassLabelByClass(definition.ringDefinition.categoryType[0]);
        }

    }

    private void SetMainOptionInformation(OwnedRingDefinition definition)
    {
        RingOptionDefinition optionDef = definition.OptionMain.GetOptionDefinition();
        // The category selects the type label. The option's localized name is a format string that
        // receives the value text.
        _ringMainOptionType.text = TextLocaleDefinition.GetCurrentLocaleText(RingOptionDefinition.GetTextData(optionDef.optionCategory));
        _ringMainOptionValue.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(optionDef.name), RingOptionDefinition.GetValueText(optionDef.optionType, definition.OptionMain.Value));
	}

	public void Activate(bool activate)
	{
		isActive = activate;
		gameObject.SetActive(isActive);
	}

	public void Toggle()
	{
		Activate(isActive == false);
	}

	/// <summary>
	/// Places the background at Y 213 and the non-ring background at Y 66, both at the given X, and
	/// swaps the tail sprite.
	/// </summary>
	public void SetTop(float x)
	{
		_sprTail.SetSprite("ui_color_05_00_black_06");
		_sprBg.transform.localPosition = new Vector3(x, 213, 0.0f); 
        if (_sprNonRingBg != null) _sprNonRingBg.transform.localPosition = new Vector3(x, 66, 0.0f); 
	}

    public void SetNonRing(bool nonRing)
    {
        if (_ringLayer != null) 
            _ringLayer.SetActive(!nonRing);
        if (_nonRingLayer != null) 
            _nonRingLayer.SetActive(nonRing);
    }

    public static RingDescription New()
    {
        // Each call loads the prefab and creates a new instance.
        GameObject obj = GameObject.Instantiate(Resources.Load("UI/Common/RingDescription")) as GameObject;
        RingDescription result = obj.GetComponent<RingDescription>();
        return result;
    }
}
