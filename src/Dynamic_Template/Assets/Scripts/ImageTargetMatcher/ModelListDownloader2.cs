/*
 * Builds the non-AR model list. It posts the page id with not_ar set to query_models.php, gives
 * each model a sort weight from its dash-separated name and sorts ascending by it. It then
 * creates, for each model, a ModelImageTargetBehaviour2 and a ModelItem list entry linked to it.
 * Thumbnails come from a cache under the temporary cache path or are downloaded, saved as PNG and
 * shown.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
public class ModelListDownloader2 : MonoBehaviour
{
    public GameObject loadingPrefab;
    public GameObject modelItemUI;
    public GameObject modelItemUIParents;

    string cacheDir;
    void Awake()
    {
        if (cacheDir == null)
        {
            cacheDir = Application.temporaryCachePath + "/thumbnails";
        }
        if (!System.IO.Directory.Exists(cacheDir))
        {
            System.IO.Directory.CreateDirectory(cacheDir);
        }
    }
    void Start()
    {
        StartCoroutine(DownloadModelList());
        this.enabled = false;
    }

    IEnumerator DownloadModelList()
    {
        WWWForm form = new WWWForm();
        form.AddField("page_id", Config.page_id);
        form.AddField("not_ar", 1);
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
            CreateImageItem(list);
        }
    }

    /// <summary>
    /// The first part weighs its number times 10000, or 100000 × 10000 = 1,000,000,000 when it is
    /// not a number, which puts such names after numbered ones.
    /// </summary>
    int FirstPartWeight(string name)
    {
        int ret = 100000;
        int parsed;
        if (int.TryParse(name, out parsed))
        {
            ret = parsed;
        }
        return ret * 10000;
    } 
    /// <summary>
    /// The second part weighs n × 100 for a number n; a trailing letter a to i adds 0 to 8 to the
    /// weight of the rest, e.g. "2b" gives 200 + 1 = 201; anything else weighs 9999.
    /// </summary>
    int SecondPartWeight(string name)
    {
        int ret = 0;
        if (int.TryParse(name, out ret))
        {
            return ret * 100;
        }
        if (name.Length > 0 && name[name.Length - 1] >= 'a' && name[name.Length - 1] <= 'i')
        {
            return SecondPartWeight(name.Substring(0, name.Length - 1)) + (name[name.Length - 1] - 'a');
        }
        return 9999;
    }
    /// <summary>
    /// The third part weighs its number, or 99 when it is not a number.
    /// </summary>
    int ThirdPartWeight(string name)
    {
        int ret = 0;
        if (int.TryParse(name, out ret))
        {
            return ret;
        }
        return 99;
    }


    private void CreateImageItem(NewModelList list)
    {
        UIManager._instance.imageTargets.Clear();
        int length = list.models.Length;
        for (int i = 0; i < length; ++i)
        {
            // Example: "3-2b-5" gives 30000 + 201 + 5 = 30206 and "3-10" gives 30000 + 1000 =
            // 31000, so "3-2b-5" sorts first.
            string[] arr = list.models[i].name.Split('-');
            if(arr.Length >= 3)
            {
                int first = FirstPartWeight(arr[0]);
                int second = SecondPartWeight(arr[1]);
                int third = ThirdPartWeight(arr[2]);
                list.models[i].weight = first + second + third;
            }
            if (arr.Length == 2)
            {
                int first = FirstPartWeight(arr[0]);
                int second = SecondPartWeight(arr[1]);
                list.models[i].weight = first + second;
            }

            else if (arr.Length == 1)
            {
                list.models[i].weight = FirstPartWeight(arr[0]);
            }
            else if (name.Length == 0)
            {
                list.models[i].weight = int.MaxValue;
            }
        }

        // The targets and list entries below are created in this ascending weight order.
        Array.Sort(list.models, new AscComparer());
        for (int i = 0; i < list.count; ++i)
        {
            

            GameObject obj = new GameObject("IMAGE_TARGET_" + list.models[i].name);
            obj.transform.localPosition = new Vector3(2 * i, 0, 0);
            ModelImageTargetBehaviour2 behaviour = obj.AddComponent<ModelImageTargetBehaviour2>();
            // Registered in imageTargets2 so the UIManager back handler can unload this model's
            // bundle.
            UIManager._instance.imageTargets2.Add(behaviour);

            behaviour.modelName = list.models[i].name;
            behaviour.assetBundleName = list.models[i].file_path;
            behaviour.modelId = list.models[i].id;
            behaviour.version = list.models[i].version;
            behaviour.loading = loadingPrefab;


            // Each entry is appended under the list parent, so sibling order follows the sorted
            // order.
            GameObject modelItemUIObj = GameObject.Instantiate(modelItemUI, modelItemUIParents.transform);
            ModelItem modelItem = modelItemUIObj.GetComponent<ModelItem>();
            modelItem.model_name = list.models[i].name;
            modelItem.id = list.models[i].id;
            modelItem.behaviour = behaviour;
            modelItem.Setup();

            // A cached thumbnail is shown at once; otherwise it is downloaded in the background.
            if(!LoadFromLocal(list.models[i].thumbnail, modelItem))
                StartCoroutine(DownloadImage(list.models[i].thumbnail, list.models[i].id, list.models[i].name, modelItem));
        }
    }

    private bool LoadFromLocal(string filename, ModelItem modelItemUI)
    {
        // Same cache naming rule as the image targets, but in the thumbnails folder.
        string filePath = cacheDir + "/" + BookItem.fakeHash(filename.Replace('/', '1'));
        if (System.IO.File.Exists(filePath))
        {
            Debug.Log("本地加载缩略图: " + filePath);
            try
            {
                modelItemUI.SetupWithImage(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        return false;
    }
    IEnumerator DownloadImage(string image_target_name, int model_id, string model_name, ModelItem modelItemUI)
    {
        // Thumbnails are fetched from Config.baseImageURL under /thumbnail plus the server path.
        string imgPath = Config.baseImageURL +"/thumbnail"+ "/" + image_target_name;
        WWW www = new WWW(imgPath);
        yield return www;
        if (www.error != null)
        {
            Debug.LogError(www.error);
            // On a network error the entry keeps its prefab sprite and nothing is cached.
            yield break;
        }
        string filePath = cacheDir + "/" + BookItem.fakeHash(image_target_name.Replace('/', '1'));
        System.IO.File.WriteAllBytes(filePath, www.texture.EncodeToPNG());
        modelItemUI.SetupWithImage(filePath);
    }
}
/// <summary>
/// Orders NewModel objects by ascending weight for Array.Sort over the model array.
/// </summary>
public class AscComparer : System.Collections.IComparer
{
    public int Compare(object x, object y)
    {
        NewModel xInfo = (NewModel)x;
        NewModel yInfo = (NewModel)y;
        return xInfo.weight - yInfo.weight;
    }
}
