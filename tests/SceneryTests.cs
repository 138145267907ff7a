/*
 * Tests scenery behaviour in a Unity game run under xUnit on a host that advances frames on
 * request. The scenery covered is tapped objects firing animator triggers and one-shot sounds,
 * parallax strips and followers tracking a camera, a banner shape building its path, a character
 * turned by an input axis, animator state behaviours, and helper components that prepare effects,
 * materials, textures and a post-process overlay. Each test builds its objects through the static
 * helpers and calls Host.Step so their updates run. It then checks triggers, positions and logged
 * messages. Helpers that add components deactivate the object first and reactivate it when
 * configured, so Awake and OnEnable see the finished setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shapes2D;
using Spine.Unity.Modules;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class SceneryTests : GameTest
{
    /// <summary>The game in its main menu with a camera and touch input; gives the one-shot source.</summary>
    static AudioSource Booted()
    {
        // Frames are stepped until Sc_Menu_Main is the active scene; the camera, input and clips
        // below are added only after that.
        BootScene.Build("http://127.0.0.1:9");
        while (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Sc_Menu_Main") Host.Step();
        BootScene.MainCamera();
        // LeanTouch and the EventSystem on one object are what the taps below go through,
        // including the taps that land over UI.
        Obj("Input", null, typeof(Lean.Touch.LeanTouch), typeof(UnityEngine.EventSystems.EventSystem));
        AudioManager audio = GameManager.Instance.AudioManager;
        // One named clip per list lets the first test read the one-shot record by clip name,
        // TreeTap or LightsTap.
        audio.m_TreeTap.Add(BootScene.Clip("TreeTap"));
        audio.m_LightsTap.Add(BootScene.Clip("LightsTap"));
        // The test reads this child's oneShots record to see which clips were played.
        return audio.transform.Find("m_OneShotSFXSource").GetComponent<AudioSource>();
    }

    /// <summary>
    /// The object's name doubles as its layer name, and z lets one collider stand in front of
    /// another, as the rock does at z = -1. A null controller gives a bare collider with no
    /// response to taps.
    /// </summary>
    static Animator Tappable(string layer, float x, Type controller = null, float z = 0f)
    {
        GameObject go = Obj(layer);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = new Vector3(x, 0f, z);
        go.AddComponent<BoxCollider2D>();
        Animator animator = go.AddComponent<Animator>();
        if (controller != null) go.AddComponent(controller);
        // Only torches get a Flame child; the tests check its particle system to see whether the
        // torch lit.
        if (controller == typeof(TorchController)) Obj("Flame", go, typeof(ParticleSystem));
        // Setting TriggerName while the object is still inactive means the dummy spot's Awake or
        // OnEnable already sees "wobble".
        if (controller == typeof(DummySpotsController)) go.GetComponent<DummySpotsController>().TriggerName = "wobble";
        go.SetActive(true);
        return animator;
    }

    /// <summary>
    /// An animator with no trigger set yields an empty string, so "" in an expected list means the
    /// tap did nothing.
    /// </summary>
    static IEnumerable<string> Triggers(params Animator[] animators) { return animators.Select(a => string.Join(",", Host.TriggersSet(a))); }

    /// <summary>
    /// The tap lands at the screen point of the object's world position, so objects with equal x
    /// and y but different z share a tap point.
    /// </summary>
    static void TapAt(Animator scenery, bool overUI = false, bool touch = false) { Tap(ScreenOf(scenery.transform.position), overUI, touch); }

    [Fact]
    public void TappedSceneryAnimatesAndPlaysItsSound()
    {
        AudioSource oneShots = Booted();
        // The scenery sits 3 units apart at x = -3, 0 and 3, so each tap lands on one collider.
        Animator tree = Tappable("Trees", -3f, typeof(TreeController)), torch = Tappable("Lights", 0f, typeof(TorchController));
        Animator spot = Tappable("HidingSpot", 3f, typeof(DummySpotsController));
        // Another tree, whose controller also hears the tap: the tree tapped plays its sound once.
        Tappable("Trees", -6f, typeof(TreeController));
        AnimatorStateInfo idle = tree.GetCurrentAnimatorStateInfo(0);
        Assert.True(idle.IsName("tree_idle"));
        // The lower bound of 0.01 requires the tree's idle to have started past its beginning, not
        // at time zero.
        Assert.InRange(idle.normalizedTime, 0.01f, 1f);

        foreach (Animator scenery in new[] { tree, torch, spot }) TapAt(scenery);

        // Each controller sets its own trigger name: tree_tap for trees, TAP for torches, and the
        // configured "wobble" for the hiding spot.
        Assert.Equal(new[] { "tree_tap", "TAP", "wobble" }, Triggers(tree, torch, spot));
        Assert.True(torch.GetComponentInChildren<ParticleSystem>().isPlaying);

        UnityEngine.Object.Destroy(torch.gameObject);
        // Party lights take the torch's place at x = 0 after the torch is destroyed.
        Animator lights = Tappable("Lights", 0f, typeof(PartyLightController));
        TapAt(lights);
        Assert.Equal(new[] { "partylights_tap" }, Triggers(lights));
        // Five taps give exactly two one-shots: one TreeTap despite the second tree, and one
        // LightsTap from the party lights. The torch and the spot play none.
        Assert.Equal(new[] { "TreeTap", "LightsTap" }, oneShots.oneShots.Select(s => s.clip.name));
        NoErrors();
    }

    [Fact]
    public void TapsOverUIOnAnotherLayerOrBehindAnotherColliderDoNothing()
    {
        Booted();
        Animator tree = Tappable("Trees", -3f, typeof(TreeController)), torch = Tappable("Lights", 0f, typeof(TorchController));
        // The rock is on Default at the tree's x but at z = -1, in front of it, and has no
        // controller.
        Animator spot = Tappable("HidingSpot", 3f, typeof(DummySpotsController)), rock = Tappable("Default", -3f, null, -1f);

        // Both mouse and touch taps over UI are tried on the torch and the spot.
        TapAt(torch, true);
        TapAt(spot, true);
        TapAt(torch, true, touch: true);
        TapAt(spot, true, touch: true);
        // This tap reaches the rock in front first, so the tree behind it must not react.
        TapAt(tree);

        Assert.Equal(new[] { "", "", "", "" }, Triggers(tree, torch, spot, rock));
        // The flame must stay unlit, because the torch was never tapped off the UI.
        Assert.False(torch.GetComponentInChildren<ParticleSystem>().isPlaying);
        NoErrors();
    }

    /// <summary>A parallax strip of two sprites, 4 and 6 units wide.</summary>
    static SpriteRenderer[] Hills(Transform target)
    {
        // The strip is built inactive so the parallax and cycle start with their target, factor,
        // offset and sprites already set.
        GameObject hills = Obj("Hills");
        hills.SetActive(false);
        var parallax = hills.AddComponent<SpriteCycleParallax>();
        parallax.target = target;
        // The y factor of 0.2 gives the strip's height, for example camera y 10 × 0.2 = 2 in the
        // first strip test.
        parallax.factor = new Vector2(0.5f, 0.2f);
        SpriteCycle cycle = hills.GetComponent<SpriteCycle>();
        cycle.offset = 0.1f;
        foreach (int width in new[] { 400, 600 })
        {
            var sprite = Obj("Hill", hills, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            // At Sprite.Create's default 100 pixels per unit, textures 400 and 600 pixels wide
            // give sprites 4 and 6 units wide.
            sprite.sprite = Sprite.Create(new Texture2D(width, 100), new Rect(0, 0, width, 100), new Vector2(0.5f, 0.5f));
            cycle.spriteRenderers.Add(sprite);
        }
        hills.SetActive(true);
        return cycle.spriteRenderers.ToArray();
    }

    static Shape Banner()
    {
        GameObject go = Obj("Banner");
        go.SetActive(false);
        // The scale is set before the Banner is added, and the path points it builds depend on
        // that scale.
        go.transform.localScale = new Vector3(4f, 2f, 1f);
        go.AddComponent<Banner>();
        go.SetActive(true);
        return go.GetComponent<Shape>();
    }

    /// <summary>
    /// The expected z is 0, so a point off the plane fails just as one off in x or y does.
    /// </summary>
    static void Near(float x, float y, Vector3 actual) { Assert.True((new Vector3(x, y) - actual).magnitude < 1e-4f, actual.ToString()); }

    /// <summary>
    /// Rounding to three places lets float positions be compared with exact values.
    /// </summary>
    static float[] Xs(SpriteRenderer[] sprites) { return sprites.Select(s => (float)Math.Round(s.transform.localPosition.x, 3)).ToArray(); }

    [Fact]
    public void StripsScrollFollowersKeepTheirOffsetAndTheBannerShapesItsPath()
    {
        Transform camera = Obj("Camera").transform;
        var hills = Hills(camera);
        var shadow = Obj("Shadow", null, typeof(Follow)).GetComponent<Follow>();
        shadow.target = camera;
        shadow.offset = new Vector3(1f, -2f, 0f);
        Shape banner = Banner();

        camera.position = new Vector3(6f, 10f, 0f);
        Host.Step();

        Assert.Equal(new[] { 2f, 6f }, Xs(hills));
        Assert.Equal(2f, hills[0].transform.parent.localPosition.y, 3);
        // The follower sits at the camera plus its offset: (6, 10, 0) + (1, -2, 0) = (7, 8, 0).
        Assert.Equal(new Vector3(7f, 8f, 0f), shadow.transform.position);
        // The banner's shape becomes a path, and two of its segment points are checked against
        // worked values.
        Assert.Equal(ShapeType.Path, banner.settings.shapeType);
        PathSegment[] path = banner.settings.pathSegments;
        Near(-0.4875f, -0.375f, path[5].p2);
        Near(0.24375f, 0.575f, path[2].p1);
    }

    [Fact]
    public void StripsWrapAtBothEndsAndTheBannerIsRebuiltOnlyOnAChange()
    {
        Transform camera = Obj("Camera").transform;
        var hills = Hills(camera);
        camera.position = new Vector3(16f, 0f, 0f);
        Host.Step();
        // At x = 16 the first sprite sits right of the second, so the strip has wrapped forward.
        // At x = -10 it wraps the other way.
        Assert.Equal(new[] { 7f, 1f }, Xs(hills));
        camera.position = new Vector3(-10f, 0f, 0f);
        Host.Step();
        Assert.Equal(new[] { 4f, -2f }, Xs(hills));

        Shape banner = Banner();
        PathSegment[] path = banner.settings.pathSegments;
        Host.Step();
        // A step with nothing changed must leave the very same segment array in place.
        Assert.Same(path, banner.settings.pathSegments);
        banner.settings.pathThickness = 0.3f;
        Host.Step();
        // The assignment inside the assert moves path to the rebuilt array, so the scale check
        // compares against that one.
        Assert.NotSame(path, path = banner.settings.pathSegments);
        banner.transform.localScale = new Vector3(2f, 2f, 1f);
        Host.Step();
        Assert.NotSame(path, banner.settings.pathSegments);
    }

    [Fact]
    public void TheAxisTurnsTheCharacterAndSetsItsSpeedZeroKeepsItsFacing()
    {
        var pirate = Obj("Pirate", null, typeof(Animator), typeof(CharacterMotion));
        // A negative axis faces 180 degrees and a positive one faces 0. A zero axis keeps the last
        // facing, while Forward is always the axis's absolute value.
        foreach ((float axis, float facing) in new[] { (-0.5f, 180f), (0f, 180f), (1f, 0f), (0f, 0f) })
        {
            Host.SetAxis("Horizontal", axis);
            Host.Step();
            Assert.Equal(facing, pirate.transform.localEulerAngles.y, 3);
            Assert.Equal(Math.Abs(axis), pirate.GetComponent<Animator>().GetFloat("Forward"));
        }
    }

    /// <summary>A state behaviour by class name (some are internal), wired as its asset holds it.</summary>
    static StateMachineBehaviour State(string type, params (string field, object value)[] fields)
    {
        // The type is found by name in Assembly-CSharp, so internal behaviours resolve without a
        // reference to their class.
        var state = (StateMachineBehaviour)ScriptableObject.CreateInstance(Type.GetType(type + ", Assembly-CSharp"));
        foreach (var (field, value) in fields) Host.Wire(state, field, value);
        return state;
    }

    static Animator Animated()
    {
        var animator = Obj("Pirate", null, typeof(Animator)).GetComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Idle", 2f));
        animator.Play("Idle");
        return animator;
    }

    /// <summary>The animator's part: entry, an update a frame for the given time, exit.</summary>
    static void Run(StateMachineBehaviour state, Animator animator, float seconds = 0f, bool exit = false, bool enter = true)
    {
        if (enter) state.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        // Each pass steps 0.1 s and sends one update. The 0.001 margin stops float drift adding a
        // pass: for 0.6 s, t reaches about 0.6 after six passes, so there is no seventh. Zero
        // seconds sends no updates.
        for (float t = 0; t < seconds - 0.001f; t += 0.1f)
        {
            Host.Step(0.1f);
            state.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        }
        if (exit) state.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
    }

    [Fact]
    public void StateBehavioursSetTheAnimatorAsTheAnimatorRunsThem()
    {
        Animator animator = Animated();
        var stagger = State("StaggerAnimationBehaviour", ("staggerDuration", 0.5f), ("resetOn", "restagger"));
        Run(stagger, animator);
        // Entry staggers the speed to somewhere in 0.5–1.5 but not 1. Past the 0.5 s
        // staggerDuration the speed returns to 1.
        Assert.InRange(animator.speed, 0.5f, 1.5f);
        Assert.NotEqual(1f, animator.speed);
        Run(stagger, animator, 0.6f, enter: false);
        Assert.Equal(1f, animator.speed);
        Run(stagger, animator);
        Assert.Equal(1f, animator.speed);
        animator.SetBool("restagger", true);
        Run(stagger, animator);
        // Re-entry alone does not stagger again; with restagger set it does, and the bool is
        // cleared. Exit restores speed 1.
        Assert.Equal((true, false), (animator.speed != 1f, animator.GetBool("restagger")));
        Run(stagger, animator, enter: false, exit: true);
        Assert.Equal(1f, animator.speed);

        var random = State("RandomTransitionBehaviour", ("RandomTrigger", "variant"), ("NumberOfTransitions", 3));
        // The query is lazy and is enumerated once, so 30 entries are run and all three variants
        // 0, 1 and 2 must appear.
        var seen = Enumerable.Range(0, 30).Select(i => { Run(random, animator); return animator.GetInteger("variant"); });
        Assert.Equal(new[] { 0, 1, 2 }, seen.Distinct().OrderBy(v => v));

        Run(State("AnimatorParameterBehaviour",
            ("m_Float", new List<MyFloatParameter> { new MyFloatParameter { name = "", value = 9f }, new MyFloatParameter { name = "mood", value = 2.5f } }),
            ("m_Integer", new List<MyIntegerParameter> { new MyIntegerParameter { name = "mood", value = 3 } }),
            ("m_Boolean", new List<MyBooleanParameter> { new MyBooleanParameter { name = "mood", value = true } }),
            ("m_Trigger", new List<string> { "", "wave" })), animator);
        // Entries with empty names are skipped, so float "" stays 0. Float, integer and bool
        // parameters named mood stay separate, and the trigger wave is set (it shows up below).
        Assert.Equal((0f, 2.5f, 3, true), (animator.GetFloat(""), animator.GetFloat("mood"), animator.GetInteger("mood"), animator.GetBool("mood")));

        GameObject prefab = Host.CreatePrefab("Sparkles"), hand = Obj("Hand");
        Obj("Particles", prefab, typeof(ParticleSystem));
        hand.transform.position = new Vector3(2f, 1f, 0f);
        var sparkles = State("ParticleTimingBehaviour", ("particleEffect", prefab), ("anchorName", "Hand"), ("normalizedDelay", 0.5f));
        // With normalizedDelay 0.5, 0.9 s of updates is not yet enough to play the particles, but
        // 1.1 s is.
        Run(sparkles, animator, 0.9f);
        // The effect is spawned as the first child of the object named Hand, at its position.
        Transform spawned = hand.transform.GetChild(0);
        var particles = spawned.GetComponentInChildren<ParticleSystem>();
        Assert.Equal((hand.transform.position, false), (spawned.position, particles.isPlaying));
        Run(sparkles, animator, 0.2f, enter: false);
        Assert.True(particles.isPlaying);
        Run(sparkles, animator, exit: true);
        // After exit, Hand still holds that one instance, which has emitted twice.
        Assert.Equal((1, 2), (hand.transform.childCount, particles.emitted));

        Animator parrot = Animated();
        var debugger = Obj("Debugger", null, typeof(AnimationDebugger)).GetComponent<AnimationDebugger>();
        // Wire returns the component it set, so the two wirings chain into Trigger. Trigger sets
        // jump on both animators, beside the wave set earlier.
        Host.Wire(Host.Wire(debugger, "_Animators", new List<Animator> { animator, parrot }), "_Trigger", new TriggerAnim { m_AnimHandle = "jump" }).Trigger();
        Assert.Equal(new[] { "wave,jump", "jump" }, Triggers(animator, parrot));
    }

    [Fact]
    public void HelpersPrepareEffectsMaterialsTexturesCollidersAndOverlay()
    {
        GameObject root = Obj("Helpers");
        // Everything is added under an inactive root so all helpers wake together at the
        // activation below.
        root.SetActive(false);
        var fx = root.AddComponent<FXManager>();
        fx.effects = new List<GameObject> { Obj("Smoke", root), Obj("Stars", root) };

        var mask = new Material(Shader.Find("Mask")) { name = "HairMask" };
        var parts = Obj("Skeleton", root, typeof(MeshRenderer), typeof(SkeletonPartsRenderer)).GetComponent<SkeletonPartsRenderer>();
        parts.MeshRenderer.sharedMaterials = new[] { new Material(mask.shader) { name = "Hair" }, new Material(mask.shader) { name = "Body" } };
        Host.Wire(Host.Wire(root.AddComponent<MaterialSwapper>(), "m_MaskMaterials", new List<Material> { mask }), "m_MeshRenderer", new List<SkeletonPartsRenderer> { parts });

        var camera = Obj("Camera", root, typeof(Camera)).GetComponent<Camera>();
        var image = Obj("Image", root, typeof(RawImage)).GetComponent<RawImage>();
        Host.Wire(image.gameObject.AddComponent<CharacterRenderTextureHandler>(), "m_CharacterCamera", camera);
        var overlayRT = new RenderTexture(256, 256, 0);
        Host.Wire(root.AddComponent<RenderTextureResolutionHandler>(), "_OverlayTexture", overlayRT);
        var button = Obj("Button", root, typeof(BoxCollider), typeof(ColliderButtonInteraction)).GetComponent<BoxCollider>();
        root.SetActive(true);
        Host.Step();

        Assert.All(fx.effects, e => Assert.False(e.activeSelf));
        Assert.Same(fx.effects[1], FXManager.Instance.GetEffectByName("Stars"));
        Assert.Null(FXManager.Instance.GetEffectByName("Rainbow"));
        // An unknown name gives null and logs a warning naming it.
        Assert.True(Logged(LogType.Warning, "Could not find effect with name Rainbow"));
        // The Hair slot ends up with the mask material, while Body stays, as the instance that
        // reading materials creates.
        Assert.Equal(new[] { "HairMask", "Body (Instance)" }, parts.MeshRenderer.materials.Select(m => m.name));
        var rendered = (RenderTexture)image.texture;
        Assert.Same(rendered, camera.targetTexture);
        // The image and the camera share one 1920×1080 render texture with a 24-bit depth buffer,
        // and the overlay texture is resized to 1920×1080 too.
        Assert.Equal((1920, 1080, 24, 1920, 1080), (rendered.width, rendered.height, rendered.depth, overlayRT.width, overlayRT.height));
        Assert.True(button.isTrigger);

        var overlay = ScriptableObject.CreateInstance<Overlay>();
        (overlay.texture.value, overlay.opacity.value) = (overlayRT, 0.7f);
        var renderer = new OverlayRenderer();
        renderer.SetSettings(overlay);
        var context = new PostProcessRenderContext { source = "camera", destination = "screen" };
        renderer.Render(context);
        // Rendering must issue exactly one blit, from the context's source to its destination,
        // through the overlay shader with the texture and opacity as properties.
        var (source, destination, sheet, _) = context.command.blits.Single();
        Assert.Equal(("camera", "screen", "Hidden/Custom/Overlay"), (source, destination, sheet.shader.name));
        Assert.Equal(new object[] { overlayRT, 0.7f }, new[] { sheet.properties.values["_Overlay"], sheet.properties.values["_Opacity"] });
    }
}
