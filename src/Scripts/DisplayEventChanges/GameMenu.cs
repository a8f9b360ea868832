/*
 * Base for village menus: opening and closing play a zoop animation, VillageManager is told the
 * menu type is closed only once the closing animation ends, and the CanvasGroup is made
 * non-interactive while a zoop runs.
 */
using UnityEngine;
using System;

public class GameMenu : MonoBehaviour
{
    [NonSerialized]
    public VillageManager.MenuType m_MenuType;

    private CanvasGroup canvasGroup;

    public bool closeOnOutsideTap = true;

    public virtual void CloseMenu()
    {
        ZoopAnimation.StartZoop(this.gameObject, false, () =>
            {
                VillageManager.Instance.CloseMenu(m_MenuType);
            });
    }

    public void OpenMenu()
    {
        ZoopAnimation.StartZoop(this.gameObject, true, null);
    }

    public virtual void OnMenuClose() { }

    protected virtual void OnEnable() { }

    protected virtual void OnDisable() { }

    private void Update()
    {
        // The CanvasGroup is looked up lazily and retried each frame until one exists.
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        
        if (canvasGroup != null)
        {
            canvasGroup.interactable = !ZoopAnimation.CheckForZoop(this.gameObject);
        }
    }
}
