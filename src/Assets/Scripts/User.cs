/*
 * JSON shape of the login reply read by LoginController: a result code plus user details.
 */
using UnityEngine;
[System.Serializable]
public class User {
    public int result;
    public string nickname;
    public string pw_key;
    public int group_id;
    public string group_name;
}
