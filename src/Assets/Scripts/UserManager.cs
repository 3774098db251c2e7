/*
 * Backs the account page. It shows the nickname, user name and group, and logs out by deleting
 * user.dat and loading the login scene. It also changes the password. Input is checked locally
 * first: all fields filled, at least 6 characters, new matching confirm, and new differing from
 * old. Only then is change_password.php posted, and the reply text "success" or "incorrect" picks
 * the message. Group 1 users get every password control disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

public class UserManager : MonoBehaviour {
    public Text userInfo;
    public Button changePassword;
    public InputField oldPassword;
    public InputField newPassword;
    public InputField confirmPassword;
    // Use this for initialization
    void Start () {
        // The <size=42> rich-text tag shows user name and group in a smaller second line under the
        // nickname.
        userInfo.text = string.Format("{0}\n<size=42>{1} {2}</size>", Config.nickname, Config.username, Config.group_name);
        if (Config.group_id == 1) {
            oldPassword.interactable = false;
            newPassword.interactable = false;
            confirmPassword.interactable = false;
            changePassword.interactable = false;
        }
        enabled = false;
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnLogoutClicked() {
        if (File.Exists(Config.configFolder + "/" + LoginController.userConfigFile)) {
            File.Delete(Config.configFolder + "/" + LoginController.userConfigFile);
        }
        SceneManager.LoadScene("Login");
    }
    public void OnChangePasswordClicked() {
        if (newPassword.text.Length == 0 || oldPassword.text.Length == 0 || confirmPassword.text.Length == 0) {
            Config.Toast("密码不能为空", false);
            return;
        }
        if (newPassword.text.Length < 6 || confirmPassword.text.Length < 6) {
            Config.Toast("密码不得小于6位", false);
            return;
        }
        if (!newPassword.text.Equals(confirmPassword.text)) {
            Config.Toast("两次输入的密码不一致", false);
            return;
        }
        if (newPassword.text.Equals(oldPassword.text)) {
            Config.Toast("新旧密码不能一致", false);
            return;
        }
        // enabled is switched on only while change() runs and off again at its end. The button is
        // disabled at the same time, so no second request can start.
        enabled = true;
        changePassword.interactable = false;
        StartCoroutine(change());
    }
    IEnumerator change() {
        WWWForm form = new WWWForm();
        form.AddField("username", Config.username);
        form.AddField("old", oldPassword.text);
        form.AddField("new", newPassword.text);
        WWW postData = new WWW(Config.baseURL + "/change_password.php", form);
        yield return postData;
        if (postData.error != null) {
            Config.Toast("连接服务器失败\n" + postData.error, false);
        }
        else {
            switch (postData.text) {
                case "success": Config.Toast("密码修改成功", false); oldPassword.text = string.Empty; newPassword.text = string.Empty; confirmPassword.text = string.Empty; break;
                // Only the old-password field is cleared, so the user retypes just that one.
                case "incorrect": Config.Toast("密码错误", false); oldPassword.text = string.Empty; break;
                default: Config.Toast("服务器出现问题", false); break;
            }
        }
        enabled = false;
        // Reached on every reply path, so the button always comes back after a request.
        changePassword.interactable = true;
    }
}
