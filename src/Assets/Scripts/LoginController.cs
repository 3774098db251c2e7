/*
 * Drives the login screen. It checks that both fields are filled, posts them to login.php and
 * parses the reply as a User. On result 1 it stores the user name, nickname and group in Config,
 * writes the user name and returned pw_key to user.dat in Config.configFolder, and loads the book
 * list. Results 901 and 902 show unknown-user and wrong-password messages. The login button stays
 * disabled while a request is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class LoginController : MonoBehaviour {
    public InputField username;
    public InputField password;
    public Button login;
    public static string userConfigFile = "user.dat";
    public ButtonBackListener back;

    // Use this for initialization
    void Start () {
        username.text = Config.username;
        // Stops per-frame updates; coroutines started later still run while the component is
        // disabled.
        enabled = false;
        back.backEvents += delegate {
            Application.Quit();
        };
    }

    public void OnLoginClicked() {
        if (username.text.Length == 0 || password.text.Length == 0) {
            Config.Toast("<color=#ff0000>用户名和密码不能为空</color>", false);
            return;
        }
        login.interactable = false;
        WWWForm form = new WWWForm();
        form.AddField("username", username.text);
        form.AddField("password", password.text);
        StartCoroutine(SendPost(Config.baseURL + "/login.php", form));
    }

    IEnumerator SendPost(string _url, WWWForm _wForm) {
        WWW postData = new WWW(_url, _wForm);
        yield return postData;
        if (postData.error != null) {
            Debug.Log(postData.error);
            Config.Toast("登录失败, 原因是" + postData.error, false);
            login.interactable = true;
        } else {
            Debug.Log(postData.text);
            User user = JsonUtility.FromJson<User>(postData.text);
            // Only code 1 counts as success. 901 and 902 re-enable the button, while any other
            // code leaves it disabled.
            if (user.result == 1) {
                Config.Toast(user.nickname + ", 欢迎你!", false);
                Config.username = username.text;
                Config.nickname = user.nickname;                
                Config.group_id = user.group_id;
                Config.group_name = user.group_name;
                SaveUserInfoToFile(Config.username, user.pw_key);
                SceneManager.LoadScene("Booklist");
            } else if (user.result == 901) {
                Config.Toast("用户名不存在", false);
                login.interactable = true;
            } else if (user.result == 902) {
                Config.Toast("密码错误", false);
                login.interactable = true;
            } else {
                Config.Toast("登录失败, 原因是" + postData.text, false);
            }
        }
    }

    /// <summary>
    /// Writes two lines, the user name then pw_key. UserManager's logout deletes this same file.
    /// </summary>
    public static void SaveUserInfoToFile(string username, string pw_key) {
        File.WriteAllLines(Config.configFolder + "/" + userConfigFile, new string[] { username, pw_key });
    }

}
