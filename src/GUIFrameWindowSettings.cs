/*
 * Settings window with tabs. Clicking a tab gives every tab the inactive state and color, then
 * activates the clicked tab. Each Show re-initializes every toggle controller and resets to the
 * first tab. Hide also hides the dim frame, which the base window Hide already does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GUIFrameWindowSettings: GUIFrameWindow {
    public List<TabController> tabControllers;
    public List<SettingsToggleController> settingsToggleControllers;
    [SerializeField] private Color tabColorActive, tabColorInactive;

    public override void Awake()
    {
        base.Awake();
        foreach (TabController tab in tabControllers)
        {
            // A foreach variable is a fresh variable in each iteration, so each lambda activates
            // its own tab.
            tab.tabButton.onClick.AddListener(() => {
                foreach (TabController tabToDisable in tabControllers)
                {
                    tabToDisable.SetActive(false, tabColorInactive);
                }

                tab.SetActive(true, tabColorActive);
            });
        }
    }

    public override void Show()
    {
        base.Show();

        foreach (SettingsToggleController settingsToggleController in settingsToggleControllers)
        {
            settingsToggleController.Init();
        }

        foreach (TabController tab in tabControllers)
        {
            // This is a reference comparison with the first element; an empty list skips the loop,
            // so the index is never read.
            if (tab == tabControllers[0])
            {
                tab.SetActive(true, tabColorActive);
            }
            else
            {
                tab.SetActive(false, tabColorInactive); 
            }

        }
    }

    public override void Hide()
    {
        base.Hide();

        if (Singleton<GUIController>.Instance != null)
        {
            Singleton<GUIController>.Instance.frames.dimFrame.Hide();
        }
    }

    public override void HideInstant()
    {
        base.HideInstant();
    }
}
