using System;
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using Shapes2D;
using Spine.Unity.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

public class SceneryTests : GameTest
{
    /// <summary>The booted game in its main menu, with a camera, input and an event system beside it.</summary>
    static AudioSource Booted()
    {
        BootScene.Build("http://127.0.0.1:9");
        while (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Sc_Menu_Main") Host.Step();
        BootScene.MainCamera();
        Obj("LeanTouch", null, typeof(LeanTouch));
        Obj("EventSystem", null, typeof(EventSystem));
        AudioManager audio = GameManager.Instance.AudioManager;
        audio.m_TreeTap.Add(BootScene.Clip("TreeTap"));
        audio.m_LightsTap.Add(BootScene.Clip("LightsTap"));
        return audio.transform.Find("m_OneShotSFXSource").GetComponent<AudioSource>();
    }

    /// <summary>A tappable piece of scenery: a box collider on its layer, an animator, its controller.</summary>
    static Animator Tappable(string name, string layer, Vector3 position, Type controller = null, string trigger = null)
    {
        GameObject go = Obj(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>();
        Animator animator = go.AddComponent<Animator>();
        if (controller != null) go.AddComponent(controller);
        if (trigger != null) go.GetComponent<DummySpotsController>().TriggerName = trigger;
        go.SetActive(true);
        return animator;
    }

    static ParticleSystem Torch(Vector3 position)
    {
        Animator torch = Tappable("Torch", "Lights", position, typeof(TorchController));
        return Obj("Flame", torch.gameObject, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
    }

    [Fact]
    public void TappedSceneryAnimatesAndPlaysItsSound()
    {
        AudioSource oneShots = Booted();
        Animator tree = Tappable("Tree", "Trees", new Vector3(-3f, 0f, 0f), typeof(TreeController));
        ParticleSystem flame = Torch(Vector3.zero);
        Animator spot = Tappable("Barrel", "HidingSpot", new Vector3(3f, 0f, 0f), typeof(DummySpotsController), "wobble");
        AnimatorStateInfo idle = tree.GetCurrentAnimatorStateInfo(0);
        Assert.True(idle.IsName("tree_idle"));
        Assert.InRange(idle.normalizedTime, 0.01f, 1f);

        Tap(ScreenOf(tree.transform.position));
        Tap(ScreenOf(Vector3.zero));
        Tap(ScreenOf(spot.transform.position));

        Assert.Equal(new[] { "tree_tap" }, Host.TriggersSet(tree));
        Assert.Equal(new[] { "TAP" }, Host.TriggersSet(flame.GetComponentInParent<Animator>()));
        Assert.True(flame.isPlaying);
        Assert.Equal(new[] { "wobble" }, Host.TriggersSet(spot));

        UnityEngine.Object.Destroy(flame.transform.parent.gameObject);
        Animator lights = Tappable("PartyLights", "Lights", Vector3.zero, typeof(PartyLightController));
        Tap(ScreenOf(Vector3.zero));
        Assert.Equal(new[] { "partylights_tap" }, Host.TriggersSet(lights));
        Assert.Equal(new[] { "TreeTap", "LightsTap" }, oneShots.oneShots.Select(s => s.clip.name));
        NoErrors();
    }

    [Fact]
    public void TapsOverUIOnAnotherLayerOrBehindAnotherColliderDoNothing()
    {
        Booted();
        ParticleSystem flame = Torch(Vector3.zero);
        Animator spot = Tappable("Barrel", "HidingSpot", new Vector3(3f, 0f, 0f), typeof(DummySpotsController), "wobble");
        Animator tree = Tappable("Tree", "Trees", new Vector3(-3f, 0f, 0f), typeof(TreeController));
        Animator rock = Tappable("Rock", "Default", new Vector3(-3f, 0f, -1f));

        Tap(ScreenOf(Vector3.zero), true);
        Tap(ScreenOf(spot.transform.position), true);
        Tap(ScreenOf(tree.transform.position));

        Assert.Empty(Host.TriggersSet(flame.GetComponentInParent<Animator>()));
        Assert.False(flame.isPlaying);
        Assert.Empty(Host.TriggersSet(spot));
        Assert.Empty(Host.TriggersSet(tree));
        Assert.Empty(Host.TriggersSet(rock));
        NoErrors();
    }

    /// <summary>Hills as a parallax strip of two sprites, 4 and 6 units wide, following the target.</summary>
    static SpriteRenderer[] Hills(Transform target, float offset)
    {
        GameObject hills = Obj("Hills");
        hills.SetActive(false);
        SpriteCycleParallax parallax = hills.AddComponent<SpriteCycleParallax>();
        parallax.target = target;
        parallax.factor = new Vector2(0.5f, 0.2f);
        SpriteCycle cycle = hills.GetComponent<SpriteCycle>();
        cycle.offset = offset;
        foreach (int width in new[] { 400, 600 })
        {
            SpriteRenderer sprite = Obj("Hill" + width, hills, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            sprite.sprite = Sprite.Create(new Texture2D(width, 100), new Rect(0, 0, width, 100), new Vector2(0.5f, 0.5f));
            cycle.spriteRenderers.Add(sprite);
        }
        hills.SetActive(true);
        return cycle.spriteRenderers.ToArray();
    }

    static Shape Banner(Vector3 scale)
    {
        GameObject go = Obj("Banner");
        go.SetActive(false);
        go.transform.localScale = scale;
        go.AddComponent<Banner>();
        go.SetActive(true);
        return go.GetComponent<Shape>();
    }

    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual); }

    static float[] Xs(SpriteRenderer[] sprites) { return sprites.Select(s => (float)Math.Round(s.transform.localPosition.x, 3)).ToArray(); }

    [Fact]
    public void StripsScrollWithTheirTargetFollowersKeepTheirOffsetAndTheBannerShapesItsPath()
    {
        Transform camera = Obj("Camera").transform;
        SpriteRenderer[] hills = Hills(camera, 0.1f);
        Follow shadow = Obj("Shadow", null, typeof(Follow)).GetComponent<Follow>();
        shadow.target = camera;
        shadow.offset = new Vector3(1f, -2f, 0f);
        Shape banner = Banner(new Vector3(4f, 2f, 1f));

        camera.position = new Vector3(6f, 10f, 0f);
        Host.Step();

        Assert.Equal(new[] { 2f, 6f }, Xs(hills));
        Assert.Equal(2f, hills[0].transform.parent.localPosition.y, 3);
        Assert.Equal(new Vector3(7f, 8f, 0f), shadow.transform.position);
        Assert.Equal(ShapeType.Path, banner.settings.shapeType);
        PathSegment[] path = banner.settings.pathSegments;
        Assert.Equal(6, path.Length);
        Near(new Vector3(-0.4875f, -0.375f), path[0].p0);
        Near(new Vector3(0.24375f, 0.575f), path[2].p1);
        Near(new Vector3(0.4875f, -0.375f), path[3].p2);
    }

    [Fact]
    public void StripsWrapAtBothEndsAndTheBannerIsRebuiltOnlyOnAChange()
    {
        Transform camera = Obj("Camera").transform;
        SpriteRenderer[] hills = Hills(camera, 0.1f);
        camera.position = new Vector3(16f, 0f, 0f);
        Host.Step();
        Assert.Equal(new[] { 7f, 1f }, Xs(hills));
        camera.position = new Vector3(-10f, 0f, 0f);
        Host.Step();
        Assert.Equal(new[] { 4f, -2f }, Xs(hills));

        Shape banner = Banner(new Vector3(4f, 2f, 1f));
        PathSegment[] path = banner.settings.pathSegments;
        Host.Step();
        Assert.Same(path, banner.settings.pathSegments);
        banner.settings.pathThickness = 0.3f;
        Host.Step();
        Assert.NotSame(path, path = banner.settings.pathSegments);
        Assert.Equal(-0.325f, path[0].p0.y, 4);
        banner.GetComponent<Banner>().curviness = -0.2f;
        Host.Step();
        Assert.NotSame(path, path = banner.settings.pathSegments);
        banner.transform.localScale = new Vector3(2f, 2f, 1f);
        Host.Step();
        Assert.NotSame(path, banner.settings.pathSegments);
    }

    [Fact]
    public void TheHorizontalAxisTurnsTheCharacterAndSetsItsSpeedAndZeroKeepsItsFacing()
    {
        GameObject pirate = Obj("Pirate", null, typeof(Animator), typeof(CharacterMotion));
        Animator animator = pirate.GetComponent<Animator>();

        foreach ((float axis, float facing) in new[] { (-0.5f, 180f), (0f, 180f), (1f, 0f), (0f, 0f) })
        {
            Host.SetAxis("Horizontal", axis);
            Host.Step();
            Assert.Equal(facing, pirate.transform.localEulerAngles.y, 3);
            Assert.Equal(Math.Abs(axis), animator.GetFloat("Forward"));
        }
    }

    /// <summary>A state behaviour of the named class (some are internal to the game), fields wired as the controller asset holds them.</summary>
    static StateMachineBehaviour State(string type, params (string field, object value)[] fields)
    {
        var state = (StateMachineBehaviour)ScriptableObject.CreateInstance(Type.GetType(type + ", Assembly-CSharp"));
        foreach (var (field, value) in fields) Host.Wire(state, field, value);
        return state;
    }

    static Animator Animated(string name)
    {
        Animator animator = Obj(name, null, typeof(Animator)).GetComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Idle", 2f));
        animator.Play("Idle");
        return animator;
    }

    /// <summary>The animator's part while the state runs: an update each frame.</summary>
    static void Update(StateMachineBehaviour state, Animator animator, float seconds)
    {
        for (float t = 0; t < seconds - 0.001f; t += 0.1f)
        {
            Host.Step(0.1f);
            state.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        }
    }

    static void Enter(StateMachineBehaviour state, Animator animator) { state.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0); }

    /// <summary>A sparkle effect prefab and the state that spawns it under the anchor halfway through the state.</summary>
    static StateMachineBehaviour Sparkles(out GameObject anchor)
    {
        GameObject prefab = Host.CreatePrefab("Sparkles");
        Obj("Particles", prefab, typeof(ParticleSystem));
        anchor = Obj("Hand");
        anchor.transform.position = new Vector3(2f, 1f, 0f);
        return State("ParticleTimingBehaviour", ("particleEffect", prefab), ("anchorName", "Hand"), ("normalizedDelay", 0.5f));
    }

    [Fact]
    public void StateBehavioursSetTheAnimatorAsTheStateRuns()
    {
        Animator animator = Animated("Pirate");
        StateMachineBehaviour stagger = State("StaggerAnimationBehaviour", ("staggerDuration", 0.5f), ("resetOn", "restagger"));
        Enter(stagger, animator);
        Assert.InRange(animator.speed, 0.5f, 1.5f);
        Assert.NotEqual(1f, animator.speed);
        Update(stagger, animator, 0.6f);
        Assert.Equal(1f, animator.speed);

        StateMachineBehaviour random = State("RandomTransitionBehaviour", ("RandomTrigger", "variant"), ("NumberOfTransitions", 3));
        var seen = new HashSet<int>();
        for (int i = 0; i < 30; i++) { Enter(random, animator); seen.Add(animator.GetInteger("variant")); }
        Assert.Equal(new[] { 0, 1, 2 }, seen.OrderBy(v => v));

        Enter(State("AnimatorParameterBehaviour",
            ("m_Float", new List<MyFloatParameter> { new MyFloatParameter { name = "height", value = 2.5f } }),
            ("m_Integer", new List<MyIntegerParameter> { new MyIntegerParameter { name = "mood", value = 3 } }),
            ("m_Boolean", new List<MyBooleanParameter> { new MyBooleanParameter { name = "happy", value = true } }),
            ("m_Trigger", new List<string> { "wave" })), animator);
        Assert.Equal((2.5f, 3, true), (animator.GetFloat("height"), animator.GetInteger("mood"), animator.GetBool("happy")));
        Assert.Equal(new[] { "wave" }, Host.TriggersSet(animator));

        StateMachineBehaviour sparkles = Sparkles(out GameObject hand);
        Enter(sparkles, animator);
        Transform spawned = hand.transform.GetChild(0);
        ParticleSystem particles = spawned.GetComponentInChildren<ParticleSystem>();
        Assert.Equal(hand.transform.position, spawned.position);
        Update(sparkles, animator, 0.9f);
        Assert.False(particles.isPlaying);
        Update(sparkles, animator, 0.2f);
        Assert.True(particles.isPlaying);

        Animator other = Animated("Parrot");
        AnimationDebugger debugger = Obj("Debugger", null, typeof(AnimationDebugger)).GetComponent<AnimationDebugger>();
        Host.Wire(debugger, "_Animators", new List<Animator> { animator, other });
        Host.Wire(debugger, "_Trigger", new TriggerAnim { m_AnimHandle = "jump" });
        Host.Wire(debugger, "_Float", new FloatAnim { m_AnimHandle = "height", m_Value = 4f });
        debugger.Trigger();
        debugger.Float();
        Assert.All(new[] { animator, other }, a => Assert.Equal(("jump", 4f), (Host.TriggersSet(a).Last(), a.GetFloat("height"))));
    }

    [Fact]
    public void StaggerReappliesOnlyOnItsBoolEmptyParameterNamesAreSkippedAndParticlesSpawnOnce()
    {
        Animator animator = Animated("Pirate");
        StateMachineBehaviour stagger = State("StaggerAnimationBehaviour", ("staggerDuration", 5f), ("resetOn", "restagger"));
        Enter(stagger, animator);
        float staggered = animator.speed;
        stagger.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        Assert.Equal(1f, animator.speed);
        Enter(stagger, animator);
        Assert.Equal(1f, animator.speed);
        animator.SetBool("restagger", true);
        Enter(stagger, animator);
        Assert.NotEqual(1f, animator.speed);
        Assert.NotEqual(staggered, animator.speed);
        Assert.False(animator.GetBool("restagger"));

        Enter(State("AnimatorParameterBehaviour",
            ("m_Float", new List<MyFloatParameter> { new MyFloatParameter { name = "", value = 9f } }),
            ("m_Integer", new List<MyIntegerParameter> { new MyIntegerParameter { name = "", value = 9 } }),
            ("m_Boolean", new List<MyBooleanParameter> { new MyBooleanParameter { name = "", value = true } }),
            ("m_Trigger", new List<string> { "", "wave", "wave" })), animator);
        Assert.Equal((0f, 0, false), (animator.GetFloat(""), animator.GetInteger(""), animator.GetBool("")));
        Assert.Equal(new[] { "wave", "wave" }, Host.TriggersSet(animator));

        StateMachineBehaviour sparkles = Sparkles(out GameObject hand);
        for (int i = 0; i < 2; i++)
        {
            Enter(sparkles, animator);
            sparkles.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        }
        Assert.Equal(1, hand.transform.childCount);
        Assert.Equal(2, hand.GetComponentInChildren<ParticleSystem>().emitted);
    }

    [Fact]
    public void HelpersPrepareEffectsMaterialsTexturesCollidersAndTheOverlay()
    {
        Host.SetScreen(1280, 720);
        GameObject root = Obj("Helpers");
        root.SetActive(false);
        FXManager fx = root.AddComponent<FXManager>();
        fx.effects = new List<GameObject> { Obj("Smoke", root), Obj("Stars", root) };

        var mask = new Material(Shader.Find("Spine/Mask")) { name = "HairMask" };
        MeshRenderer mesh = Obj("Skeleton", root, typeof(MeshRenderer), typeof(SkeletonPartsRenderer)).GetComponent<MeshRenderer>();
        mesh.sharedMaterials = new[] { new Material(Shader.Find("Spine/Skeleton")) { name = "Hair" }, new Material(Shader.Find("Spine/Skeleton")) { name = "Body" } };
        MaterialSwapper swapper = root.AddComponent<MaterialSwapper>();
        Host.Wire(swapper, "m_MaskMaterials", new List<Material> { mask });
        Host.Wire(swapper, "m_MeshRenderer", new List<SkeletonPartsRenderer> { mesh.GetComponent<SkeletonPartsRenderer>() });

        Camera characterCamera = Obj("CharacterCamera", root, typeof(Camera)).GetComponent<Camera>();
        RawImage image = Obj("CharacterImage", root, typeof(RawImage)).GetComponent<RawImage>();
        Host.Wire(image.gameObject.AddComponent<CharacterRenderTextureHandler>(), "m_CharacterCamera", characterCamera);
        var overlayTexture = new RenderTexture(256, 256, 0);
        Host.Wire(root.AddComponent<RenderTextureResolutionHandler>(), "_OverlayTexture", overlayTexture);
        BoxCollider button = Obj("Button", root, typeof(BoxCollider), typeof(ColliderButtonInteraction)).GetComponent<BoxCollider>();
        root.SetActive(true);
        Host.Step();

        Assert.All(fx.effects, e => Assert.False(e.activeSelf));
        Assert.Same(fx.effects[1], FXManager.Instance.GetEffectByName("Stars"));
        Assert.Equal(new[] { "HairMask", "Body (Instance)" }, mesh.materials.Select(m => m.name));
        Assert.Same(mask, mesh.materials[0]);
        var rendered = (RenderTexture)image.texture;
        Assert.Same(rendered, characterCamera.targetTexture);
        Assert.Equal((1280, 720, 24), (rendered.width, rendered.height, rendered.depth));
        Assert.Equal((1280, 720), (overlayTexture.width, overlayTexture.height));
        Assert.True(button.isTrigger);

        Overlay overlay = ScriptableObject.CreateInstance<Overlay>();
        overlay.texture.value = overlayTexture;
        overlay.opacity.value = 0.7f;
        var renderer = new OverlayRenderer();
        renderer.SetSettings(overlay);
        var context = new PostProcessRenderContext { source = "camera", destination = "screen" };
        renderer.Render(context);
        var blit = context.command.blits.Single();
        Assert.Equal(("camera", "screen", "Hidden/Custom/Overlay", 0), (blit.source, blit.destination, blit.sheet.shader.name, blit.pass));
        Assert.Same(overlayTexture, blit.sheet.properties.values["_Overlay"]);
        Assert.Equal(0.7f, blit.sheet.properties.values["_Opacity"]);
    }

    [Fact]
    public void AnUnknownEffectNameWarnsAndGivesNull()
    {
        GameObject go = Obj("FX");
        go.SetActive(false);
        go.AddComponent<FXManager>().effects = new List<GameObject>();
        go.SetActive(true);
        Assert.Null(FXManager.Instance.GetEffectByName("Rainbow"));
        Assert.True(Logged(LogType.Warning, "Could not find effect with name Rainbow"));
    }
}
