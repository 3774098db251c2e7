/*
 * An EasyAR image target that fetches and shows its model when the image is tracked. When the
 * target is found it shows itself and tells UIManager. The first time, it loads the bundle through
 * LocalAssetBundleManager.GetModel and swaps the model in ModelTransform; later finds reuse the
 * stored prefab. The state field keeps one download per target: a find during Downloading starts
 * nothing new, and a loss during it keeps the object active so the coroutine goes on. toCancel
 * records a loss, so a download that finishes after it is stored but not shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using EasyAR;

public class ModelImageTargetBehaviour : ImageTargetBehaviour {
    public GameObject loading;
    enum State {
        NotDownloaded, Downloading, Downloaded
    }
    private State state;
    internal string assetBundleName;
    internal int modelId;
    internal string modelName;
    AssetBundle bundle;
    internal int version;

    bool toCancel;
    GameObject obj;

    protected override void Awake() {
        base.Awake();
        GameObjectActiveControl = false;
        TargetFound += OnTargetFound;
        TargetLost += OnTargetLost;
    }

    protected override void Start() {
        base.Start();
        gameObject.SetActive(false);
        loading = Instantiate(loading, transform);
        loading.transform.localPosition = Vector3.zero;
    }

    void OnTargetFound(TargetAbstractBehaviour behaviour) {//behaviour must be this object
        toCancel = false;
        Debug.Log("修改为模型" + modelId);
        gameObject.SetActive(true);
        if (transform.childCount > 0) {
            transform.GetChild(0).gameObject.SetActive(true);
        }
        UIManager._instance.OnTargetFound(modelName,modelId);

        Config.assetBundleName = assetBundleName;
        if (state == State.Downloaded) {//Assets are already Downloaded...
            ModelTransform._instance.changeModel(obj, modelId);
            UIManager._instance.OnModelDownloadComplete(modelId, bundle);
        }
        else if (state == State.NotDownloaded) {
            StartCoroutine(InstantiateObject());
        }
    }
    void OnTargetLost(TargetAbstractBehaviour behaviour) {//behaviour must be this object
        toCancel = true;
        // Deactivating the GameObject would stop the running InstantiateObject coroutine, so the
        // object stays active while a download is in progress.
        if (state != State.Downloading) {
            gameObject.SetActive(false);
        }
        if (transform.childCount > 0) {
            transform.GetChild(0).gameObject.SetActive(false);
        }
        UIManager._instance.OnTargetLost();
    }

    IEnumerator InstantiateObject() {
        state = State.Downloading;
        yield return LocalAssetBundleManager._instance.GetModel(assetBundleName, modelId, version);
        try {
            if (transform.childCount > 0) {
                Destroy(transform.GetChild(0).gameObject);
            }
            bundle = LocalAssetBundleManager._instance.bundle;
            // Loads the prefab named after the last path part, e.g. "SPEED3000.prefab". Any
            // exception, such as from a null bundle, sets state back to NotDownloaded so the next
            // find retries.
            obj = bundle.LoadAsset<GameObject>(GetLastPartOfPath() + ".prefab");
            state = State.Downloaded;
            if (!toCancel) {
                ModelTransform._instance.changeModel(obj, modelId);
                UIManager._instance.OnModelDownloadComplete(modelId, bundle);
            }
        } catch (System.Exception e) {
            state = State.NotDownloaded;
            Config.Toast(e.Message, true);
        }

    }

    string GetLastPartOfPath() {
        string[] parts = assetBundleName.Split('/');
        return parts[parts.Length - 1];
    }

    /// <summary>
    /// Unload(true) also destroys objects already loaded from the bundle.
    /// </summary>
    public void UnloadAssetBundle() {
		if(bundle!=null)
			bundle.Unload (true);
    }
}
