/*
 * Drives the dress-up scene end to end through the test host. Load registers Scene as the builder
 * for the scene name, boots the game with one named clip per needed sound, and loads the scene the
 * way the game would. Scene wires every object the DressUpController and the woodies reach and
 * keeps the pieces the tests read back in the fields. Each test then taps, swipes or presses
 * arrows, advances simulated time, and reads Spine slot attachments, animator triggers and bools,
 * PlayerPrefs and the one-shot clip names. Load must come first in every test, because the fields
 * are filled only while Scene runs.
 */
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Slot = WardrobeSelector.Slot;
using Costumes = WardrobeSelector.Costumes;

public class DressUpTests : GameTest
{
    /// <summary>
    /// Keyed by the character enum's name, so the tests look up "frd" or "bon"; Scene adds one
    /// entry for every enum value.
    /// </summary>
    readonly Dictionary<string, WoodieCharacterController> m_Woodies = new Dictionary<string, WoodieCharacterController>();
    /// <summary>
    /// One selector per Slot value. The slot's int value also picks the controller field that gets
    /// the selector and sets the selector's height.
    /// </summary>
    readonly Dictionary<Slot, WardrobeSelector> m_Selectors = new Dictionary<Slot, WardrobeSelector>();
    /// <summary>
    /// Set only while Scene runs, so they stay null until Load has loaded the scene.
    /// </summary>
    GameObject m_Rack, m_Mirror;
    Animator m_ChestMirror;
    Transform m_Anchor;

    /// <summary>Boots the game, loads the dress-up scene as the world map would; gives the one-shot source.</summary>
    AudioSource Load()
    {
        // Registered before the boot so the name resolves once the scene loading manager is asked
        // for it.
        Host.RegisterScene("Sc_Game_DressUp", Scene);
        AudioManager audio = BootScene.Build("http://127.0.0.1:9").AudioManager;
        // Each list is found by reflection as the AudioManager field "m_" plus the sound name.
        // Adding one clip with that name lets the tests identify every played sound by its clip
        // name.
        foreach (string sound in new[] { "NameFreddy", "ChangeDress", "FreddyLike", "ChestOpen", "ChestClose" })
            ((List<AudioClip>)typeof(AudioManager).GetField("m_" + sound).GetValue(audio)).Add(BootScene.Clip(sound, 1f));
        // Lets the boot settle for one simulated second before the scene is requested, and again
        // before the tests start.
        Host.Run(1f);
        GameManager.Instance.SceneLoadingManager.LoadSceneByName(true, "Sc_Game_DressUp");
        Host.Run(1f);
        // Index 3 depends on the order of AudioSources under the manager; the tests compare this
        // source's oneShots clip names.
        return audio.GetComponentsInChildren<AudioSource>()[3];
    }

    /// <summary>A "default" skin (eyes and each slot) and a skin per slot and costume showing its name there.</summary>
    static SkeletonDataAsset Skins(string character)
    {
        // Skin 0 holds the defaults. Every later skin is named character_slot_costume, for example
        // "frd_hat_firstmate", and holds an attachment with that same name at the slot's index, so
        // Shown reveals which skin is on.
        var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        List<Skin> skins = asset.skeletonData.Skins;
        skins.Add(new Skin("default"));
        // The eyes sit at index 3, apart from the costume slots; the first test checks that a
        // costume change leaves them in place.
        skins[0].AddAttachment(3, "eyes", new Attachment("eyes"));
        foreach (Slot slot in System.Enum.GetValues(typeof(Slot)))
        {
            skins[0].AddAttachment((int)slot, slot.ToString(), new Attachment("default"));
            foreach (Costumes costume in System.Enum.GetValues(typeof(Costumes)))
            {
                skins.Add(new Skin(character + "_" + slot + "_" + costume));
                skins.Last().AddAttachment((int)slot, slot.ToString(), new Attachment(skins.Last().Name));
            }
        }
        return asset;
    }

