/*
 * Static settings and session state shared across scenes: the server addresses, the logged-in
 * user, and the chosen book, chapter, page and model bundle. Toast only logs its message through
 * Debug.Log and ignores isLong.
 */
using UnityEngine;

public class Config {
    public static string baseURL = "http://localhost:8080";
    /// <summary>
    /// Computed once, from baseURL's initial value.
    /// </summary>
    public static string baseImageURL = baseURL + "/images";
    public static string configFolder;
    public static string username;
    public static string nickname;
    public static int group_id;
    public static string group_name;
    public static bool isTestUser;
    public static int book_id;
    public static string book_name;
    public static bool is_ar;
    public static int chapter_id;
    public static string chapter_name;
    public static int page_id;
    public static bool directionIsIn;
    public static string assetBundleName;
    public static AssetBundle assetBundle;

    public static string baseFolderForInternet {
        get { return "file://" + Application.persistentDataPath; }
    }

    public static void Toast(string message, bool isLong) {
        Debug.Log("Toast: " + message);
    }
}
