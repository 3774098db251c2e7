/*
 * Runs in the model view scene. It loads the prefab named by the last path segment of
 * Config.assetBundleName from Config.assetBundle, which UIManager stored when the chosen model
 * finished loading. It then places the prefab under this object with two-finger scaling and
 * removes the object that was here before.
 */
using UnityEngine;
using Lean.Touch;

public class ModelLoadManager : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Load();
    }

    private void Load()
    {
        InstantiateObject();
    }

    /// <summary>
    /// 实例化对象
    /// </summary>
    private void InstantiateObject()
    {
        GameObject go = Config.assetBundle.LoadAsset<GameObject>(GetLastPartOfPath(Config.assetBundleName) + ".prefab");
        go = Instantiate(go, transform);

        go.AddComponent<LeanScale>();
        go.GetComponent<LeanScale>().RequiredFingerCount = 2;
        // The new instance is appended as the last child, so child 0 is whichever object was first
        // under this one before it.
        Destroy(transform.GetChild(0).gameObject);
        this.enabled = false;
    }

    //取得一个字符串中最后一个 / 后的子串
    private string GetLastPartOfPath(string route)
    {
        string[] parts = route.Split('/');
        return parts[parts.Length - 1];
    }
}
