/*
 * Fills one book tile in the book list and handles its click. The tile shows the book name and
 * loads the cover from a file in a temp-cache folder, or downloads it when no cached file is
 * there. Awake sets up the shared cache folder before Start runs, and fakeHash gives both the
 * cache lookup and the saved download the same file name. Books whose group_id differs from
 * Config.group_id get a half-transparent cover and a disabled button. A click stores the book in
 * Config and opens the chapter list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.SceneManagement;

public class BookItem : MonoBehaviour {
    public int group_id;
    public int book_id;
    public string book_name;
    public string cover;
    internal bool is_ar;

    /// <summary>
    /// Shared by every tile and set only by the first Awake that finds it null.
    /// </summary>
    internal static string cacheDir = null;
    void Awake() {
        if (cacheDir == null) {
            cacheDir = Application.temporaryCachePath + "/cover";
        }
        if (!Directory.Exists(cacheDir)) {
            Directory.CreateDirectory(cacheDir);
        }
    }
	void Start () {
        
        transform.GetChild(0).GetComponent<Text>().text = book_name;
        LoadCoverImage();
	}
    void LoadCoverImage() {
        string filename = fakeHash(cover);
        if (!LoadFromLocal(filename)) {
            StartCoroutine(LoadFromWeb(Config.baseImageURL + "/cover/" + cover));
        }
    }
    bool LoadFromLocal(string filename) {
        
        string local = cacheDir + "/" + filename;
        if (File.Exists (local)) {
            Debug.Log (local);
            try {
                if (group_id != Config.group_id) {
                    transform.GetChild (1).GetComponent<Image> ().color = new Color (1, 1, 1, 0.5f);
                    GetComponent<Button> ().interactable = false;
                }
                transform.GetChild (1).GetComponent<Image> ().sprite = SplashImageLoader.getImageByte (local);
                return true;
            } catch {
                return false;
            }
        } 
        return false;
        
    }
    /// <summary>
    /// Example: "a.png" gives "." followed by the hex of its string hash, then "A.PNG", so the
    /// upper-cased name keeps names with equal hashes apart.
    /// </summary>
    public static string fakeHash(string name) {
        return "."+name.GetHashCode().ToString("X") + name.ToUpper();
    }
	// Update is called once per frame
	void Update () {
		
	}
    IEnumerator LoadFromWeb(string url) {
        UnityWebRequest wr = new UnityWebRequest(url);
        DownloadHandlerTexture texDl = new DownloadHandlerTexture(true);
        wr.downloadHandler = texDl;
        yield return wr.Send();
        if (!wr.isError)
        {
            Texture2D tex = texDl.texture;
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero, 1f);
            transform.GetChild(1).GetComponent<Image>().sprite = sprite;
            if (group_id != Config.group_id)
            {
                transform.GetChild(1).GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
                GetComponent<Button>().interactable = false;
            }
            // Saves the texture as PNG under the same hashed name that LoadFromLocal looks for, so
            // the next tile for this cover skips the download.
            File.WriteAllBytes(cacheDir + "/" + fakeHash(cover), texDl.texture.EncodeToPNG());
        }
        
    }
    /// <summary>
    /// ChapterListStartup reads book_name, book_id and directionIsIn from Config when the new scene
    /// starts.
    /// </summary>
    public void OnClick()
    {
        Debug.Log(book_name + "被点击了!");
        Config.book_id = book_id;
        Config.book_name = book_name;
        Config.directionIsIn = true;
        Config.is_ar = is_ar;
        SceneManager.LoadScene("ChapterList");
    }
}
