/*
 * Abstract base for popups. Initialize hides the previous popup through PopupUIManager and then
 * runs the subclass's Init; Dispose asks the manager to bring a popup back. Both steps are skipped
 * for types in KIGNORE_LIST, found by parsing gameObject.name as a PopupType, so the object name
 * must match an enum member or Enum.Parse throws.
 */
using System;
using System.Linq;
using UnityEngine;

public abstract class Popup : MonoBehaviour
{
    private Transform _transform;

    public bool IsFront { get; set; }
    public bool activeSelf
    {
        get { return gameObject.activeSelf; }
    }

    /// <summary>
    /// Hides Component.transform and caches the Transform on first access.
    /// </summary>
    public new Transform transform
    {
        get
        {
            if (_transform == null)
            {
                _transform = GetComponent<Transform>();
            }
            return _transform;
        }

    }

    public abstract void Init();

    public virtual void Dispose()
    {
        PopupType pop = (PopupType)Enum.Parse(typeof(PopupType), gameObject.name);
        if (!PopupUIManager.KIGNORE_LIST.Contains(pop))
        {
            PopupUIManager.Shared.ReactivePopup();
        }
    }

    public virtual void Initialize()
    {
        DeactivePrevPopup();
        
        Init();
    }
    
    protected void DeactivePrevPopup()
    {
        PopupType pop = (PopupType)Enum.Parse(typeof(PopupType), gameObject.name);
        if (!PopupUIManager.KIGNORE_LIST.Contains(pop))
        {
            PopupUIManager.Shared.DeactivePopup();
        }
    }
    
    public abstract void Exit();

    public virtual void OnReactive()                           //  팝업이 나타날때 트리거.
    {
    }

    public void SetActive(bool value)
    {
        gameObject.SetActive(value);
    }
}
