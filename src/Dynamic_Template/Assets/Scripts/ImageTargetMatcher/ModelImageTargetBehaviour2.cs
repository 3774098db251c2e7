/*
 * Drives one model in the non-AR model list. When its list entry is picked, it shows itself and
 * the shared UIManager panel, loads the model prefab from an asset bundle through
 * LocalAssetBundleManager, and hands the prefab to ModelTransform. State moves from NotDownloaded
 * to Downloading to Downloaded, or back to NotDownloaded on failure, so only one load runs at a
 * time and a finished bundle is reused. The toCancel flag lets a load whose model was deselected
 * finish without replacing the model on screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Lean.Touch;

public class ModelImageTargetBehaviour2 : MonoBehaviour
{
    public GameObject loading;
    enum State { NotDownloaded, Downloading, Downloaded }
    State state = State.NotDownloaded;

    internal string assetBundleName;
    internal int modelId;
    internal string modelName;
    AssetBundle bundle;
    internal int version;
    bool toCancel = false;
    GameObject obj;
    private void Awake()
    {

    }

    private void Start()
    {
        gameObject.SetActive(false);
        // The prefab field is replaced by its instance, which becomes child 0 and serves as the
        // loading indicator until InstantiateObject destroys it.
        loading = GameObject.Instantiate(loading, transform);
        loading.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// 尝试加载AB包，会调用接口防止版本号不匹配
    /// </summary>
    internal void OnTargetFound()
    {
        // Clearing the flag means a load that was cancelled earlier still shows its model when it
        // ends, if this entry is picked again before then.
        toCancel = false;
        Debug.Log("修改为模型" + modelId);
        gameObject.SetActive(true);
        if (transform.childCount > 0)
            transform.GetChild(0).gameObject.SetActive(true);
        UIManager._instance.OnTargetFound(modelName, modelId);
        Config.assetBundleName = assetBundleName;
        // While Downloading nothing new is started; the running coroutine shows the model when it
        // finishes.
        if (state == State.Downloaded)
        {
            ModelTransform._instance.changeModel(obj,modelId);
            UIManager._instance.OnModelDownloadComplete(modelId,bundle);
        }
        else if (state == State.NotDownloaded)
        {
            StartCoroutine(InstantiateObject());
        }
    }

    /// <summary>
    /// 停止trackingle 以及 正在加载过程中跟踪失去
    /// </summary>
    internal void OnTargetLost()
    {
        toCancel = true;
        // The object stays active during a load because deactivating it would stop the coroutine
        // running on it.
        if (state != State.Downloading)
            gameObject.SetActive(false);
        if (transform.childCount > 0)
            transform.GetChild(0).gameObject.SetActive(false);
        UIManager._instance.OnTargetLost();
    }

    IEnumerator InstantiateObject()
    {
        state = State.Downloading;
        yield return LocalAssetBundleManager._instance.GetModel(assetBundleName, modelId, version);
        try
        {
            if (transform.childCount > 0)
                Destroy(transform.GetChild(0).gameObject);
            bundle = LocalAssetBundleManager._instance.bundle;
            // The prefab name is the last path segment of the bundle name, e.g. "models/car" loads
            // "car.prefab".
            obj = bundle.LoadAsset<GameObject>(GetLastPartOfPath() + ".prefab");
            state = State.Downloaded;
            // The bundle and prefab are kept even when cancelled, so the next OnTargetFound shows
            // them at once.
            if (!toCancel)
            {
                ModelTransform._instance.changeModel(obj, modelId);
                UIManager._instance.OnModelDownloadComplete(modelId, bundle);
            }
        }
        catch (System.Exception e)
        {
            // Any exception returns to NotDownloaded, so the next OnTargetFound tries again.
            state = State.NotDownloaded;
            Config.Toast(e.Message, false);
            Debug.Log(e);
        }
    }
    private string GetLastPartOfPath()
    {
        string[] parts = assetBundleName.Split('/');
        return parts[parts.Length - 1];
    }

    public void UnloadAssetBundle()
    {
        if (bundle != null)
        {
            // Passing true also unloads objects already loaded from the bundle.
            bundle.Unload(true);
        }
    }
}