    /// <summary>
    /// Builds the whole scene. Its objects stay inactive or active exactly as the controller's
    /// show/hide checks expect.
    /// </summary>
    void Scene()
    {
        // Created first because ScreenOf reads Camera.main for every tap and swipe.
        BootScene.MainCamera();
        new GameObject("LeanTouch").AddComponent<LeanTouch>();
        GameObject root = Obj("DressUp");
        var controller = root.AddComponent<DressUpController>();
        // Order the swipe test relies on: standard, then Freddy's firstmate, then the general
        // swashbuckler.
        controller.m_FreddieSets.Add(Costumes.firstmate);
        controller.m_GeneralSets.Add(Costumes.swashbuckler);
        // Step waits 1.1 s so that the arrow is interactable again after this 1 s disable.
        controller.m_ButtonDisableDelay = 1f;
        controller.m_CharacterSelection = Obj("CharacterSelection", root);
        foreach (WoodieCharacterController.Character character in System.Enum.GetValues(typeof(WoodieCharacterController.Character)))
        {
            GameObject go = Obj(character.ToString(), controller.m_CharacterSelection);
            // Woodies stand 3 units apart from x = -8, one per enum value. Their colliders are 2
            // units wide, so a tap on one position hits only that woodie.
            go.transform.position = new Vector3(-8f + 3f * (int)character, -3f, 0f);
            go.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 1f);
            var woodie = m_Woodies[character.ToString()] = go.AddComponent<WoodieCharacterController>();
            woodie.m_Character = character;
            woodie.m_SelectionDelay = 0.5f;
            woodie.m_AnimationDelay = 0.25f;
            woodie.m_LikeSFX = AudioManager.Sound.FreddyLike;
            // Every woodie likes the firstmate hat and dislikes the swashbuckler hat; no other
            // slot or costume is on either list.
            woodie.m_LikeList.Add(new SlotCostumePair { m_CostumeSlot = Slot.hat, m_CostumeName = Costumes.firstmate });
            woodie.m_DisikeList.Add(new SlotCostumePair { m_CostumeSlot = Slot.hat, m_CostumeName = Costumes.swashbuckler });
            GameObject skeleton = Obj("Skeleton", go, typeof(Animator), typeof(MeshRenderer));
            skeleton.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Spine/Skeleton")) };
            woodie.m_SkeletonMecanim = skeleton.AddComponent<SkeletonMecanim>();
            woodie.m_SkeletonMecanim.skeletonDataAsset = Skins(character.ToString());
            Host.Wire(woodie, "_Spotlight", Obj("Spotlight", go, typeof(Animator)).AddComponent<SpotlightController>());
        }
        // One dust prefab is shared by all selectors; its clone "PixieDust(Clone)" is looked up
        // under the hat selector.
        GameObject dust = Host.CreatePrefab("PixieDust");
        foreach (Slot slot in System.Enum.GetValues(typeof(Slot)))
        {
            GameObject go = Obj(slot + "Selector", root);
            // Selectors sit at x = 6 and y = 3, 0 and -3 for slot values 0, 1 and 2, well right of
            // the chest and mirror.
            go.transform.position = new Vector3(6f, 3f - 3f * (int)slot, 0f);
            var selector = m_Selectors[slot] = Host.Wire(go.AddComponent<WardrobeSelector>(), "m_Slot", slot);
            selector.m_FreddiePixxyDust = dust;
            // Indexed by the slot's value: hat, accessory, body.
            Host.Wire(controller, new[] { "m_HatSelector", "m_AccessorySelector", "m_BodySelector" }[(int)slot], selector);
            Obj("Next", go, typeof(Button)).GetComponent<Button>().onClick.AddListener(selector.IncreaseSelection);
            // The swipe area is a 4 by 2 box at the selector's centre, so a swipe starting at (2,
            // 4) begins outside it.
            Obj("SwipeArea", go).AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 1f);
        }
        m_Rack = controller.m_ClothingRack = Obj("ClothingRack", root);
        controller.m_BackButton = Obj("BackButton", root, typeof(Button));
        controller.m_BackButton.GetComponent<Button>().onClick.AddListener(controller.Back);
        controller.m_Vignette = Obj("Vignette", root, typeof(Animator));
        // All three start hidden; selecting a character shows the rack, and Back hides it again.
        foreach (GameObject hidden in new[] { m_Rack, controller.m_BackButton, controller.m_Vignette }) hidden.SetActive(false);
        controller.m_TargetTransform = Obj("Target", root).transform;
        controller.m_CameraAnimator = Obj("CameraRig", root, typeof(Animator)).GetComponent<Animator>();
        controller.m_CameraAnimator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("cam_zoomIn", 1f), new AnimationClip("cam_zoomOut", 1f));
        m_ChestMirror = controller.m_chestMirrorAnimator = Obj("ChestMirror", root, typeof(Animator)).GetComponent<Animator>();
        // The chest sits at (0, 3) on the Chest layer and drives the same animator as the mirror
        // chest; the chest test taps this point.
        GameObject chest = Obj("Chest", m_ChestMirror.gameObject, typeof(BoxCollider2D));
        chest.layer = LayerMask.NameToLayer("Chest");
        chest.transform.position = new Vector3(0f, 3f, 0f);
        chest.AddComponent<ChestController>().m_Animator = m_ChestMirror;
        m_Mirror = Obj("Mirror", m_ChestMirror.gameObject, typeof(BoxCollider2D), typeof(Animator));
        m_Mirror.layer = LayerMask.NameToLayer("Mirror");
        // The mirror sits at (-4, 3) on its own layer, clear of the chest's collider.
        m_Mirror.transform.position = new Vector3(-4f, 3f, 0f);
        Host.Wire(m_Mirror.AddComponent<MirrorController>(), "m_ParticleSystem", Obj("Sparkles", m_Mirror).AddComponent<ParticleSystem>());
        Host.Wire(controller, "m_CharacterImage", Obj("CharacterImage", root).AddComponent<RawImage>());
        var overlay = Obj("OverlayCamera", root).AddComponent<Camera>();
        overlay.targetTexture = new RenderTexture(1024, 768, 24);
        Host.Wire(controller, "_OverlayCamera", overlay);

        // The parrot's mesh starts on the Character layer. The parrot test expects it on Default
        // once placed, matching the zoomed character.
        GameObject parrot = Host.CreatePrefab("Parrot");
        parrot.AddComponent<DressupSideCharacter>();
        Obj("Mesh", parrot, typeof(MeshRenderer), typeof(Animator)).layer = LayerMask.NameToLayer("Character");
        var accessory = Obj("FreddyParrot", root).AddComponent<AdditionalAccessoirs>();
        // The anchor is a child of Freddy, so parrot instances show up as its children.
        m_Anchor = Obj("ParrotAnchor", m_Woodies["frd"].gameObject).transform;
        var parrotAnimator = new RuntimeAnimatorController(new AnimationClip("parrot_idle", 1f));
        // Wired so Freddy shows the parrot when his acc slot holds swashbuckler, with the
        // idle-only animator.
        foreach (var (field, value) in new (string, object)[] { ("character", m_Woodies["frd"]), ("accessoirePrefab", parrot),
            ("accessoireAnchor", m_Anchor), ("accessoireAnimator", parrotAnimator), ("slot", Slot.acc), ("costume", Costumes.swashbuckler) })
            Host.Wire(accessory, field, value);
    }

    void SelectFreddy()
    {
        // Taps Freddy's screen point, then waits 1.2 s so the selection and zoom are done before
        // anything is asserted.
        Tap(ScreenOf(m_Woodies["frd"].transform.position));
        Host.Run(1.2f);
    }

    Button Arrow(Slot slot) { return m_Selectors[slot].transform.Find("Next").GetComponent<Button>(); }

    /// <summary>Presses an arrow as the UI would (only while interactable), then waits out its delay.</summary>
    void Step(Slot slot)
    {
        Assert.True(Arrow(slot).interactable);
        Arrow(slot).onClick.Invoke();
        // The 1.1 s wait outlasts the 1 s button disable, so consecutive Steps pass their
        // interactable check.
        Host.Run(1.1f);
    }

    static void Back()
    {
        GameObject.Find("BackButton").GetComponent<Button>().onClick.Invoke();
        // Waits 1.5 s so the zoom-out and the return to the selection line are finished.
        Host.Run(1.5f);
    }

    static void Swipe(Vector2 from, float dx)
    {
        // Three frames: down at the start, still down at start plus dx, then up at that same
        // point. For example Swipe(p, 80) releases at p.x + 80.
        foreach (bool pressed in new[] { true, true, false })
        {
            Host.SetPointer(from, pressed);
            Host.Step();
            from.x += dx;
            // Zeroed after the first move, so the release happens where the finger stopped.
            dx = 0f;
        }
    }

    /// <summary>
    /// Reads the attachment name at that slot index. Because of how Skins names things, this equals
    /// the active skin's name or "default".
    /// </summary>
    static string Shown(WoodieCharacterController woodie, int slot) { return woodie.m_SkeletonMecanim.skeleton.SlotAttachments[slot].Name; }

    static bool LightOn(WoodieCharacterController woodie) { return woodie.transform.Find("Spotlight").GetComponent<Animator>().GetBool("LIGHTSWITCH"); }

    static IEnumerable<string> Reactions(WoodieCharacterController woodie)
    {
        var reactions = new[] { "LIKE", "DISLIKE", "INDECISIVE", "AMAZED", "DANCE" };
        // Keeps only the reaction triggers, in the order they were set.
        return Host.TriggersSet(woodie.m_SkeletonMecanim.GetComponent<Animator>()).Where(reactions.Contains);
    }

    [Fact]
    public void FreddyPicksTheNextHatReactsAndGetsHisSpotlightOnBack()
    {
        AudioSource sfx = Load();
        WoodieCharacterController freddy = m_Woodies["frd"];
        SelectFreddy();
        // Selecting reparents Freddy under the zoom target, shows the rack and opens the chest.
        Assert.Equal("Target", freddy.transform.parent.name);
        Assert.True(m_Rack.activeSelf);
        Assert.True(m_ChestMirror.GetBool("chest_open"));

        // Invoked directly rather than through Step, so the immediate effects can be checked
        // before any time passes.
        Arrow(Slot.hat).onClick.Invoke();
        // The choice is saved at once under character_slot, before the skin changes on screen.
        Assert.Equal("frd_hat_firstmate", PlayerPrefs.GetString("frd_hat"));
        Assert.False(Arrow(Slot.hat).interactable);
        Assert.NotNull(m_Selectors[Slot.hat].transform.Find("PixieDust(Clone)"));
        // At 0.4 s the old skin still shows; by 0.6 s the new one does.
        Host.Run(0.4f);
        Assert.Equal("frd_hat_standard", Shown(freddy, 0));
        Host.Run(0.2f);
        Assert.Equal("frd_hat_firstmate", Shown(freddy, 0));
        Assert.Equal("eyes", Shown(freddy, 3));
        Assert.Equal(new[] { "LIKE" }, Reactions(freddy));
        // The name call from selection comes first, then the like reaction, then the dress change.
        Assert.Equal(new[] { "NameFreddy", "FreddyLike", "ChangeDress" }, sfx.oneShots.Select(s => s.clip.name));

        Back();
        // Back undoes the selection: Freddy returns to the line, the rack hides, the other
        // colliders work again, and the arrow and dust reset.
        Assert.Equal("CharacterSelection", freddy.transform.parent.name);
        Assert.False(m_Rack.activeSelf);
        Assert.True(m_Woodies["bon"].GetComponent<Collider>().enabled);
        // Freddy's light is on because he was changed; Bonnie's is off because she was not.
        Assert.True(LightOn(freddy));
        Assert.False(LightOn(m_Woodies["bon"]));
        Assert.True(Arrow(Slot.hat).interactable);
        Assert.Null(m_Selectors[Slot.hat].transform.Find("PixieDust(Clone)"));
        // One changed woodie is not enough for the dance.
        Assert.DoesNotContain("DANCE", Reactions(freddy));
        NoErrors();
    }

    [Fact]
    public void ReactionsFollowTheCharactersListsAndACompleteSetIsAmazed()
    {
        Load();
        SelectFreddy();
        // Each first step moves a slot from standard to firstmate. The hat gives LIKE, acc matches
        // no list entry and gives nothing, and body completes the firstmate set and gives AMAZED.
        // The second hat step reaches swashbuckler, which is on the dislike list.
        Step(Slot.hat);
        Step(Slot.acc);
        Step(Slot.body);
        Step(Slot.hat);
        Assert.Equal(new[] { "LIKE", "AMAZED", "DISLIKE" }, Reactions(m_Woodies["frd"]));
        NoErrors();
    }

    [Fact]
    public void OnlySwipesFromASelectorPastItsThresholdStepItWrappingAround()
    {
        // Starts the hat selector on the last entry, swashbuckler.
        PlayerPrefs.SetString("frd_hat", "frd_hat_swashbuckler");
        Load();
        SelectFreddy();
        Vector2 hat = ScreenOf(m_Selectors[Slot.hat].transform.position);
        // An 80 px swipe on the selector and a 150 px swipe from outside its area both leave the
        // saved choice as it was.
        Swipe(hat, 80f);
        Swipe(ScreenOf(new Vector3(2f, 4f, 0f)), 150f);
        Assert.Equal("frd_hat_swashbuckler", PlayerPrefs.GetString("frd_hat"));
        // Standard first, then Freddy's own set, then the general one; the saved choice is the last.
        foreach (string costume in new[] { "standard", "swashbuckler", "firstmate" })
        {
            // A positive swipe steps forward and wraps from swashbuckler to standard; negative
            // swipes step back, wrapping from standard to swashbuckler, then reaching firstmate.
            Swipe(hat, costume == "standard" ? 150f : -150f);
            Assert.Equal("frd_hat_" + costume, PlayerPrefs.GetString("frd_hat"));
        }
        NoErrors();
    }

    [Fact]
    public void TheParrotShowsOnlyWhileItsCostumeSitsInItsSlot()
    {
        Load();
        SelectFreddy();
        // The acc slot goes standard, firstmate, swashbuckler, standard, firstmate, swashbuckler;
        // only the swashbuckler steps show the parrot.
        Step(Slot.acc);
        Assert.Equal(0, m_Anchor.childCount);
        Step(Slot.acc);
        GameObject parrot = m_Anchor.GetChild(0).gameObject;
        Assert.True(parrot.activeSelf);
        Assert.Equal("parrot_idle", parrot.GetComponentInChildren<Animator>().runtimeAnimatorController.animationClips[0].name);
        MeshRenderer mesh = parrot.GetComponentInChildren<MeshRenderer>();
        // The zoomed character sits on Default, and the parrot takes the character's layer.
        Assert.Equal(LayerMask.NameToLayer("Default"), mesh.gameObject.layer);
        // Sorting order 100 keeps the parrot drawn in front.
        Assert.Equal(100, mesh.sortingOrder);
        Step(Slot.acc);
        Assert.False(parrot.activeSelf);
        Step(Slot.acc);
        // Coming back to swashbuckler reactivates the first instance instead of adding a second
        // one.
        Step(Slot.acc);
        Assert.True(parrot.activeSelf);
        Assert.Equal(1, m_Anchor.childCount);
        NoErrors();
    }

    [Fact]
    public void WhenAllFourAreChangedZoomingOutMakesThemDanceAndClearsTheirFlags()
    {
        // Marks the other three as changed before loading, so Freddy's change makes all four
        // changed.
        foreach (string character in new[] { "bon", "kty", "doo" }) PlayerPrefs.SetInt(character + "_dirty", 1);
        Load();
        // Bonnie's light is on while she is flagged and goes off while Freddy is selected.
        Assert.True(LightOn(m_Woodies["bon"]));
        SelectFreddy();
        Assert.False(LightOn(m_Woodies["bon"]));
        Step(Slot.body);
        Back();
        foreach (WoodieCharacterController woodie in m_Woodies.Values)
        {
            Assert.Equal("DANCE", Reactions(woodie).Last());
            // Dancing clears each character's dirty flag and light.
            Assert.Equal(0, PlayerPrefs.GetInt(woodie.m_Character + "_dirty"));
            Assert.False(LightOn(woodie));
        }
        NoErrors();
    }

    [Fact]
    public void TappingTheChestTogglesItAndTappingTheMirrorSparkles()
    {
        AudioSource sfx = Load();
        // Taps at the chest's position (0, 3): the first tap opens it, the second closes it.
        Tap(ScreenOf(new Vector3(0f, 3f, 0f)));
        Assert.True(m_ChestMirror.GetBool("chest_open"));
        Tap(ScreenOf(new Vector3(0f, 3f, 0f)));
        Assert.False(m_ChestMirror.GetBool("chest_open"));
        Tap(ScreenOf(m_Mirror.transform.position));
        Assert.Equal(new[] { "mirror_tap" }, Host.TriggersSet(m_Mirror.GetComponent<Animator>()));
        // One mirror tap sets the mirror_tap trigger and emits 5 particles.
        Assert.Equal(5, m_Mirror.GetComponentInChildren<ParticleSystem>().emitted);
        // The mirror tap plays the dress-change sound after the two chest sounds.
        Assert.Equal(new[] { "ChestOpen", "ChestClose", "ChangeDress" }, sfx.oneShots.Select(s => s.clip.name));
        NoErrors();
    }
}
