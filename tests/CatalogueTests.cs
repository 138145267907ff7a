/*
 * Drives the catalogue of other apps against a local game server. It covers the parental gate,
 * fetching previews and images, the detail view, and how ServerController sends requests and reads
 * replies and errors. Windows are assembled from plain GameObjects, with Host.Wire filling private
 * fields while the object is still inactive, so their setup only sees complete references. The
 * server answers on other threads, so every wait goes through Until, which steps frames and sleeps
 * until its condition holds or 5 s pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static ServerController;

public class CatalogueTests : GameTest
{
    /// <summary>Steps frames until done holds (the server answers on other threads), at most 5 s.</summary>
    static void Until(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        // Sleeps 2 ms between frames so the server threads can answer. The final assert fails the
        // test if time ran out.
        while (!done() && watch.ElapsedMilliseconds < 5000) { Host.Step(); Thread.Sleep(2); }
        Assert.True(done());
    }

    /// <summary>Starts the server stand-in and boots the game on it.</summary>
    static GameServer Boot()
    {
        var server = new GameServer();
        BootScene.Build(server.Url);
        // The main menu must be active before any window is built.
        Until(() => SceneManager.GetActiveScene().name == "Sc_Menu_Main");
        return server;
    }

    static T Ui<T>(string name, GameObject parent) where T : Component => Obj(name, parent).AddComponent<T>();

    /// <summary>A window (no animators) over its canvas group, built inactive.</summary>
    static T Window<T>(string name) where T : GUIFrameWindow
    {
        var go = Obj(name);
        go.SetActive(false);
        Obj("Content", go, typeof(RectTransform), typeof(CanvasGroup));
        return Host.Wire(go.AddComponent<T>(), "animators", new List<Animator>());
    }

    /// <summary>A child of a window's content or of another object.</summary>
    static T Part<T>(Component owner, string name)
    {
        // A window's parts live under its first child, Content. Any other component is searched
        // directly.
        Transform t = owner is GUIFrameWindow ? owner.transform.GetChild(0) : owner.transform;
        return t.Find(name).GetComponent<T>();
    }

    /// <summary>The catalogue window of app 1: fixed text, loading overlay, detail view, preview prefab.</summary>
    static GUIFrameWindowMetastore Store()
    {
        var store = Window<GUIFrameWindowMetastore>("MetaStore");
        // The loading overlay starts inactive. The first test waits for it to appear and then
        // vanish.
        GameObject content = store.transform.GetChild(0).gameObject, loading = Obj("Loading", content);
        loading.SetActive(false);
        Host.Wire(store, "_LoadingScreen", loading);
        Host.Wire(store, "_FixedTexts", new List<Text> { Ui<Text>("Headline", content) });
        Host.Wire(store, "_CurrentAppID", 1);
        Host.Wire(store, "_PreviewContainer", Obj("Previews", content).transform);

        var detail = Ui<MetaStoreDetailView>("DetailView", content);
        var d = detail.gameObject;
        foreach (string image in new[] { "_BackgroundImage", "_IconImage" }) Host.Wire(detail, image, Ui<Image>(image, d));
        foreach (string text in new[] { "_TitleText", "_DescriptionText" }) Host.Wire(detail, text, Ui<Text>(text, d));
        Host.Wire(detail, "_DownloadButton", Ui<Button>("Download", d));
        Host.Wire(detail, "_Container", Obj("Container", d));
        d.SetActive(false);
        Host.Wire(store, "_DetailView", detail);
        // Hide restores these lists: Intro becomes active again and the detail view inactive, as
        // the third test checks.
        Host.Wire(store, "m_ActiveObjects", new List<GameObject> { Obj("Intro", content) });
        Host.Wire(store, "m_InactiveObjects", new List<GameObject> { d });

        // The preview prefab is instantiated once per app under the Previews container.
        var prefab = Host.CreatePrefab("Preview");
        var preview = prefab.AddComponent<MetaStorePreview>();
        Host.Wire(preview, "_AppIcon", Ui<Image>("Icon", prefab));
        Host.Wire(preview, "_Title", Ui<Text>("Title", prefab));
        foreach (string button in new[] { "_MoreInfoButton", "_MoreInfoImageButton", "_DownloadButton" }) Host.Wire(preview, button, Ui<Button>(button, prefab));
        preview._ButtonTexts = new List<Text> { Ui<Text>("MoreInfo", prefab), Ui<Text>("Download", prefab) };
        Host.Wire(store, "_PreviewPrefab", prefab);
        store.gameObject.SetActive(true);
        return store;
    }

    /// <summary>The parental gate: equation, input with its animator, numpad of ten digits and delete.</summary>
    static GUIFrameWindowParentLock Gate(GUIFrameWindowMetastore store, out GUIFrameWindow parent)
    {
        parent = Window<GUIFrameWindow>("ParentWindow");
        parent.gameObject.SetActive(true);
        var gate = Window<GUIFrameWindowParentLock>("ParentLock");
        GameObject content = gate.transform.GetChild(0).gameObject, numpad = Obj("Numpad", content);
        gate.equation = Ui<Text>("Equation", content);
        gate.input = Ui<Text>("Input", content);
        gate.inputTextAnimator = gate.input.gameObject.AddComponent<Animator>();
        gate.numpadButtonsParent = numpad.transform;
        // Ten digit buttons carry their values 0 to 9. The delete key has its own controller.
        for (int i = 0; i < 10; i++) Obj("Digit" + i, numpad, typeof(Button)).AddComponent<NumpadValueButtonController>().value = i;
        Obj("Delete", numpad, typeof(Button), typeof(NumpadDeleteButtonController));
        gate.parentWindow = parent;
        gate.metaStoreWindow = store;
        gate.gameObject.SetActive(true);
        // One step lets the gate's start-up run before a test uses it.
        Host.Step();
        return gate;
    }

    static void Press(Component owner, string button) { Part<Button>(owner, button).onClick.Invoke(); }

    /// <summary>Presses numpad keys: digits, '&lt;' for delete.</summary>
    static void Type(GUIFrameWindowParentLock gate, string keys)
    {
        // Each key presses the matching button, so "1<" types 1 and then deletes it.
        foreach (char k in keys) Press(gate.numpadButtonsParent, k == '<' ? "Delete" : "Digit" + k);
    }

    static int Sum(GUIFrameWindowParentLock gate)
    {
        Assert.Matches(@"^\d\d \+ \d = \?$", gate.equation.text);
        // For an equation such as "12 + 3 = ?" the numbers are summed to give 15.
        return Regex.Matches(gate.equation.text, @"\d+").Sum(m => int.Parse(m.Value));
    }

    static MetaStorePreview[] Previews(Component store) => store.GetComponentsInChildren<MetaStorePreview>(true);

    [Fact]
    public void SolvedGateAfterShowMetaStoreAfterShowsTheOtherAppsInPositionOrder()
    {
        using GameServer server = Boot();
        var store = Store();
        var gate = Gate(store, out _);
        // The headline is filled from the server's translations, so waiting for it means the
        // catalogue's texts have arrived.
        Until(() => Part<Text>(store, "Headline").text == "More apps for you");

        gate.Show();
        gate.ShowMetaStoreAfter();
        // Because the store was asked for before the answer, solving the gate opens the store
        // instead of the parent window.
        Type(gate, Sum(gate).ToString());
        Assert.True(store.IsShown);
        var loading = Part<Transform>(store, "Loading").gameObject;
        Until(() => loading.activeSelf);
        Until(() => !loading.activeSelf);

        var previews = Previews(store);
        // Previews come out ordered by their position value.
        Assert.Equal(new[] { "Jungle Band", "Treasure Island", "Sea Stories" }, previews.Select(p => p.m_TitleText));
        Assert.All(previews, p => Assert.Equal(16, p.m_IconSprite.texture.width));
        Assert.Equal("More info", previews[0]._ButtonTexts[0].text);
        Press(previews[0], "_DownloadButton");
        // The preview's download button opens that app's Android store link.
        Assert.Equal(new[] { "https://apps.example/android/jungle-band" }, Host.OpenedURLs);
        NoErrors();
    }

    [Fact]
    public void GateOpensOnlyOnTheRightTwoDigitsAndSendsOneRequestUntilPassed()
    {
        using GameServer server = Boot();
        var gate = Gate(Store(), out GUIFrameWindow parent);
        int requests = 0;
        // Only replies to "clients" requests are counted.
        GameManager.Instance.ServerController.OnResponseReceivedEvent += r => requests += r.url == "clients" ? 1 : 0;
        int count(string trigger) => Host.TriggersSet(gate.inputTextAnimator).Count(t => t == trigger);

        // Before Show: one request, but Show drops the wish, so the answer opens the parent window.
        gate.ShowMetaStoreAfter();
        gate.ShowMetaStoreAfter();
        gate.input.text = "4";
        gate.Show();
        Assert.Equal("", gate.input.text);
        int sum = Sum(gate);
        Assert.InRange(sum, 11, 99);
        // sum % 89 + 11 always stays two digits and never equals the sum. For example, 40 gives
        // 51, and 95 gives 17.
        string wrong = (sum % 89 + 11).ToString();

        // A wrong two-digit answer sets WRONG, and so do a third digit and a delete down to one.
        Type(gate, wrong);
        Assert.Equal(1, count("WRONG"));
        // Input stops at five characters, so the 4 is dropped and sets no trigger. Each of the
        // three extra digits counts one change and one WRONG.
        Type(gate, "1234");
        Assert.Equal(wrong + "123", gate.input.text);
        Assert.Equal((5, 4), (count("CHANGED"), count("WRONG")));
        // Deleting down from five digits sets WRONG at four, three and two digits, the last still
        // being the wrong answer.
        Type(gate, "<<<");
        Assert.Equal(7, count("WRONG"));
        // Of the next three deletes, only the one that leaves a single digit sets WRONG.
        Type(gate, "<<<");
        Assert.Equal(8, count("WRONG"));
        Assert.False(parent.IsShown || gate.metaStoreWindow.IsShown);
        // Show had dropped the wish, so the right answer opens the parent window and not the
        // store.
        Type(gate, sum.ToString());
        Assert.True(parent.IsShown && !gate.metaStoreWindow.IsShown);

        // Still no second request; passing the gate with the wish set allows the next one.
        gate.ShowMetaStoreAfter();
        // Two deletes clear the previous answer before the sum is typed again.
        Type(gate, "<<" + sum);
        Assert.True(gate.metaStoreWindow.IsShown);
        // After the gate is passed with the wish set, a further call sends the second request. The
        // sleep and extra frames confirm that no third one follows.
        gate.ShowMetaStoreAfter();
        Until(() => requests == 2);
        Thread.Sleep(100);
        Host.Run(0.2f);
        Assert.Equal(2, requests);
    }

    [Fact]
    public void PreviewsOpenTheDetailViewAndTheStoreAndHideClearsThem()
    {
        // The language is set before boot, so the headline arrives in German.
        I2.Loc.LocalizationManager.CurrentLanguageCode = "de";
        using GameServer server = Boot();
        var store = Store();
        Until(() => Part<Text>(store, "Headline").text == "Mehr Apps für dich");
        MetaStoreData App(int id, int position, string icon, string google = "") => new MetaStoreData
        {
            id = id, position = position, title = "App" + id, description = "About " + id, url_google = google,
            bg_image = server.Url + "/images/band_bg.png", icon = server.Url + "/images/" + icon
        };
        store.Show();
        // The two id 1 entries are left out, and the other two are shown ordered by position.
        // App6's icon fails with 404, which is logged, and its sprite stays null.
        store.LoadMetaStoreImages(new[] { App(1, 0, "band_icon.png"), App(1, 0, "band_icon.png"), App(5, 2, "sea_icon.png", "https://apps.example/5"), App(6, 1, "missing.png") });
        Until(() => Previews(store).Length == 2 && !Part<Transform>(store, "Loading").gameObject.activeSelf);

        var previews = Previews(store);
        Assert.Equal(new[] { "App6", "App5" }, previews.Select(p => p.m_TitleText));
        Assert.Null(previews[0].m_IconSprite);
        Assert.True(Logged(LogType.Error, "404 Not Found"));
        Assert.Equal("Mehr Infos", previews[1]._ButtonTexts[0].text);
        // App6 has no store link, so its download button opens nothing.
        Press(previews[0], "_DownloadButton");
        Assert.Empty(Host.OpenedURLs);

        // The detail view opens at once, and its container appears only after its images have
        // loaded.
        Press(previews[1], "_MoreInfoImageButton");
        var detail = Part<MetaStoreDetailView>(store, "DetailView");
        var container = Part<Transform>(detail, "Container").gameObject;
        Assert.True(detail.gameObject.activeSelf && !container.activeSelf);
        Until(() => container.activeSelf);
        Assert.Equal(("App5", "About 5"), (Part<Text>(detail, "_TitleText").text, Part<Text>(detail, "_DescriptionText").text));
        Assert.Equal((64, 16), (Part<Image>(detail, "_BackgroundImage").sprite.texture.width, Part<Image>(detail, "_IconImage").sprite.texture.height));
        Press(detail, "Download");
        Assert.Equal(new[] { "https://apps.example/5" }, Host.OpenedURLs);

        var intro = Part<Transform>(store, "Intro").gameObject;
        intro.SetActive(false);
        store.Hide();
        // Destroyed previews vanish only at the end of the frame, hence the step.
        Host.Step();
        Assert.True(intro.activeSelf && !detail.gameObject.activeSelf);
        Assert.Empty(Previews(store));
    }

    [Fact]
    public void FailedRequestsLogAndCallOnlyTheNegativeAction()
    {
        using (GameServer server = Boot())
        {
            var failed = new List<string>();
            bool succeeded = false;
            // Each path ends in a failed reply. Typed and untyped requests alike call only their
            // negative action.
            foreach (string url in new[] { "nothing", "login", "score", "crash", "empty" })
                new ServerRequest<Translation[]>(url) { positiveAction = t => succeeded = true, negativeAction = r => failed.Add(url) }.Send();
            new ServerRequest("empty") { positiveAction = () => succeeded = true, negativeAction = r => failed.Add("") }.Send();
            Until(() => failed.Count == 6);
            Assert.False(succeeded);
            string api = server.Url + "/api/";
            Assert.True(Logged(LogType.Error, "Request to " + api + "nothing has following unhandled WWW error code: 404"));
            foreach (string log in new[] { "401: Unauthorized User for " + api + "login", "422: Unprocessable Entity for " + api + "score", "500: Server Error " + api + "crash", "Server request to login was not successful" })
                Assert.True(Logged(LogType.Warning, log), log);
        }

        // Server down: the catalogue's translations and its apps both end in the offline message.
        GameManager.Instance.ServerController.serverURI = "http://127.0.0.1:9";
        var gate = Gate(Store(), out _);
        gate.Show();
        gate.ShowMetaStoreAfter();
        Until(() => Host.Logs.Count(l => l.message == "The meta store is currently offline :(") == 2);
        Assert.True(Logged(LogType.Error, "No errorcode found."));
        Assert.Empty(Previews(gate.metaStoreWindow));
    }

    [Fact]
    public void RepliesAreNarrowedBySubkeyAndTheServersErrorsAreRead()
    {
        using (GameServer server = Boot())
        {
            var responses = new List<ServerResponse>();
            GameManager.Instance.ServerController.OnResponseReceivedEvent += responses.Add;
            int level = 0;
            // The subkey narrows the reply to the value at that path, and it is deserialized as an
            // int.
            new ServerRequest<int>("profile") { subkey = "profile/player/level", fakePost = true, positiveAction = l => level = l }.Send();
            Until(() => level == 3);
            string narrowed = null;
            // For this path the narrowed dataResponse is empty.
            new ServerRequest("profile") { subkey = "profile/friends/name", positiveAction = () => narrowed = responses.Last().dataResponse }.Send();
            Until(() => narrowed == "");

            var failed = new ServerRequest("login");
            failed.Send();
            Until(() => Logged(LogType.Log, "Could not fetch data from request"));
            var response = responses.Last();
            // A reply with no errors list reads as UNEXPECTED ERROR. With a list, the error texts
            // are joined by new lines.
            Assert.Equal("UNEXPECTED ERROR", GetErrorStringFromResponse(response));
            response.rawData = "{'errors': [{'error_title': 'Login', 'error_id': '7', 'error_text': 'Wrong'}, {'error_text': 'Again'}]}";
            Assert.Equal("Wrong" + Environment.NewLine + "Again", GetErrorStringFromResponse(response));
            // The negative action logs the first error's title, ID and text.
            failed.negativeAction(response);
            Assert.True(Logged(LogType.Warning, "Server Response Error Login with ID 7: Wrong"));
        }

        // Empty input gives an empty string. A null value or a missing key gives null, and an
        // array at the root throws.
        Assert.Equal("", GetJSONChild("", "a"));
        Assert.Null(GetJSONChild("{'a': null}", "a") ?? GetJSONChild("{'a': 1}", "b"));
        Assert.ThrowsAny<Exception>(() => GetJSONChild("[1]", "a"));
        // Deserializing gives null for null input or a missing key, and throws with a message
        // naming the key and the data.
        Assert.Null(DeserializeData<Translation>(null) ?? DeserializeData<Translation>("{'b': 1}", "a"));
        Assert.Equal("Could not deserialize a on [1]", Assert.ThrowsAny<Exception>(() => DeserializeData<Translation>("[1]", "a")).Message);
        // Slashes in the path become triple underscores.
        Assert.Equal("images___apps___icon.png", URLToAsset("images/apps/icon.png"));
    }
}
