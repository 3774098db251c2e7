/*
 * Drives the whole app end to end: each test issues typed command strings through Commands.Run,
 * then checks the text Show returns, the lines gathered through Host.log and the files written
 * under the temporary data folder. The constructor sets shared static state first (a WebServer on
 * a free port, both Config URLs pointing at it, an emptied data folder, the log hook and the
 * registered scenes), so every test begins as a first launch. The helpers build on each other:
 * Open calls Start, then LogIn as reader, then clicks each name. Parallel runs are turned off for
 * the assembly because the Config and Host settings are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EasyAR;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the app as the example does: the server replacement on a free port, the scenes from example/, typed commands.
public class AppTests : IDisposable {
    /// <summary>
    /// xUnit builds a new instance for each test, so edits a test makes to server.data, such as a
    /// model's name, version or file_path, last only for that test; the data is read from data.json
    /// in the test output folder.
    /// </summary>
    readonly WebServer server;
    /// <summary>
    /// Collects every line passed to Host.log; tests look for lines starting with "Toast: ", and
    /// one test clears it so a later download line is not matched against an earlier one.
    /// </summary>
    readonly List<string> log = new List<string>();
    /// <summary>
    /// Lies under the same temp folder as Host.dataPath; tests read its first line as the stored
    /// username and expect the file to be gone after logout.
    /// </summary>
    static readonly string userFile = Path.Combine(Path.GetTempPath(), "textbook-tests/cache/splash/config/user.dat");

    public AppTests() {
        // Binding port 0 lets the OS pick an unused port; the listener is stopped at once so the
        // WebServer can take that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        server = new WebServer(AppContext.BaseDirectory, port);
        server.Start();
        Config.baseURL = "http://localhost:" + port;
        // Derived from baseURL, so images come from www/images on the same server; Failing can
        // break either setting alone.
        Config.baseImageURL = Config.baseURL + "/images";
        Host.dataPath = Path.Combine(Path.GetTempPath(), "textbook-tests");
        // Removes the cached splash, user.dat and asset bundles left by an earlier test.
        if (Directory.Exists(Host.dataPath)) {
            Directory.Delete(Host.dataPath, true);
        }
        Host.log = log.Add;
        // Host.quit is static and only the last back on the booklist sets it, so it is reset for
        // each test.
        Host.quit = false;
        Scenes.Register();
        // A camera command with no picture is how the tests make a target lost; running it first
        // keeps a frame left by an earlier test from being found.
        Do("camera");
    }

    public void Dispose() {
        // Closing the listener frees the port; the serving thread then ends when GetContext
        // throws.
        server.Stop();
    }

    /// <summary>
    /// Runs the commands in order and joins their replies with newlines; with one command the reply
    /// can be compared directly, as with "History can't be pressed".
    /// </summary>
    string Do(params string[] commands) {
        return string.Join("\n", commands.Select(Commands.Run));
    }

    string Show() {
        return Commands.Run("show");
    }

    void Start() {
        // The further 3 second wait in LogIn covers the time Startup takes before the login form,
        // or with a stored key the booklist, appears.
        SceneManager.LoadScene("Startup");
        Do("wait 0.5");
    }

    void LogIn(string username, string password) {
        Do("wait 3", "type Username " + username, "type Password " + password, "click Login", "wait 1");
    }

    /// <summary>
    /// For example Open("Physics", "Motion", "Gears") opens the Physics chapter list, then the
    /// Motion page list, then the Gears page.
    /// </summary>
    void Open(params string[] names) {
        Start();
        LogIn("reader", "reader123");
        foreach (string name in names) {
            Do("click " + name, "wait 1");
        }
    }

    // The server answers 404 to whatever is asked through that setting while the commands run.
    void Failing(ref string url, params string[] commands) {
        string good = url;
        // The extra path segment matches no endpoint or file; the ref lets one helper break either
        // URL setting and restore it afterwards.
        url = good + "/missing";
        Do(commands);
        url = good;
    }

    /// <summary>
    /// Given to the camera command, this picture becomes the frame, which the EasyAR stub matches
    /// pixel for pixel against each bound target's image.
    /// </summary>
    static string Target(string picture) {
        return Path.Combine(AppContext.BaseDirectory, "www/images/image_target", picture);
    }

    [Fact]
    public void StartupFetchesSplashOnceADayAndLogsInWithStoredKey() {
        // Three starts: the first fetches the splash; after the file is deleted, a start the same
        // day shows none and the stored key logs in; writing 0 into mark makes the next start
        // fetch it again.
        Start();
        Assert.Contains("image Splash: 16x16", Show());
        LogIn("reader", "reader123");
        File.Delete(Host.dataPath + "/cache/splash/splash.png");
        Start();
        Assert.Contains("image Splash: none", Show());
        Do("wait 3");
        Assert.Contains("button Physics", Show());
        File.WriteAllText(Host.dataPath + "/cache/splash/mark", "0");
        Start();
        Assert.Contains("image Splash: 16x16", Show());
    }

    [Fact]
    public void LoginStoresUserAndOpensBooklist() {
        // The toast carries the nickname from data.json, and user.dat starts with the username.
        Start();
        LogIn("reader", "reader123");
        Assert.Contains("Toast: Ming, 欢迎你!", log);
        Assert.Equal("reader", File.ReadAllLines(userFile)[0]);
        Assert.Contains("button Physics", Show());
    }

    [Fact]
    public void BooklistShowsGroupBooksWithCoversAndGreysTestUsersOtherBooks() {
        Start();
        LogIn("reader", "reader123");
        string shown = Show();
        Assert.Contains("button Physics\nimage Picture: 4x6\nbutton Chemistry\nimage Picture: 4x6", shown);
        Assert.Contains("text Copyright: Physics Grade 8\n(c) Education Press", shown);
        Do("click Me", "click Logout", "wait 0.5");
        LogIn("test", "test123");
        Assert.Contains("button Science\nimage Picture: 4x6\nbutton History (greyed)", Show());
        Assert.Equal("History can't be pressed", Do("click History"));
    }

    [Fact]
    public void ChapterListRefusesClosedChapterAndSkipsSingleOpenChapter() {
        // Physics shows its closed chapter greyed; Chemistry goes straight to the Atoms page list,
        // and back from there returns to the booklist rather than a chapter list.
        Open("Physics");
        Assert.Contains("text Title: Physics\nbutton Motion\nbutton Light (greyed)", Show());
        Assert.Equal("Light can't be pressed", Do("click Light"));
        Do("back", "wait 1", "click Chemistry", "wait 1");
        Assert.Contains("text Title: Atoms\nbutton Molecules\nbutton Ions", Show());
        Do("back", "wait 1");
        Assert.Contains("button Physics", Show());
    }

    [Fact]
    public void PageListSkipsSinglePageAndOpensArOrListScene() {
        // An AR page leaves an ImageTrackerBehaviour in the scene and a list page leaves none;
        // Sound, clicked from the Physics chapter list, opens its AR page directly, and back
        // returns to that chapter list.
        Open("Physics", "Motion", "Gears");
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ImageTrackerBehaviour>());
        Do("back", "wait 1");
        Assert.Contains("text Title: Motion\nbutton Gears\nbutton Levers", Show());
        Do("back", "wait 1", "click Sound", "wait 1");
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<ImageTrackerBehaviour>());
        Do("back", "wait 1");
        Assert.Contains("text Title: Physics\nbutton Motion", Show());
        Do("back", "wait 1", "click Chemistry", "wait 1", "click Molecules", "wait 1");
        Assert.Null(UnityEngine.Object.FindObjectOfType<ImageTrackerBehaviour>());
        Assert.Contains("button Intro", Show());
    }

    [Fact]
    public void ArPageShowsModelOfSeenPictureAndHidesPanelWhenLost() {
        Open("Physics", "Motion");
        // The page must still open while images fail; the lens target then shows its model and
        // panel, and an empty frame hides the panel.
        Failing(ref Config.baseImageURL, "click Gears", "wait 1", "back", "wait 1");
        Do("click Gears", "wait 1", "camera " + Target("lens.png"), "wait 1");
        Assert.Contains("model lens(Clone)", Show());
        Assert.Contains("text Title: Lens\nbutton View", Show());
        Do("camera", "wait 0.5");
        Assert.DoesNotContain("text Title", Show());
        // With baseURL failing the gear target is seen and lost; seen again with the server up,
        // its model appears.
        Failing(ref Config.baseURL, "camera " + Target("gear.png"), "wait 1", "camera", "wait 0.5");
        Do("camera " + Target("gear.png"), "wait 1");
        Assert.Contains("model gear(Clone)", Show());
    }

    [Fact]
    public void ListPageSortsModelsByWeightAndSwitchesModelOnClick() {
        Open("Chemistry");
        // The page must open while images fail; the buttons then come in the order 1-2a-3, 1-10,
        // 2, Intro, and clicking a model replaces the one shown.
        Failing(ref Config.baseImageURL, "click Molecules", "wait 1", "back", "wait 1");
        Do("click Molecules", "wait 1");
        Assert.Contains("button 1-2a-3\nimage Picture: 4x4\nbutton 1-10\nimage Picture: 4x4\nbutton 2\nimage Picture: 4x4\nbutton Intro\nimage Picture: 4x4", Show());
        Do("click 2", "wait 1");
        Assert.Contains("text Title: 2\nbutton View", Show());
        Assert.Contains("model water(Clone)", Show());
        Do("click Intro", "wait 1");
        Assert.Contains("text Title: Intro\nbutton View", Show());
        Assert.Contains("model intro(Clone)", Show());
        Assert.DoesNotContain("water", Show());
        Failing(ref Config.baseURL, "click 1-10", "wait 1");
        Do("click Intro", "wait 1", "click 1-10", "wait 1");
        Assert.Contains("model salt(Clone)", Show());
        // Renaming the model at index 6 to 1--3 places its button after 2 on the next visit.
        server.data["models"][6]["name"] = "1--3";
        Do("back", "wait 1", "click Molecules", "wait 1");
        Assert.Contains("button 2\nimage Picture: 4x4\nbutton 1--3", Show());
    }

    [Fact]
    public void BundleCacheRecordsDownloadsAgainOnNewVersionAndFallsBackToServer() {
        string assets = Host.dataPath + "/files/assets";
        Open("Chemistry", "Molecules");
        // Trace: a failed download leaves no bundle file and gives the fallback toast; a good one
        // records id 4 at version 1; with version 2 on the server and downloads failing, version 1
        // stays.
        Failing(ref Config.baseURL, "click 2", "wait 1");
        Assert.False(File.Exists(assets + "/chemistry/water"));
        Assert.Contains("Toast: 缓存不足, 直接从网络上下载并使用", log);
        Do("back", "wait 1", "click Molecules", "wait 1", "click 2", "wait 1");
        Assert.Equal("{\"assets\":[{\"id\":4,\"file\":\"chemistry/water\",\"version\":1}]}", File.ReadAllText(assets + "/manifest.dat"));
        server.data["models"][3]["version"] = 2;
        Do("back", "wait 1", "click Molecules", "wait 1");
        Failing(ref Config.baseURL, "click 2", "wait 1");
        Assert.Contains("\"version\":1", File.ReadAllText(assets + "/manifest.dat"));
        log.Clear();
        // The next good visit logs the download from AssetBundles/Android to the assets folder and
        // records version 2; after the bundle file is deleted, the fallback toast appears, the
        // model still loads, and the entry is dropped.
        Do("back", "wait 1", "click Molecules", "wait 1", "click 2", "wait 1");
        Assert.Contains("正在下载" + Config.baseURL + "/AssetBundles/Android/chemistry/water到" + assets + "/chemistry/water", log);
        Assert.Contains("\"version\":2", File.ReadAllText(assets + "/manifest.dat"));
        File.Delete(assets + "/chemistry/water");
        log.Clear();
        Do("back", "wait 1", "click Molecules", "wait 1", "click 2", "wait 1");
        Assert.Contains("Toast: 缓存不足, 直接从网络上下载并使用", log);
        Assert.Contains("model water(Clone)", Show());
        Assert.Equal("{\"assets\":[]}", File.ReadAllText(assets + "/manifest.dat"));
    }

    [Fact]
    public void ModelIsFittedRotatedByDragScaledByPinchAndAnimated() {
        Open("Physics", "Motion", "Gears");
        Do("camera " + Target("gear.png"), "wait 1");
        // The gear is fitted at scale 0.4, turned by the given rotation and playing; a drag
        // changes the rotation, and pinch 200 400 takes the scale from 0.4 to 0.8.
        Assert.Contains("model gear(Clone) scale (0.4, 0.4, 0.4) rotation (0, 1, -0, -0) playing", Show());
        Do("drag 500 1000 700 1100");
        Assert.DoesNotContain("rotation (0, 1, -0, -0)", Show());
        Do("pinch 200 400");
        Assert.Contains("scale (0.8, 0.8, 0.8)", Show());
    }

    [Fact]
    public void ViewButtonOpensModelViewWithCurrentModel() {
        Open("Chemistry", "Molecules");
        Do("click 1-10", "wait 1", "click View", "wait 0.5");
        // Assert.Equal checks Show's whole reply: only the model last chosen on the list page, at
        // unit scale and identity rotation.
        Assert.Equal("model salt(Clone) scale (1, 1, 1) rotation (0, 0, 0, 1)", Show());
    }

    [Fact]
    public void SettingsChangePasswordInvalidatesStoredKeyAndLogoutForgetsUser() {
        Start();
        LogIn("reader", "reader123");
        Do("click Me", "wait 0.5");
        Assert.Contains("button Bookshelf\nbutton Me (greyed)\ntext UserInfo: Ming\n<size=42>reader No.1 Middle School</size>", Show());
        Do("type OldPassword reader123", "type NewPassword newpass1", "type ConfirmPassword newpass1", "click ChangePassword", "wait 0.5");
        Assert.Contains("Toast: 密码修改成功", log);
        Do("click Bookshelf");
        Assert.Contains("button Physics", Show());
        Start();
        LogIn("reader", "newpass1");
        Assert.Contains("button Physics", Show());
        Do("click Me", "click Logout", "wait 0.5");
        Assert.False(File.Exists(userFile));
        Assert.Contains("field Username: reader", Show());
    }

    [Fact]
    public void BackKeyLeavesEachListAndQuitsFromBooklist() {
        // Each back climbs one level; the back on the booklist sets Host.quit without a wait.
        Open("Physics", "Motion", "Gears");
        Do("back", "wait 1");
        Assert.Contains("text Title: Motion", Show());
        Do("back", "wait 1");
        Assert.Contains("text Title: Physics", Show());
        Do("back", "wait 1");
        Assert.False(Host.quit);
        Do("back");
        Assert.True(Host.quit);
    }

    [Fact]
    public void LoginRefusesEmptyFieldUnknownUserAndWrongPassword() {
        Start();
        LogIn("reader", "");
        LogIn("nobody", "secret");
        LogIn("reader", "wrong");
        // The three refusals must give exactly these toasts in this order; appending a newline
        // lets "button Login\n" match only an ungreyed Login button.
        Assert.Equal(new[] { "Toast: <color=#ff0000>用户名和密码不能为空</color>", "Toast: 用户名不存在", "Toast: 密码错误" }, log.Where(l => l.StartsWith("Toast")));
        Assert.Contains("button Login\n", Show() + "\n");
    }

    [Fact]
    public void ChangePasswordRefusesBadInputAndTestUser() {
        Start();
        LogIn("reader", "reader123");
        Do("click Me", "wait 0.5");
        // Each row holds old, new and confirm passwords, then the toast expected last; the test
        // account then sees all three fields disabled and the button greyed.
        string[][] tries = {
            new[] { "", "newpass1", "newpass1", "Toast: 密码不能为空" },
            new[] { "reader123", "abc", "abc", "Toast: 密码不得小于6位" },
            new[] { "reader123", "newpass1", "newpass2", "Toast: 两次输入的密码不一致" },
            new[] { "reader123", "reader123", "reader123", "Toast: 新旧密码不能一致" },
            new[] { "wrongpass", "newpass1", "newpass1", "Toast: 密码错误" },
        };
        foreach (string[] t in tries) {
            Do("type OldPassword " + t[0], "type NewPassword " + t[1], "type ConfirmPassword " + t[2], "click ChangePassword", "wait 0.5");
            Assert.Equal(t[3], log.Last(l => l.StartsWith("Toast")));
        }
        Do("click Logout", "wait 0.5");
        LogIn("test", "test123");
        Do("click Me", "wait 0.5");
        Assert.Contains("field OldPassword:  (disabled)\nfield NewPassword:  (disabled)\nfield ConfirmPassword:  (disabled)\nbutton ChangePassword (greyed)", Show());
    }

    [Fact]
    public void AssetPathOutsideAssetFolderIsRefused() {
        // A file_path that climbs out of the assets folder must be logged as refused, and no
        // folder may appear outside it.
        server.data["models"][3]["file_path"] = "../../outside/water";
        Open("Chemistry", "Molecules");
        Do("click 2", "wait 1");
        Assert.Contains("资源包路径不在资源包文件夹内: ../../outside/water", log);
        Assert.False(Directory.Exists(Host.dataPath + "/outside"));
    }

    [Fact]
    public void UnreachableServerToastsAndLeavesLoginUsable() {
        Start();
        // With the listener closed before login, the request fails, a toast gives the reason and
        // Login stays pressable.
        server.Stop();
        LogIn("reader", "reader123");
        Assert.StartsWith("Toast: 登录失败, 原因是", log.Last(l => l.StartsWith("Toast")));
        Assert.Contains("button Login", Show());
        Assert.DoesNotContain("button Login (greyed)", Show());
    }
}
