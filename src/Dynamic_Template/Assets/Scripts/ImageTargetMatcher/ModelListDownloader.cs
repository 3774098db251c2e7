/*
 * Builds EasyAR image targets for the models of the current page. It posts Config.page_id to
 * query_models.php, parses the JSON reply into NewModelList and, for each model, creates a
 * GameObject with a ModelImageTargetBehaviour bound to the scene's image tracker. Each target
 * image is taken from a disk cache under the temporary cache path, or else downloaded, saved there
 * as PNG and then applied. A target is enabled only once its image is set, and a progress label
 * counts finished images and hides when all are in.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
/// <summary>
/// Shape of the model list reply as filled by JsonUtility; count is how many entries of models the
/// loops read.
/// </summary>
[System.Serializable]
public class NewModelList
{
    public string message;
    public int result;
    public int count;

    public NewModel[] models;
}
[System.Serializable]
public class NewModel
{
    public int id;
    public string name;
    public string file_path;
    public string image_target_path;
    public string thumbnail;
    public int version;
    public int weight;
}
public class ModelListDownloader : MonoBehaviour
{
    public GameObject loadingPrefab;
    public Text progress;

    string cacheDir;
    void Awake()
    {
        if (cacheDir == null)
        {
            // Cache folder for target images, created here so later writes find it.
            cacheDir = Application.temporaryCachePath + "/image_target";
        }
        if (!System.IO.Directory.Exists(cacheDir))
        {
            System.IO.Directory.CreateDirectory(cacheDir);
        }
    }
    void Start()
    {
        StartCoroutine(DownloadModelList());
        // No per-frame work is needed; disabling the component does not stop the coroutine.
        this.enabled = false;
    }

    IEnumerator DownloadModelList()
    {
        WWWForm form = new WWWForm();
        form.AddField("page_id", Config.page_id);
        WWW postData = new WWW(Config.baseURL + "/query_models.php", form);
        yield return postData;

        if (postData.error != null)
        {
            Debug.LogError(postData.error);
        }
        else
        {
            Debug.Log(postData.text);
            NewModelList list = JsonUtility.FromJson<NewModelList>(postData.text);
            CreateImageTargets(list);
        }
    }

    int cur = 0;
    int total = 0;
    private void CreateImageTargets(NewModelList list)
    {
        EasyAR.ImageTrackerBehaviour easyarTracker = FindObjectOfType<EasyAR.ImageTrackerBehaviour>();

        UIManager._instance.imageTargets.Clear();
        cur = 0;
        total = list.count;
        for (int i = 0; i < list.count; ++i)
        {
            GameObject obj = new GameObject("IMAGE_TARGET_" + list.models[i].name);
            // Targets are spaced 2 units apart on x, e.g. the fourth model sits at x = 6.
            obj.transform.localPosition = new Vector3(2 * i, 0, 0);
            ModelImageTargetBehaviour behaviour = obj.AddComponent<ModelImageTargetBehaviour>();
            UIManager._instance.imageTargets.Add(behaviour);

            // Stays disabled until its target image has been set.
            behaviour.enabled = false;
            behaviour.modelName = list.models[i].name;
            behaviour.assetBundleName = list.models[i].file_path;
            behaviour.modelId = list.models[i].id;
            behaviour.version = list.models[i].version;

            behaviour.Bind(easyarTracker);
            behaviour.loading = loadingPrefab;
            // A cached image is applied and counted at once; otherwise the download counts it when
            // it succeeds.
            if (!LoadFromLocal(list.models[i].image_target_path, behaviour))
                StartCoroutine(DownloadImage(list.models[i].image_target_path, list.models[i].id, list.models[i].name, behaviour));
            else
                DownloadImageSuccess();
        }
        progress.text = "开始加载图片";
    }

    /// <summary>
    /// Only successful loads are counted, and the label is hidden once cur reaches total.
    /// </summary>
    private void DownloadImageSuccess()
    {
        ++cur;
        progress.text = "正在加载图片[" + (cur + 1) + "/" + total + "]";
        if (cur == total)
            progress.gameObject.SetActive(false);
    }

    private bool LoadFromLocal(string filename, ModelImageTargetBehaviour targetBehaviour)
    {
        // The cache name is BookItem.fakeHash of the server path with each '/' replaced by '1', so
        // lookup and download always agree on the file.
        string filePath = cacheDir + "/" + BookItem.fakeHash(filename.Replace('/', '1'));
        if (System.IO.File.Exists(filePath))
        {
            Debug.Log("本地加载ImageTarget: " + filePath);
            try
            {
                targetBehaviour.SetupWithImage(filePath, EasyAR.StorageType.Absolute, "local^_^", new Vector2());
                targetBehaviour.enabled = true;
                return true;
            }
            catch
            {
                // Any error applying the cached file falls back to downloading the image again.
                return false;
            }
        }
        return false;
    }
    IEnumerator DownloadImage(string image_target_name, int model_id, string model_name, ModelImageTargetBehaviour targetBehaviour)
    {
        string imgPath = Config.baseImageURL + "/image_target" + "/" + image_target_name;
        WWW www = new WWW(imgPath);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError(www.error);
            // On a network error nothing is cached, the target stays disabled and is not counted.
            yield break;
        }
        string filePath = cacheDir + "/" + BookItem.fakeHash(image_target_name.Replace('/', '1'));
        // The texture is re-encoded as PNG before saving, whatever format the server sent.
        System.IO.File.WriteAllBytes(filePath, www.texture.EncodeToPNG());
        targetBehaviour.SetupWithImage(filePath, EasyAR.StorageType.Absolute, "haha^_^", new Vector2());
        targetBehaviour.enabled = true;
        DownloadImageSuccess();
    }
}
