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
    static readonly string[] Characters = { "frd", "bon", "kty", "doo" };
    readonly Dictionary<string, WoodieCharacterController> m_Woodies = new Dictionary<string, WoodieCharacterController>();
    readonly Dictionary<Slot, WardrobeSelector> m_Selectors = new Dictionary<Slot, WardrobeSelector>();
    GameObject m_Rack, m_ChestMirror, m_Mirror;
    Transform m_Anchor;

    /// <summary>Boots the game and loads the dress-up scene as a world-map element would.</summary>
    AudioSource Load()
    {
        Host.RegisterScene("Sc_Game_DressUp", Scene);
        AudioManager audio = BootScene.Build("http://127.0.0.1:9").AudioManager;
        foreach (var sound in new[] { "NameFreddy", "ChangeDress", "FreddyLike", "FreddyAmazed", "FreddyDance", "ChestOpen", "ChestClose" })
            ((List<AudioClip>)typeof(AudioManager).GetField("m_" + sound).GetValue(audio)).Add(BootScene.Clip(sound, 1f));
        Host.Run(1f);
        GameManager.Instance.SceneLoadingManager.LoadSceneByName(true, "Sc_Game_DressUp");
        Host.Run(1f);
        return audio.GetComponentsInChildren<AudioSource>()[3];
    }

    /// <summary>Skeleton data with a "default" skin and one skin per slot and costume, each showing its name in its slot.</summary>
    static SkeletonDataAsset Skins(string character)
    {
        var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        var skin = new Skin("default");
        skin.AddAttachment(3, "eyes", new Attachment("eyes"));
        asset.skeletonData.Skins.Add(skin);
        foreach (Slot slot in System.Enum.GetValues(typeof(Slot)))
        {
            skin.AddAttachment((int)slot, slot.ToString(), new Attachment("default"));
            foreach (Costumes costume in System.Enum.GetValues(typeof(Costumes)))
            {
                var costumeSkin = new Skin(character + "_" + slot + "_" + costume);
                costumeSkin.AddAttachment((int)slot, slot.ToString(), new Attachment(costumeSkin.Name));
                asset.skeletonData.Skins.Add(costumeSkin);
            }
        }
        return asset;
    }

    void Scene()
    {
        BootScene.MainCamera();
        new GameObject("LeanTouch").AddComponent<LeanTouch>();
        GameObject root = Obj("DressUp");
        var controller = root.AddComponent<DressUpController>();
        controller.m_FreddieSets.Add(Costumes.firstmate);
        controller.m_GeneralSets.Add(Costumes.swashbuckler);
        controller.m_ButtonDisableDelay = 1f;
        controller.m_TargetScale = 1.5f;
        controller.m_CharacterSelection = Obj("CharacterSelection", root);
        for (int i = 0; i < 4; i++)
        {
            GameObject go = Obj(Characters[i], controller.m_CharacterSelection);
            go.layer = LayerMask.NameToLayer("Character");
            go.transform.position = new Vector3(-8f + 3f * i, -3f, 0f);
            go.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 1f);
            var woodie = m_Woodies[Characters[i]] = go.AddComponent<WoodieCharacterController>();
            woodie.m_Character = (WoodieCharacterController.Character)i;
            woodie.m_SelectionDelay = 0.5f;
            woodie.m_AnimationDelay = 0.25f;
            woodie.m_NumberOfLikeAnimations = 3;
            woodie.m_LikeSFX = AudioManager.Sound.FreddyLike;
            woodie.m_AmazedSFX = AudioManager.Sound.FreddyAmazed;
            woodie.m_DanceSFX = AudioManager.Sound.FreddyDance;
            woodie.m_LikeList.Add(new SlotCostumePair { m_CostumeSlot = Slot.hat, m_CostumeName = Costumes.firstmate });
            woodie.m_DisikeList.Add(new SlotCostumePair { m_CostumeSlot = Slot.hat, m_CostumeName = Costumes.swashbuckler });
            GameObject skeleton = Obj("Skeleton", go, typeof(Animator), typeof(MeshRenderer));
            skeleton.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Spine/Skeleton")) };
            woodie.m_SkeletonMecanim = skeleton.AddComponent<SkeletonMecanim>();
            woodie.m_SkeletonMecanim.skeletonDataAsset = Skins(Characters[i]);
            Host.Wire(woodie, "_Spotlight", Obj("Spotlight", go, typeof(Animator)).AddComponent<SpotlightController>());
        }
        GameObject dust = Host.CreatePrefab("PixieDust");
        foreach (Slot slot in System.Enum.GetValues(typeof(Slot)))
        {
            GameObject go = Obj(slot + "Selector", root);
            go.transform.position = new Vector3(6f, 3f - 3f * (int)slot, 0f);
            var selector = m_Selectors[slot] = go.AddComponent<WardrobeSelector>();
            Host.Wire(selector, "m_Slot", slot);
            selector.m_FreddiePixxyDust = dust;
            Obj("Previous", go, typeof(Button)).GetComponent<Button>().onClick.AddListener(selector.DecreaseSelection);
            Obj("Next", go, typeof(Button)).GetComponent<Button>().onClick.AddListener(selector.IncreaseSelection);
            Obj("SwipeArea", go).AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 1f);
        }
        controller.m_HatSelector = m_Selectors[Slot.hat];
        controller.m_AccessorySelector = m_Selectors[Slot.acc];
        controller.m_BodySelector = m_Selectors[Slot.body];
        m_Rack = controller.m_ClothingRack = Obj("ClothingRack", root);
        controller.m_BackButton = Obj("BackButton", root, typeof(Button));
        controller.m_BackButton.GetComponent<Button>().onClick.AddListener(controller.Back);
        controller.m_Vignette = Obj("Vignette", root, typeof(Animator));
        foreach (GameObject hidden in new[] { m_Rack, controller.m_BackButton, controller.m_Vignette }) hidden.SetActive(false);
        controller.m_TargetTransform = Obj("Target", root).transform;
        controller.m_TargetTransform.position = new Vector3(-3f, 0f, 0f);
        controller.m_TargetTransform4_3 = Obj("Target4_3", root).transform;
        controller.m_CameraAnimator = Obj("CameraRig", root, typeof(Animator)).GetComponent<Animator>();
        controller.m_CameraAnimator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("cam_zoomIn", 1f), new AnimationClip("cam_zoomOut", 1f));
        m_ChestMirror = Obj("ChestMirror", root, typeof(Animator));
        controller.m_chestMirrorAnimator = m_ChestMirror.GetComponent<Animator>();
        GameObject chest = Obj("Chest", m_ChestMirror, typeof(BoxCollider2D));
        chest.layer = LayerMask.NameToLayer("Chest");
        chest.transform.position = new Vector3(0f, 3f, 0f);
        chest.AddComponent<ChestController>().m_Animator = controller.m_chestMirrorAnimator;
        m_Mirror = Obj("Mirror", m_ChestMirror, typeof(BoxCollider2D), typeof(Animator));
        m_Mirror.layer = LayerMask.NameToLayer("Mirror");
        m_Mirror.transform.position = new Vector3(-4f, 3f, 0f);
        Host.Wire(m_ChestMirror.AddComponent<MirrorController>(), "m_ParticleSystem", Obj("Sparkles", m_Mirror).AddComponent<ParticleSystem>());
        Host.Wire(controller, "m_CharacterImage", Obj("CharacterImage", root).AddComponent<RawImage>());
        var overlay = Obj("OverlayCamera", root).AddComponent<Camera>();
        overlay.targetTexture = new RenderTexture(1024, 768, 24);
        Host.Wire(controller, "_OverlayCamera", overlay);

        GameObject parrot = Host.CreatePrefab("Parrot");
        parrot.AddComponent<DressupSideCharacter>();
        Obj("Mesh", parrot, typeof(MeshRenderer), typeof(Animator)).layer = LayerMask.NameToLayer("Character");
        var accessory = Obj("FreddyParrot", root).AddComponent<AdditionalAccessoirs>();
        m_Anchor = Obj("ParrotAnchor", m_Woodies["frd"].gameObject).transform;
        Host.Wire(accessory, "character", m_Woodies["frd"]);
        Host.Wire(accessory, "accessoirePrefab", parrot);
        Host.Wire(accessory, "accessoireAnchor", m_Anchor);
        Host.Wire(accessory, "accessoireAnimator", new RuntimeAnimatorController(new AnimationClip("parrot_idle", 1f)));
        Host.Wire(accessory, "slot", Slot.acc);
        Host.Wire(accessory, "costume", Costumes.swashbuckler);
    }

    void Select(string character)
    {
        Tap(ScreenOf(m_Woodies[character].transform.position));
        Host.Run(1.2f);
    }

    /// <summary>Presses a selector's arrow (as the UI would, only while interactable), then waits out the button delay.</summary>
    void Step(Slot slot, string button = "Next")
    {
        Button arrow = m_Selectors[slot].transform.Find(button).GetComponent<Button>();
        Assert.True(arrow.interactable);
        arrow.onClick.Invoke();
        Host.Run(1.1f);
    }

    static void Swipe(Vector2 from, float dx)
    {
        Host.SetPointer(from, true);
        Host.Step();
        Host.SetPointer(from + new Vector2(dx, 0f), true);
        Host.Step();
        Host.SetPointer(from + new Vector2(dx, 0f), false);
        Host.Step();
    }

    static Attachment Shown(WoodieCharacterController woodie, Slot slot) { return woodie.m_SkeletonMecanim.skeleton.SlotAttachments[(int)slot]; }

    static bool LightOn(WoodieCharacterController woodie) { return woodie.transform.Find("Spotlight").GetComponent<Animator>().GetBool("LIGHTSWITCH"); }

    static IEnumerable<string> Reactions(WoodieCharacterController woodie)
    {
        var reactions = new[] { "LIKE", "DISLIKE", "INDECISIVE", "AMAZED", "DANCE" };
        return Host.TriggersSet(woodie.m_SkeletonMecanim.GetComponent<Animator>()).Where(reactions.Contains);
    }

    [Fact]
    public void FreddyPicksTheNextHatReactsAndGetsHisSpotlightBack()
    {
        AudioSource sfx = Load();
        WoodieCharacterController freddy = m_Woodies["frd"];
        Assert.Equal("frd_hat_standard", Shown(freddy, Slot.hat).Name);

        Select("frd");
        Assert.Equal(m_Woodies["frd"].transform.parent, GameObject.Find("Target").transform);
        Assert.True(m_Rack.activeSelf);
        Assert.True(m_ChestMirror.GetComponent<Animator>().GetBool("chest_open"));
        Button next = m_Selectors[Slot.hat].transform.Find("Next").GetComponent<Button>();
        next.onClick.Invoke();
        Assert.Equal("frd_hat_firstmate", PlayerPrefs.GetString("frd_hat"));
        Assert.False(next.interactable);
        Assert.NotNull(m_Selectors[Slot.hat].transform.Find("PixieDust(Clone)"));
        Host.Run(0.4f);
        Assert.Equal("frd_hat_standard", Shown(freddy, Slot.hat).Name);
        Host.Run(0.2f);
        Assert.Equal("frd_hat_firstmate", Shown(freddy, Slot.hat).Name);
        Assert.Equal("eyes", freddy.m_SkeletonMecanim.skeleton.SlotAttachments[3].Name);
        Assert.Equal(new[] { "LIKE" }, Reactions(freddy));
        Assert.Equal(new[] { "NameFreddy", "FreddyLike", "ChangeDress" }, sfx.oneShots.Select(s => s.clip.name));

        GameObject.Find("BackButton").GetComponent<Button>().onClick.Invoke();
        Host.Run(1.5f);
        Assert.Equal("CharacterSelection", freddy.transform.parent.name);
        Assert.False(m_Rack.activeSelf);
        Assert.True(m_Woodies["bon"].GetComponent<Collider>().enabled);
        Assert.True(LightOn(freddy));
        Assert.False(LightOn(m_Woodies["bon"]));
        Assert.True(next.interactable);
        Assert.Null(m_Selectors[Slot.hat].transform.Find("PixieDust(Clone)"));
        Assert.DoesNotContain("DANCE", Reactions(freddy));
        NoErrors();
    }

    [Fact]
    public void ReactionsFollowTheCharactersListsAndACompleteSetIsAmazed()
    {
        AudioSource sfx = Load();
        Select("frd");
        Step(Slot.hat);
        Step(Slot.acc);
        Step(Slot.body);
        Step(Slot.hat);
        Assert.Equal(new[] { "LIKE", "AMAZED", "DISLIKE" }, Reactions(m_Woodies["frd"]));
        Assert.Contains("FreddyAmazed", sfx.oneShots.Select(s => s.clip.name));
        NoErrors();
    }

    [Fact]
    public void OnlySwipesFromASelectorPastItsThresholdStepItWrappingAround()
    {
        Load();
        Select("frd");
        Vector2 hat = ScreenOf(m_Selectors[Slot.hat].transform.position);
        Swipe(hat, 80f);
        Swipe(ScreenOf(new Vector3(0f, -4f, 0f)), -150f);
        Assert.Equal("frd_hat_standard", PlayerPrefs.GetString("frd_hat"));
        Swipe(hat, -150f);
        Assert.Equal("frd_hat_swashbuckler", PlayerPrefs.GetString("frd_hat"));
        Swipe(hat, 150f);
        Assert.Equal("frd_hat_standard", PlayerPrefs.GetString("frd_hat"));
        NoErrors();
    }

    [Fact]
    public void TheParrotShowsOnlyWhileItsCostumeSitsInItsSlot()
    {
        Load();
        Select("frd");
        Step(Slot.acc);
        Assert.Equal(0, m_Anchor.childCount);
        Step(Slot.acc);
        GameObject parrot = m_Anchor.GetChild(0).gameObject;
        Assert.True(parrot.activeSelf);
        Assert.Equal("parrot_idle", parrot.GetComponentInChildren<Animator>().runtimeAnimatorController.animationClips[0].name);
        MeshRenderer mesh = parrot.GetComponentInChildren<MeshRenderer>();
        // The zoomed character sits on Default, and the parrot takes the character's layer.
        Assert.Equal(LayerMask.NameToLayer("Default"), mesh.gameObject.layer);
        Assert.Equal(100, mesh.sortingOrder);
        Step(Slot.acc);
        Assert.False(parrot.activeSelf);
        Step(Slot.acc, "Previous");
        Assert.True(parrot.activeSelf);
        Assert.Equal(1, m_Anchor.childCount);
        NoErrors();
    }

    [Fact]
    public void WhenAllFourAreChangedZoomingOutMakesThemDanceAndClearsTheirFlags()
    {
        foreach (string character in new[] { "bon", "kty", "doo" }) PlayerPrefs.SetInt(character + "_dirty", 1);
        AudioSource sfx = Load();
        Assert.True(LightOn(m_Woodies["bon"]));
        Select("frd");
        Assert.False(LightOn(m_Woodies["bon"]));
        Step(Slot.body);
        GameObject.Find("BackButton").GetComponent<Button>().onClick.Invoke();
        Host.Run(1.5f);
        foreach (WoodieCharacterController woodie in m_Woodies.Values)
        {
            Assert.Equal("DANCE", Reactions(woodie).Last());
            Assert.Equal(0, PlayerPrefs.GetInt(woodie.m_Character + "_dirty"));
            Assert.False(LightOn(woodie));
        }
        Assert.Equal(4, sfx.oneShots.Count(s => s.clip.name == "FreddyDance"));
        NoErrors();
    }

    [Fact]
    public void TappingTheChestTogglesItAndTappingTheMirrorSparkles()
    {
        AudioSource sfx = Load();
        Tap(ScreenOf(new Vector3(0f, 3f, 0f)));
        Assert.True(m_ChestMirror.GetComponent<Animator>().GetBool("chest_open"));
        Tap(ScreenOf(new Vector3(0f, 3f, 0f)));
        Assert.False(m_ChestMirror.GetComponent<Animator>().GetBool("chest_open"));
        Tap(ScreenOf(m_Mirror.transform.position));
        Assert.Equal(new[] { "mirror_tap" }, Host.TriggersSet(m_Mirror.GetComponent<Animator>()));
        Assert.Equal(5, m_Mirror.GetComponentInChildren<ParticleSystem>().emitted);
        Assert.Equal(new[] { "ChestOpen", "ChestClose", "ChangeDress" }, sfx.oneShots.Select(s => s.clip.name));
        NoErrors();
    }
}
