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

public class CatalogueTests : GameTest
{
    /// <summary>Steps frames until done holds (the server answers on other threads), at most 5 s.</summary>
    static void Until(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < 5000) { Host.Step(); Thread.Sleep(2); }
        Assert.True(done(), string.Join("\n", Host.Logs.Select(l => l.type + ": " + l.message)));
    }

    static void Boot(string url)
    {
        BootScene.Build(url);
        Until(() => SceneManager.GetActiveScene().name == "Sc_Menu_Main");
    }

    static T Ui<T>(string name, GameObject parent) where T : Component { return Obj(name, parent).AddComponent<T>(); }

    /// <summary>A window as the menu holds it: the frame (no animators) over its canvas group, built inactive.</summary>
    static T Window<T>(string name) where T : GUIFrameWindow
    {
        GameObject go = Obj(name);
        go.SetActive(false);
        T window = Host.Wire(go.AddComponent<T>(), "animators", new List<Animator>());
        Obj("Content", go, typeof(RectTransform), typeof(CanvasGroup));
        return window;
    }

    static GameObject Content(Component window) { return window.transform.GetChild(0).gameObject; }

    static GameObject Part(Component window, string name) { return window.transform.GetChild(0).Find(name).gameObject; }

    /// <summary>The catalogue window (current app id 1) with its fixed texts, loading overlay, detail view and preview prefab.</summary>
    static GUIFrameWindowMetastore Store()
    {
        GUIFrameWindowMetastore store = Window<GUIFrameWindowMetastore>("MetaStore");
        GameObject content = Content(store);
        Host.Wire(store, "_FixedTexts", new List<Text> { Ui<Text>("Headline", content), Ui<Text>("Offline", content) });
        Host.Wire(store, "_CurrentAppID", 1);
        Host.Wire(store, "_PreviewContainer", Obj("Previews", content).transform);
        GameObject loading = Obj("Loading", content);
        loading.SetActive(false);
        Host.Wire(store, "_LoadingScreen", loading);

        MetaStoreDetailView detail = Ui<MetaStoreDetailView>("DetailView", content);
        foreach (string image in new[] { "_BackgroundImage", "_IconImage" }) Host.Wire(detail, image, Ui<Image>(image, detail.gameObject));
        foreach (string text in new[] { "_TitleText", "_DescriptionText" }) Host.Wire(detail, text, Ui<Text>(text, detail.gameObject));
        Host.Wire(detail, "_DownloadButton", Ui<Button>("Download", detail.gameObject));
        Host.Wire(detail, "_Container", Obj("Container", detail.gameObject));
        detail.gameObject.SetActive(false);
        Host.Wire(store, "_DetailView", detail);
        Host.Wire(store, "m_ActiveObjects", new List<GameObject> { Obj("Intro", content) });
        Host.Wire(store, "m_InactiveObjects", new List<GameObject> { detail.gameObject });

        GameObject prefab = Host.CreatePrefab("Preview");
        MetaStorePreview preview = prefab.AddComponent<MetaStorePreview>();
        Host.Wire(preview, "_AppIcon", Ui<Image>("Icon", prefab));
        Host.Wire(preview, "_Title", Ui<Text>("Title", prefab));
        foreach (string button in new[] { "_MoreInfoButton", "_MoreInfoImageButton", "_DownloadButton" }) Host.Wire(preview, button, Ui<Button>(button, prefab));
        preview._ButtonTexts = new List<Text> { Ui<Text>("MoreInfo", prefab), Ui<Text>("Download", prefab) };
        Host.Wire(store, "_PreviewPrefab", prefab);
        store.gameObject.SetActive(true);
        return store;
    }

    /// <summary>The parental gate: equation, input with its animator, a numpad of ten digits and delete.</summary>
    static GUIFrameWindowParentLock Gate(GUIFrameWindowMetastore store, out GUIFrameWindow parent)
    {
        parent = Window<GUIFrameWindow>("ParentWindow");
        parent.gameObject.SetActive(true);
        GUIFrameWindowParentLock gate = Window<GUIFrameWindowParentLock>("ParentLock");
        GameObject content = Content(gate);
        gate.equation = Ui<Text>("Equation", content);
        gate.input = Ui<Text>("Input", content);
        gate.inputTextAnimator = gate.input.gameObject.AddComponent<Animator>();
        GameObject numpad = Obj("Numpad", content);
        gate.numpadButtonsParent = numpad.transform;
        for (int i = 0; i < 10; i++) Obj("Digit" + i, numpad, typeof(Button)).AddComponent<NumpadValueButtonController>().value = i;
        Obj("Delete", numpad, typeof(Button), typeof(NumpadDeleteButtonController));
        gate.parentWindow = parent;
        gate.metaStoreWindow = store;
        gate.gameObject.SetActive(true);
        Host.Step();
        return gate;
    }

    static void Type(GUIFrameWindowParentLock gate, string digits)
    {
        foreach (char d in digits)
            gate.numpadButtonsParent.GetComponentsInChildren<NumpadValueButtonController>().First(b => b.value == d - '0').GetComponent<Button>().onClick.Invoke();
    }

    static void Delete(GUIFrameWindowParentLock gate, int times = 1)
    {
        for (int i = 0; i < times; i++) gate.numpadButtonsParent.GetComponentInChildren<NumpadDeleteButtonController>().GetComponent<Button>().onClick.Invoke();
    }

    static int Sum(GUIFrameWindowParentLock gate)
    {
        Match m = Regex.Match(gate.equation.text, @"^(\d+) \+ (\d) = \?$");
        Assert.True(m.Success, gate.equation.text);
        return int.Parse(m.Groups[1].Value) + int.Parse(m.Groups[2].Value);
    }

    static MetaStorePreview[] Previews(GUIFrameWindowMetastore store)
    {
        return Part(store, "Previews").transform.GetComponentsInChildren<MetaStorePreview>();
    }

    static void Press(Component owner, string button) { owner.transform.Find(button).GetComponent<Button>().onClick.Invoke(); }

    [Fact]
    public void SolvingTheGateAfterShowMetaStoreAfterShowsTheCatalogueWithoutTheCurrentAppInPositionOrder()
    {
        using (var server = new GameServer())
        {
            Boot(server.Url);
            GUIFrameWindowMetastore store = Store();
            GUIFrameWindowParentLock gate = Gate(store, out _);
            Text headline = Part(store, "Headline").transform.GetComponent<Text>();
            Until(() => headline.text == "More apps for you");

            gate.Show();
            gate.ShowMetaStoreAfter();
            Type(gate, Sum(gate).ToString());
            Assert.True(store.IsShown);
            GameObject loading = Part(store, "Loading");
            Until(() => loading.activeSelf);
            Until(() => !loading.activeSelf);

            MetaStorePreview[] previews = Previews(store);
            Assert.Equal(new[] { "Jungle Band", "Treasure Island", "Sea Stories" }, previews.Select(p => p.m_TitleText));
            Assert.All(previews, p => Assert.Equal(16, p.m_IconSprite.texture.width));
            Assert.Equal(new[] { "More info", "Download" }, previews[0]._ButtonTexts.Select(t => t.text));
            Press(previews[0], "_DownloadButton");
            Assert.Equal(new[] { "https://apps.example/android/jungle-band" }, Host.OpenedURLs);
            NoErrors();
        }
    }

    [Fact]
    public void GateJudgesOnlyTwoDigitInputAndSendsOneRequestUntilPassed()
    {
        using (var server = new GameServer())
        {
            Boot(server.Url);
            GUIFrameWindowParentLock gate = Gate(Store(), out GUIFrameWindow parent);
            int requests = 0;
            GameManager.Instance.ServerController.OnResponseReceivedEvent += r => requests += r.url == "clients" ? 1 : 0;
            int wrongs() => Host.TriggersSet(gate.inputTextAnimator).Count(t => t == "WRONG");

            // Pressed before Show: one request, but Show drops the wish, so the right answer opens the parent window.
            gate.ShowMetaStoreAfter();
            gate.ShowMetaStoreAfter();
            gate.input.text = "4";
            gate.Show();
            Assert.Equal("", gate.input.text);
            int sum = Sum(gate);
            Assert.InRange(sum, 11, 99);
            string wrong = (sum % 89 + 11).ToString();

            Type(gate, wrong);
            Assert.Equal(1, wrongs());
            Type(gate, "1234");
            Assert.Equal(wrong + "123", gate.input.text);
            Assert.Equal(5, Host.TriggersSet(gate.inputTextAnimator).Count(t => t == "CHANGED"));
            Assert.Equal(4, wrongs());
            Delete(gate, 3);
            Assert.Equal(7, wrongs());
            Delete(gate, 3);
            Assert.Equal(8, wrongs());
            Assert.False(parent.IsShown || gate.metaStoreWindow.IsShown);
            Type(gate, sum.ToString());
            Assert.True(parent.IsShown);
            Assert.False(gate.metaStoreWindow.IsShown);

            // Still no second request; passing the gate with the wish set allows the next one.
            gate.ShowMetaStoreAfter();
            Delete(gate, 2);
            Type(gate, sum.ToString());
            Assert.True(gate.metaStoreWindow.IsShown);
            gate.ShowMetaStoreAfter();
            Until(() => requests == 2);
            Thread.Sleep(100);
            Host.Run(0.2f);
            Assert.Equal(2, requests);
        }
    }

    [Fact]
    public void PreviewsOpenTheDetailViewAndTheStoreAndHideClearsThem()
    {
        using (var server = new GameServer())
        {
            I2.Loc.LocalizationManager.CurrentLanguageCode = "de";
            Boot(server.Url);
            GUIFrameWindowMetastore store = Store();
            Text headline = Part(store, "Headline").transform.GetComponent<Text>();
            Until(() => headline.text == "Mehr Apps für dich");
            MetaStoreData App(int id, int position, string icon, string google = "") => new MetaStoreData
            {
                id = id, position = position, title = "App" + id, description = "About " + id, url_google = google,
                bg_image = server.Url + "/images/band_bg.png", icon = server.Url + "/images/" + icon
            };
            store.Show();
            store.LoadMetaStoreImages(new[] { App(1, 0, "band_icon.png"), App(1, 0, "band_icon.png"), App(5, 2, "sea_icon.png", "https://apps.example/5"), App(6, 1, "missing.png") });
            Until(() => Previews(store).Length == 2 && !Part(store, "Loading").activeSelf);

            MetaStorePreview[] previews = Previews(store);
            Assert.Equal(new[] { "App6", "App5" }, previews.Select(p => p.m_TitleText));
            Assert.Null(previews[0].m_IconSprite);
            Assert.True(Logged(LogType.Error, "404 Not Found"));
            Assert.Equal("Mehr Infos", previews[1]._ButtonTexts[0].text);
            Press(previews[0], "_DownloadButton");
            Assert.Empty(Host.OpenedURLs);

            Press(previews[1], "_MoreInfoImageButton");
            MetaStoreDetailView detail = Part(store, "DetailView").transform.GetComponent<MetaStoreDetailView>();
            GameObject container = detail.transform.Find("Container").gameObject;
            Assert.True(detail.gameObject.activeSelf && !container.activeSelf);
            Until(() => container.activeSelf);
            Assert.Equal(new[] { "App5", "About 5" }, new[] { "_TitleText", "_DescriptionText" }.Select(t => detail.transform.Find(t).GetComponent<Text>().text));
            Assert.Equal(64, detail.transform.Find("_BackgroundImage").GetComponent<Image>().sprite.texture.width);
            Assert.Equal(16, detail.transform.Find("_IconImage").GetComponent<Image>().sprite.texture.height);
            Press(detail, "Download");
            Assert.Equal(new[] { "https://apps.example/5" }, Host.OpenedURLs);

            GameObject intro = Part(store, "Intro");
            intro.SetActive(false);
            store.Hide();
            Host.Step();
            Assert.True(intro.activeSelf && !detail.gameObject.activeSelf);
            Assert.Empty(Previews(store));
        }
    }

    [Fact]
    public void FailedRequestsLogAndCallOnlyTheNegativeAction()
    {
        using (var server = new GameServer())
        {
            Boot(server.Url);
            var outcomes = new List<string>();
            foreach (string url in new[] { "nothing", "login", "score", "crash", "empty" })
                new ServerRequest<Translation[]>(url) { positiveAction = t => outcomes.Add(url + " ok"), negativeAction = r => outcomes.Add(url + " failed") }.Send();
            new ServerRequest("empty") { positiveAction = () => outcomes.Add("plain ok"), negativeAction = r => outcomes.Add("plain failed") }.Send();
            Until(() => outcomes.Count == 6);
            Assert.Equal(new[] { "crash failed", "empty failed", "login failed", "nothing failed", "plain failed", "score failed" }, outcomes.OrderBy(o => o));
            Assert.True(Logged(LogType.Error, "Request to " + server.Url + "/api/nothing has following unhandled WWW error code: 404"));
            Assert.True(Logged(LogType.Warning, "401: Unauthorized User for " + server.Url + "/api/login"));
            Assert.True(Logged(LogType.Warning, "422: Unprocessable Entity for " + server.Url + "/api/score"));
            Assert.True(Logged(LogType.Warning, "500: Server Error " + server.Url + "/api/crash"));
            Assert.True(Logged(LogType.Warning, "Server request to login was not successful"));
        }

        // Server down: the catalogue's translations and its apps both end in the offline message.
        GameManager.Instance.ServerController.serverURI = "http://127.0.0.1:9";
        GUIFrameWindowParentLock gate = Gate(Store(), out _);
        gate.Show();
        gate.ShowMetaStoreAfter();
        Until(() => Host.Logs.Count(l => l.type == LogType.Error && l.message == "The meta store is currently offline :(") == 2);
        Assert.True(Logged(LogType.Error, "No errorcode found."));
        Assert.Empty(Previews(gate.metaStoreWindow));
    }

    [Fact]
    public void RepliesAreNarrowedBySubkeyAndServerErrorsAreRead()
    {
        using (var server = new GameServer())
        {
            Boot(server.Url);
            var responses = new List<ServerResponse>();
            GameManager.Instance.ServerController.OnResponseReceivedEvent += responses.Add;
            int level = 0;
            new ServerRequest<int>("profile") { subkey = "profile/player/level", fakePost = true, positiveAction = l => level = l }.Send();
            Until(() => level == 3);
            string Narrow(string subkey)
            {
                string got = null;
                new ServerRequest("profile") { subkey = subkey, positiveAction = () => got = responses.Last().dataResponse }.Send();
                Until(() => got != null);
                return got;
            }
            Assert.Equal("{\"name\":\"Pia\",\"level\":3}", Regex.Replace(Narrow("profile/player"), @"\s", ""));
            Assert.Equal("", Narrow("profile/friends/name"));
            var failed = new ServerRequest("login");
            failed.Send();
            Until(() => Logged(LogType.Log, "Could not fetch data from request"));

            ServerResponse response = responses.Single(r => r.url == "login");
            Assert.Equal("UNEXPECTED ERROR", ServerController.GetErrorStringFromResponse(response));
            response.rawData = "{\"errors\": [{\"error_title\": \"Login\", \"error_id\": \"7\", \"error_text\": \"Wrong password\"}, {\"error_text\": \"Try again\"}]}";
            Assert.Equal("Wrong password" + Environment.NewLine + "Try again", ServerController.GetErrorStringFromResponse(response));
            failed.negativeAction(response);
            Assert.True(Logged(LogType.Warning, "Server Response Error Login with ID 7: Wrong password"));
            Assert.True(Logged(LogType.Warning, "Server Response Error UNDEFINED with ID UNDEFINED: Try again"));
        }

        Assert.Equal("", ServerController.GetJSONChild("", "a"));
        Assert.Null(ServerController.GetJSONChild("{\"a\": null}", "a"));
        Assert.Null(ServerController.GetJSONChild("{\"a\": 1}", "b"));
        Assert.ThrowsAny<Exception>(() => ServerController.GetJSONChild("[1]", "a"));
        Assert.Null(ServerController.DeserializeData<Translation>(null));
        Assert.Null(ServerController.DeserializeData<Translation>("{\"b\": 1}", "a"));
        Assert.Equal("v", ServerController.DeserializeData<Translation>("{\"a\": {\"key\": \"k\", \"value\": \"v\"}}", "a").value);
        Assert.Equal("Could not deserialize a on [1]", Assert.ThrowsAny<Exception>(() => ServerController.DeserializeData<Translation>("[1]", "a")).Message);
        Assert.Equal("images___apps___icon.png", ServerController.URLToAsset("images/apps/icon.png"));
    }
}
