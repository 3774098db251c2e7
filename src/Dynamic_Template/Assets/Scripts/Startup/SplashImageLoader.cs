/*
 * Runs the start screen. It shows a splash image, optionally refreshed from the web once per day
 * of the month, and checks any stored login in the background. After three seconds it opens the
 * book list if that check succeeded, or the login scene otherwise. Its files live in a splash
 * folder under the temporary cache path, which also holds the config folder set in Config.
 * getImageByte also serves other scripts as a file-to-sprite loader.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System;
using UnityEngine.Networking;

public class SplashImageLoader : MonoBehaviour
{
    public bool downloadFromWeb = false;
    string dir ;
    string imageFile;
    string markFile;
    public string webSplashFileName = "splash.jpg";
    Image splashUI;
    bool loginSuccessful = false;
    void Awake()
    {
        dir = Application.temporaryCachePath + "/splash";
        imageFile = dir + "/splash.png";
        markFile = dir + "/mark";
        // Set in Awake so it is ready before Start, where LoadUserInfo reads it.
        Config.configFolder = dir + "/config";
    }

    // Use this for initialization
    void Start()
    {
        LoadSplashImage();
        LoadUserInfo();
        this.enabled = false;
        StartCoroutine(Countdown());  
    }

    

    /// <summary>
    /// 加载本地存储的用户名和密码 验证是否为真
    /// </summary>
    private void LoadUserInfo()
    {
        if (!Directory.Exists(Config.configFolder))
        {
            Directory.CreateDirectory(Config.configFolder);
        }
        if (System.IO.File.Exists(Config.configFolder + "/" + LoginController.userConfigFile))
        {
            string[] lines = System.IO.File.ReadAllLines(Config.configFolder + "/" + LoginController.userConfigFile);
            // The file must hold exactly two lines, username then key; anything else skips the
            // check.
            if (lines.Length == 2)
            {
                StartCoroutine(CheckUsernameAndKey(lines[0], lines[1]));
            }
        }
    }

    IEnumerator CheckUsernameAndKey(string username, string key)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("key", key);
        WWW postData = new WWW(Config.baseURL + "/login.php", form);

        yield return postData;

        if (postData.error == null)
        {
            Debug.Log(postData.text);
            User user = JsonUtility.FromJson<User>(postData.text);
            // On result 1 the user fields go into Config, and the key returned by the server
            // replaces the stored one.
            if (user.result == 1)
            {
                Config.nickname = user.nickname;
                Config.username = username;
                Config.group_id = user.group_id;
                Config.group_name = user.group_name;
                LoginController.SaveUserInfoToFile(username, user.pw_key);
                // Read by Countdown; a check still running when the three seconds end counts as
                // failed.
                loginSuccessful = true;
            } 
            
        }

    }

    private void LoadSplashImage()
    {
        splashUI = GetComponent<Image>();
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        // With web download off, the sprite already set on the Image component stays.
        if (!downloadFromWeb)
            return;
        if (File.Exists(imageFile))
        {
            Debug.Log(imageFile);
            // A damaged cached file is ignored and the current sprite kept.
            try
            {
                splashUI.sprite = getImageByte(imageFile);
            }
            catch
            {

            }
        }
       // The web copy is fetched only on the first launch of a given day and replaces the cached
       // one on success.
       if(isFirstLaunch())
            StartCoroutine(LoadFromWeb(Config.baseImageURL+"/" + webSplashFileName));
        
    }

    IEnumerator Countdown()
    {
        yield return new WaitForSeconds(3);
        if (loginSuccessful)
            UnityEngine.SceneManagement.SceneManager.LoadScene("Booklist");
        else
            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
    }

    public static Sprite getImageByte(string imagePath)
    {
        // Reads the whole file; FileMode.Open throws if the file is missing, which callers catch.
        FileStream files = new FileStream(imagePath, FileMode.Open);
        byte[] imgByte = new byte[files.Length];
        files.Read(imgByte, 0, imgByte.Length);
        files.Close();

        // LoadImage resizes the texture to the image's own size, so 1920 × 1080 is only the
        // starting size.
        Texture2D t2d = new Texture2D(1920, 1080);
        t2d.LoadImage(imgByte);
        // The pivot Vector2.zero puts the sprite's origin at its bottom-left corner.
        return Sprite.Create(t2d, new Rect(0.0f, 0.0f, t2d.width, t2d.height), Vector2.zero);
    }
    /// <summary>
    /// Only the day of the month is stored and compared, e.g. a mark of "14" blocks a refresh on
    /// any 14th. A missing or unreadable mark counts as a first launch, and in every first-launch
    /// case today's day is written.
    /// </summary>
    private bool isFirstLaunch()
    {
        try
        {
            string time = File.ReadAllText(markFile);
            int day = int.Parse(time);
            if (day == DateTime.Now.Day)
            {
                return false;
            }
            else
            {
                writeTodayToFile(); 
                return true;
            }
        }
        catch
        {
            writeTodayToFile();
            return true;
        }
        
    }

    private void writeTodayToFile()
    {
        try
        {
            // A failed write is ignored, so the next launch also counts as first.
            File.WriteAllText(markFile, DateTime.Now.Day.ToString());
        }
        catch
        {

        }
    }

    IEnumerator LoadFromWeb(string url)
    {
        UnityWebRequest wr = new UnityWebRequest(url);
        DownloadHandlerTexture texDl = new DownloadHandlerTexture(true);
        wr.downloadHandler = texDl;
        yield return wr.Send();
        if (!wr.isError)
        {
            var t = texDl.texture;
            // Textures of 10 pixels or less on either side are neither shown nor cached.
            if(t.width >10 && t.height > 10)
            {
                Sprite sprite = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), Vector2.zero, 1);
                splashUI.sprite = sprite;
                // Saved as PNG so the next launch can show it without a download.
                File.WriteAllBytes(imageFile, texDl.texture.EncodeToPNG());
            }
        }
    }
    
}
