/*
 * Drives the main menu GUI through its frames, windows, tabs, settings toggles, info pages and
 * store link, checking component state rather than anything drawn. MainMenuCanvas is registered as
 * the builder of the main menu scene, so Boot makes the boot scene load it and fill the fields
 * below. Tests then press buttons by invoking their onClick events and advance time through Host.
 * Each frame gets a Content child holding a CanvasGroup, which Content reads back as the first
 * child. An animated frame also gets an animator with OPENING and CLOSING clips, so close timing
 * can be checked.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class GuiTests : GameTest
{
    /// <summary>
    /// Set by MainMenuCanvas when Boot loads the menu scene; tests that build their own objects
    /// leave these unset.
    /// </summary>
    GUIController gui;
    GUIFrameWindowSettings settings;
    GUIFrameDrawer drawer;
    Button settingsButton;
    SettingsToggleController soundToggle;
    TabController[] tabs;

    /// <summary>A frame with its content (a CanvasGroup) and, if animated, an animator that has CLOSING.</summary>
    static T Frame<T>(string name, GameObject parent, bool animated) where T : GUIFrame
    {
        // Content is created before the component is added, so it is always child 0, which is
        // where Content looks for it.
        GameObject go = Obj(name, parent);
        Obj("Content", go, typeof(RectTransform), typeof(CanvasGroup));
        T frame = go.AddComponent<T>();
        frame.animators = new List<Animator>();
        if (animated)
        {
            frame.animators.Add(go.AddComponent<Animator>());
            // Both clips last 0.5 s; the close test times its steps against that length.
            frame.animators[0].runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("OPENING", 0.5f), new AnimationClip("CLOSING", 0.5f));
        }
        return frame;
    }

    /// <summary>
    /// Depends on Frame making Content the first child; adding a child ahead of it would break
    /// every lookup here.
    /// </summary>
    static GameObject Content(GUIFrame frame) { return frame.transform.GetChild(0).gameObject; }

    static TabController Tab(string name, GameObject parent)
    {
        // Tab, contents and circle each carry their own Animator, and the tab test expects all
        // three to show ACTIVE on the selected tab.
        GameObject tab = Obj(name + "Tab", parent, typeof(Button), typeof(Image), typeof(Animator));
        GameObject contents = Obj(name + "Contents", parent, typeof(CanvasGroup), typeof(Animator));
        return new TabController
        {
            tabButton = tab.GetComponent<Button>(), tabImage = tab.GetComponent<Image>(), contents = contents, tabAnimator = tab.GetComponent<Animator>(),
            contentAreaAnimator = contents.GetComponent<Animator>(), circleAnimator = Obj(name + "Circle", tab, typeof(Animator)).GetComponent<Animator>()
        };
    }

    /// <summary>A settings toggle; its button's click calls ToggleIsLeft, as the scene's persistent listener does.</summary>
    static SettingsToggleController Toggle(string key, GameObject parent)
    {
        SettingsToggleController toggle = Obj(key, parent).AddComponent<SettingsToggleController>();
        toggle.playerPrefsKey = key;
        // With no stored preference the toggle starts on the right, so the first click moves it
        // left, which the sound test reads as muted with 1 stored.
        toggle.defaultIsLeft = false;
        toggle.leftEvent = new UnityEvent();
        toggle.rightEvent = new UnityEvent();
        toggle.gameObject.AddComponent<Button>().onClick.AddListener(toggle.ToggleIsLeft);
        return toggle;
    }

    /// <summary>The main menu's canvas: its controller, close button, dim frame, a drawer, the settings window and button.</summary>
    void MainMenuCanvas()
    {
        GameObject canvas = Obj("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        // The canvas stays inactive while it is wired, so the controller and frames initialise
        // only at the final SetActive(true), once every field is set.
        canvas.SetActive(false);
        gui = canvas.AddComponent<GUIController>();
        gui.backgroundCloseButton = Obj("BackgroundCloseButton", canvas, typeof(Button)).GetComponent<Button>();
        // Only the dim frame is given to the controller; the drawer and settings window are plain
        // children of the canvas.
        gui.frames = new Frames { dimFrame = Frame<GUIFrame>("DimFrame", canvas, false) };
        drawer = Frame<GUIFrameDrawer>("Drawer", canvas, false);
        // Only the settings window is animated, so settings.animators[0] exists while the drawer
        // and dim frame have empty animator lists.
        settings = Frame<GUIFrameWindowSettings>("SettingsWindow", canvas, true);
        GameObject content = Content(settings);
        tabs = new[] { Tab("Audio", content), Tab("About", content) };
        settings.tabControllers = new List<TabController>(tabs);
        // Set by field name; the tab test expects white on the active tab's image and black on the
        // others.
        Host.Wire(settings, "tabColorActive", Color.white);
        Host.Wire(settings, "tabColorInactive", Color.black);
        soundToggle = Toggle("settings_sound", content);
        settings.settingsToggleControllers = new List<SettingsToggleController> { soundToggle, Toggle("settings_music", content) };
        SettingsButtonController buttons = Obj("SettingsButtons", content).AddComponent<SettingsButtonController>();
        // The sound and music buttons are the two toggles, in the same order as
        // settingsToggleControllers.
        Host.Wire(buttons, "m_SoundButton", soundToggle);
        Host.Wire(buttons, "m_MusicButton", settings.settingsToggleControllers[1]);
        ButtonShowFrameController open = Obj("SettingsButton", canvas).AddComponent<ButtonShowFrameController>();
        open.frameToOpen = settings;
        // The Button is read from the controller's own object, and it is the one the tests click
        // to open the window.
        settingsButton = open.GetComponent<Button>();
        canvas.SetActive(true);
    }

    AudioManager Boot()
    {
        // Registered before the boot scene is built, so when the menu scene loads, MainMenuCanvas
        // builds its contents.
        Host.RegisterScene("Sc_Menu_Main", MainMenuCanvas);
        AudioManager audio = BootScene.Build("http://127.0.0.1:9").AudioManager;
        // One second in 0.05 s steps, twenty frames, to let the boot scene reach the menu.
        Host.Run(1f, 0.05f);
        return audio;
    }

    [Fact]
    public void SettingsButtonOpensTheWindowWhoseSoundToggleMutesAndUnmutes()
    {
        AudioManager audio = Boot();
        // A click clip has to be present before one-shot plays can be counted.
        audio.m_ButtonClick.Add(BootScene.Clip("Click"));
        // Before the click, nothing is shown: no window, no SHOW flag, no dim frame and no
        // background close button.
        Assert.False(settings.IsShown || settings.animators[0].GetBool("SHOW") || gui.frames.dimFrame.IsShown || gui.backgroundCloseButton.gameObject.activeSelf);

        // Opening the window also shows the dim frame and the background close button, makes the
        // window current and selects the first tab.
        settingsButton.onClick.Invoke();
        Assert.True(Content(settings).activeSelf && Content(gui.frames.dimFrame).activeSelf && gui.backgroundCloseButton.gameObject.activeSelf);
        Assert.Same(settings, gui.CurrentFrame);
        Assert.True(tabs[0].contents.GetComponent<CanvasGroup>().interactable && tabs[0].tabAnimator.GetBool("ACTIVE"));
        Assert.False(tabs[1].contents.GetComponent<CanvasGroup>().interactable || tabs[1].tabAnimator.GetBool("ACTIVE"));

        soundToggle.GetComponent<Button>().onClick.Invoke();
        // Muting covers both effect sources but leaves Music alone, and the toggle's animator
        // records that it is on the left.
        Assert.True(AudioTests.Source(audio, "SFX").mute && AudioTests.Source(audio, "OneShotSFX").mute && soundToggle.GetComponent<Animator>().GetBool("IS_LEFT"));
        Assert.False(AudioTests.Source(audio, "Music").mute);
        Assert.Equal(1, PlayerPrefs.GetInt("settings_sound"));
        // One click per toggle replayed on opening, one for the press.
        Assert.Equal(3, AudioTests.Source(audio, "OneShotSFX").oneShots.Count);

        // A second click returns the toggle to the right, unmuting both effect sources and storing
        // 0.
        soundToggle.GetComponent<Button>().onClick.Invoke();
        Assert.False(AudioTests.Source(audio, "SFX").mute || AudioTests.Source(audio, "OneShotSFX").mute);
        Assert.Equal(0, PlayerPrefs.GetInt("settings_sound"));
    }

    [Fact]
    public void AWindowClosesOnlyOnceItsAnimatorHasPlayedThroughClosing()
    {
        Boot();
        settingsButton.onClick.Invoke();
        Animator animator = settings.animators[0];
        // With the animator left in OPENING, hiding cannot finish until CLOSING has been played
        // through.
        animator.Play("OPENING");

        settings.ToggleShowHide();
        Assert.False(animator.GetBool("SHOW"));
        // The dim frame hides at once; only the animated window waits for its animation.
        Assert.False(Content(gui.frames.dimFrame).activeSelf);
        // After a full second still in OPENING, the content stays active but the window no longer
        // takes input.
        Host.Run(1f, 0.05f);
        Assert.True(Content(settings).activeSelf);
        Assert.False(settings.CanvasGroup.interactable);

        animator.Play("CLOSING");
        // 0.25 s into the 0.5 s CLOSING clip, the window is still animating and visible.
        Host.Run(0.25f, 0.05f);
        Assert.True(settings.IsAnimationPlaying() && Content(settings).activeSelf);
        // A further 0.3 s, 0.55 s in all, passes the clip's end, so the content is finally turned
        // off.
        Host.Run(0.3f, 0.05f);
        Assert.False(settings.IsAnimationPlaying() || Content(settings).activeSelf);
    }

    [Fact]
    public void ReopeningDuringTheCloseKeepsAWindowOpenAndADrawerTakesOver()
    {
        Boot();
        settingsButton.onClick.Invoke();
        settings.Hide();
        Host.Run(0.2f, 0.05f);
        // Reopening 0.2 s into the close must cancel it: even after CLOSING plays through, the
        // window stays shown and interactive.
        settingsButton.onClick.Invoke();
        settings.animators[0].Play("CLOSING");
        Host.Run(1f, 0.05f);
        Assert.True(settings.IsShown && Content(settings).activeSelf && settings.CanvasGroup.interactable);

        // Showing the drawer makes it the current frame and hides the settings window without
        // waiting on its animator.
        drawer.Show();
        Assert.Same(drawer, gui.CurrentFrame);
        Assert.True(Content(drawer).activeSelf);
        Assert.False(settings.IsShown || settings.animators[0].GetBool("SHOW"));

        // Hiding the current frame leaves none current and turns off both the drawer and the
        // background close button.
        gui.HideCurrentFrame();
        Assert.Null(gui.CurrentFrame);
        Assert.False(Content(drawer).activeSelf || gui.backgroundCloseButton.gameObject.activeSelf);
    }

    [Fact]
    public void FramesStartShownOrHiddenAndWindowsShowWithoutAController()
    {
        GameObject root = Obj("Root");
        // The root stays inactive until both frames are set up, so showAtStart is read during
        // their initialisation.
        root.SetActive(false);
        GUIFrame banner = Frame<GUIFrame>("Banner", root, true);
        banner.showAtStart = true;
        GUIFrameWindow window = Frame<GUIFrameWindow>("Window", root, false);
        bool raised = false;
        banner.OnFrameShow += () => raised = true;
        root.SetActive(true);
        // One frame is enough for a frame set to show at start to raise OnFrameShow and set SHOW.
        Host.Step();
        Assert.True(raised && Content(banner).activeSelf && banner.animators[0].GetBool("SHOW"));
        // A frame hidden at start has its content off until shown.
        Assert.False(window.IsShown || Content(window).activeSelf);

        window.Show();
        // No GUIController exists here, so Show still turns the content on but logs a warning
        // about the missing controller.
        Assert.True(Content(window).activeSelf && Logged(LogType.Warning, "An instance of GUIController"));
    }

    [Fact]
    public void ATabButtonMakesOnlyItsOwnTabActive()
    {
        Boot();
        settingsButton.onClick.Invoke();
        tabs[1].tabButton.onClick.Invoke();
        // Each tab is paired with whether it should be active after the second tab's button is
        // pressed.
        foreach (var (tab, active) in new[] { (tabs[0], false), (tabs[1], true) })
        {
            CanvasGroup group = tab.contents.GetComponent<CanvasGroup>();
            // An active tab's contents both take input and block raycasts; an inactive tab's
            // contents must fail at least one.
            Assert.Equal(active, group.interactable && group.blocksRaycasts);
            Assert.Equal(active ? Color.white : Color.black, tab.tabImage.color);
            Assert.Equal(active, tab.tabAnimator.GetBool("ACTIVE") && tab.circleAnimator.GetBool("ACTIVE") && tab.contentAreaAnimator.GetBool("ACTIVE"));
        }
    }

    [Fact]
    public void AnInfoPageButtonSwapsPagesAfterItsDelay()
    {
        GameObject current = Obj("InfoPage"), next = Obj("CreditsPage");
        next.SetActive(false);
        // Both pages start inactive, and only the current page is turned on after the button is
        // wired.
        current.SetActive(false);
        OpenInfoPage open = Obj("CreditsButton", current, typeof(Button)).AddComponent<OpenInfoPage>();
        open.m_CurrentInfoPage = current;
        open.m_InfoPage = next;
        current.SetActive(true);

        open.GetComponent<Button>().onClick.Invoke();
        // 0.05 s after the click the pages have not changed yet.
        Host.Run(0.05f, 0.05f);
        Assert.True(current.activeSelf && !next.activeSelf);
        // By 0.15 s in all the swap has happened, so the delay lies between those two times.
        Host.Run(0.1f, 0.05f);
        Assert.True(next.activeSelf && !current.activeSelf);
    }

    [Fact]
    public void TheStoreLinkOpensItsAndroidTermsTranslationIfAny()
    {
        LocalizationManager.AddTerm("en", "URL_Android", "http://127.0.0.1/store/android");
        LocalizationManager.AddTerm("en", "URL_iOS", "http://127.0.0.1/store/ios");
        // German has the Android term but with an empty translation.
        LocalizationManager.AddTerm("de", "URL_Android", "");
        GameObject go = Obj("StoreLink");
        go.SetActive(false);
        OpenURLPlatformBased link = go.AddComponent<OpenURLPlatformBased>();
        link.urlLocaKeyAndroid = "URL_Android";
        link.urlLocaKeyIOS = "URL_iOS";
        go.SetActive(true);
        Button button = go.GetComponent<Button>();

        button.onClick.Invoke();
        // The default language is English, so the Android term's English translation is opened.
        Assert.Equal(new[] { "http://127.0.0.1/store/android" }, Host.OpenedURLs);
        LocalizationManager.CurrentLanguageCode = "de";
        // An empty German translation and a French language with no term at all both open nothing,
        // so the list stays at one entry.
        button.onClick.Invoke();
        LocalizationManager.CurrentLanguageCode = "fr";
        button.onClick.Invoke();
        Assert.Single(Host.OpenedURLs);
    }
}
