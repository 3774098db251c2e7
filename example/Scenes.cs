// The scenes, built as their scene files would hold them: the objects the scripts use, their fields set, buttons wired.
using System;
using EasyAR;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes {
    /// <summary>
    /// The two ModelSelect names share one builder and differ only in the ar flag.
    /// </summary>
    public static void Register() {
        Host.scenes["Startup"] = Startup;
        Host.scenes["Login"] = Login;
        Host.scenes["Booklist"] = Booklist;
        Host.scenes["ChapterList"] = ChapterList;
        Host.scenes["PageList"] = PageList;
        // True builds the AR variant, with the image tracker and a target list; false builds a
        // plain list of model items.
        Host.scenes["ModelSelect"] = () => ModelSelect(true);
        Host.scenes["ModelSelect3"] = () => ModelSelect(false);
        Host.scenes["ModelView"] = ModelView;
    }

    static void Startup() {
        Image splash = Add<Image>("Splash", null);
        // Host skips waking while a scene builds, so this field is set before SplashImageLoader's
        // Awake, which runs after the builder returns.
        splash.gameObject.AddComponent<SplashImageLoader>().downloadFromWeb = true;
    }

    static void Login() {
        // A null parent makes the object a root of the scene.
        LoginController login = Add<LoginController>("LoginPanel", null);
        login.username = Add<InputField>("Username", login.transform);
        login.password = Add<InputField>("Password", login.transform);
        login.login = Button("Login", login.transform, login.OnLoginClicked);
        login.back = Add<ButtonBackListener>("Back", null);
    }

    static void Booklist() {
        PageManager tabs = Add<PageManager>("Tabs", null);
        // Both panes are roots of their own, not children of Tabs.
        tabs.paneHome = new GameObject("Home");
        tabs.paneSettings = new GameObject("Settings");
        // Settings starts inactive: its subtree is hidden from Show and Find and gets no Awake,
        // Start or Update until it is activated.
        tabs.paneSettings.SetActive(false);
        tabs.btnHome = Button("Bookshelf", tabs.transform, tabs.onHomeClicked);
        // Bookshelf starts greyed, so Click reports that it can't be pressed until this changes.
        tabs.btnHome.interactable = false;
        tabs.btnSettings = Button("Me", tabs.transform, tabs.OnSettingsClicked);

        // The list sits under the Home pane, so it hides with that pane.
        BookListStartup books = Add<BookListStartup>("BookList", tabs.paneHome.transform);
        books.bookParent = new GameObject("Books");
        books.bookParent.transform.SetParent(books.transform);
        books.copyrightUI = Add<Text>("Copyright", books.transform);
        books.bookItem = Item<BookItem>(b => b.OnClick, true);
        books.back = Add<ButtonBackListener>("Back", null);

        Transform settings = tabs.paneSettings.transform;
        UserManager user = Add<UserManager>("Account", settings);
        user.userInfo = Add<Text>("UserInfo", settings);
        user.oldPassword = Add<InputField>("OldPassword", settings);
        user.newPassword = Add<InputField>("NewPassword", settings);
        user.confirmPassword = Add<InputField>("ConfirmPassword", settings);
        user.changePassword = Button("ChangePassword", settings, user.OnChangePasswordClicked);
        // Logout is wired but kept in no field.
        Button("Logout", settings, user.OnLogoutClicked);
    }

    static void ChapterList() {
        ChapterListStartup chapters = Add<ChapterListStartup>("ChapterList", null);
        chapters.title = Add<Text>("Title", null);
        chapters.chpaterParent = new GameObject("Chapters");
        chapters.chpaterItem = Item<ChapterItem>(c => c.OnClick, false);
        chapters.back = Add<ButtonBackListener>("Back", null);
    }

    static void PageList() {
        PageListStartup pages = Add<PageListStartup>("PageList", null);
        pages.title = Add<Text>("Title", null);
        pages.pageParent = new GameObject("Pages");
        pages.pageItem = Item<PageItem>(p => p.OnClick, false);
        pages.back = Add<ButtonBackListener>("Back", null);
    }

    static void ModelSelect(bool ar) {
        Camera camera = Add<Camera>("ARCamera", null);
        if (ar) {
            // Only the AR variant gets the image tracker on its camera.
            camera.gameObject.AddComponent<ImageTrackerBehaviour>();
        }
        Add<LocalAssetBundleManager>("AssetBundles", null);
        ModelTransform model = Add<ModelTransform>("ModelTransform", null);
        model.mainCamera = camera;
        // ModelTransform gets an empty Placeholder child, as Model does in ModelView.
        new GameObject("Placeholder").transform.SetParent(model.transform);
        Add<AnimController>("AnimController", null);

        UIManager panel = Add<UIManager>("Panel", null);
        panel.title = Add<Text>("Title", panel.transform);
        panel.back = Add<ButtonBackListener>("Back", null);
        Button("View", panel.transform, panel.OnViewModelClicked);

        GameObject loading = new GameObject("Loading");
        // Out of the scene, Loading is never woken, updated or shown; it is only handed to the
        // downloader as loadingPrefab.
        Host.RemoveFromScene(loading);
        if (ar) {
            ModelListDownloader targets = Add<ModelListDownloader>("ModelList", null);
            targets.loadingPrefab = loading;
            targets.progress = Add<Text>("Progress", null);
        } else {
            ModelListDownloader2 items = Add<ModelListDownloader2>("ModelList", null);
            items.loadingPrefab = loading;
            items.modelItemUIParents = new GameObject("Items");
            items.modelItemUI = Item<ModelItem>(m => m.OnClick, true);
        }
    }

    static void ModelView() {
        new GameObject("Placeholder").transform.SetParent(Add<ModelLoadManager>("Model", null).transform);
    }

    /// <summary>
    /// Creates, parents and adds the component in one call; outside scene building, AddComponent
    /// wakes the new component at once.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new() {
        var o = new GameObject(name);
        o.transform.SetParent(parent);
        return o.AddComponent<T>();
    }

    static Button Button(string name, Transform parent, UnityAction onClick) {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(onClick);
        return button;
    }

    // A list item template: kept out of the scene; child 0 is its label, child 1 its picture.
    static GameObject Item<T>(Func<T, UnityAction> onClick, bool withImage) where T : MonoBehaviour, new() {
        Button item = Add<Button>(typeof(T).Name, null);
        // The listener is a method of a T added to the item's own object, so each item carries its
        // own handler target.
        item.onClick.AddListener(onClick(item.gameObject.AddComponent<T>()));
        Add<Text>("Label", item.transform);
        if (withImage) {
            Add<Image>("Picture", item.transform);
        }
        // Removed so the template itself is never woken, updated or listed by Show.
        Host.RemoveFromScene(item.gameObject);
        return item.gameObject;
    }
}
