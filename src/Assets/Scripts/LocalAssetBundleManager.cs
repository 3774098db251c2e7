/*
 * Caches model AssetBundles under the persistent data folder and keeps a JSON manifest
 * (manifest.dat) with the id, file and version of each cached bundle. GetModel is the entry point.
 * It looks the id up in the manifest and downloads the bundle files when they are absent, older or
 * renamed. It then loads from the local copy and falls back to loading straight from the server
 * when that fails. Results come back through the public bundle field and the flag fields, not
 * return values, so a caller reads bundle after yielding on GetModel, and each run overwrites
 * bundle. The manifest is read in Start and rewritten whenever an entry changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

public class LocalAssetBundleManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake. ModelImageTargetBehaviour reaches the manager through this field.
    /// </summary>
    public static LocalAssetBundleManager _instance;
    /// <summary>
    /// In-memory copy of manifest.dat, searched linearly by id in GetModel.
    /// </summary>
    LinkedList<AssetItem> assetList = new LinkedList<AssetItem>();
    string assetFolder;
    /// <summary>
    /// Config.baseFolderForInternet plus "/assets". LoadModelFromLocal loads bundles by URI from
    /// this base, while downloads are written under assetFolder.
    /// </summary>
    string assetFolderForInternet;
    string recordFile;


    /// <summary>
    /// These flags are set by the step coroutines and read by GetModel after each yield: whether
    /// the download succeeded, whether the local load found the prefab, and whether the server load
    /// finished.
    /// </summary>
    bool flag_DownloadModel = false;
    bool flag_LoadModelFromLocal = false;
    bool flag_LoadModelFromInternet = false;
    public bool flag_GetModel = false;

    /// <summary>
    /// The bundle from the most recent load step, read by callers after GetModel ends.
    /// </summary>
    public AssetBundle bundle;
    private void Awake() {
        _instance = this;
        assetFolder = Application.persistentDataPath + "/assets";
        assetFolderForInternet = Config.baseFolderForInternet + "/assets";
        Debug.Log("资源包文件夹: " + assetFolder);
        if (!Directory.Exists(assetFolder)) {
            Directory.CreateDirectory(assetFolder);
        }
        recordFile = assetFolder + "/manifest.dat";
    }
    // Use this for initialization
    void Start () {
        // Until this runs, assetList is empty and GetModel treats every id as uncached.
        ReadAssetListFromFile();
    }

    // Update is called once per frame
    void Update () {
		
	}

    /// <summary>
    /// 如果本地存在资源包就从本地获取资源包，如果没有就从服务器下载资源包
    /// </summary>
    /// <param name="assetBundleName">资源包的全名，应该长下面这样:android/SPEED3000/SPEED3000</param>
    public IEnumerator GetModel(string assetBundleName, int id, int version) {//id为模型对应的在web服务器其中的ID
        AssetItem theAsset = null;
        foreach (var asset in assetList) {
            if (asset.id == id) {
                theAsset = asset;
                break;
            }
        }
        if (theAsset != null) {
            Debug.Log("本地存在" + assetBundleName);
            // Downloads again when the requested version is newer or the bundle path changed. For
            // example, a cached version 2 with version 3 requested, or the same version under a
            // new path.
            if (version > theAsset.version || !theAsset.file.Equals(assetBundleName)) {
                //按顺序执行以下3个功能
                yield return DownloadModel(assetBundleName);//下载AssetBundle到本地
                yield return LoadModelFromLocal(assetBundleName);//从本地加载AssetBundle
                if (!flag_LoadModelFromLocal) {
                    yield return LoadModelFromInternet(assetBundleName);
                }
                //记录要下载的文件的版本信息、ID信息，和文件本身的名称，注意检查是否已经存在这个信息(因为可能存在更新，更新文件的版本号和文件名称)
                if (flag_DownloadModel) {
                    // The manifest is updated only if flag_DownloadModel is still true. Any failed
                    // request clears it, so after a failed download the old version stays recorded
                    // and the download is retried next time.
                    theAsset.version = version;
                    theAsset.file = assetBundleName;
                    //将记录信息写入本地记录文件
                    SaveAssetListToFile();
                }
                theAsset.assetbundle = bundle;
            } else {
                yield return LoadModelFromLocal(assetBundleName);//从本地加载AssetBundle
                // The record exists but the local bundle can't be loaded, so the entry is dropped
                // and the manifest rewritten before loading from the server.
                if (!flag_LoadModelFromLocal) {
                    //本地记录还在，但是资源丢失了，那么就从网上下载
                    //移除记录
                    assetList.Remove(theAsset);
                    //写入记录
                    SaveAssetListToFile();
                    yield return LoadModelFromInternet(assetBundleName);
                }
                theAsset.assetbundle = bundle;
            }
        } else {
            Debug.Log("本地不存在" + assetBundleName);
            yield return DownloadModel(assetBundleName);//下载AssetBundle到本地
            yield return LoadModelFromLocal(assetBundleName);//从本地加载AssetBundle
            // A new entry is recorded only when the local load found the prefab. Otherwise nothing
            // is saved and the server copy is used, so the next call tries the download again.
            if (flag_LoadModelFromLocal) {
                //记录要下载的文件的版本信息、ID信息，和文件本身的名称
                AssetItem item = new AssetItem();
                item.version = version;
                item.id = id;
                item.file = assetBundleName;
                assetList.AddLast(item);
                //将记录信息写入本地记录文件
                SaveAssetListToFile();
                item.assetbundle = bundle;

            } else {
                yield return LoadModelFromInternet(assetBundleName);
            }
        }
    }

    /// <summary>
    /// Fetches four files into assetFolder/penultimate: the folder's own bundle and manifest (named
    /// after the folder's last part), then the named bundle and its manifest. Example:
    /// "SPEED3000/SPEED3000 FCT" fetches SPEED3000, SPEED3000.manifest, "SPEED3000 FCT" and
    /// "SPEED3000 FCT.manifest" from baseURL/AssetBundles/Android/SPEED3000/.
    /// </summary>
    IEnumerator DownloadModel(string assetsBundleName) {//assetsBundleName:android/SPEED3000/SPEED3000  or  SPEED3000/SPEED3000 FCT
        Debug.Log("正在从网络上下载模型文件(尚未加载)");
        Config.Toast("正在从网络上下载模型文件(尚未加载)", true);
        // Reset first, so a path rejected below leaves the download marked as failed.
        flag_DownloadModel = false;
        string penultimate;
        string last;
        GetLastTwoPaths(assetsBundleName, out penultimate, out last);

        // Stops before any folder is created when the name resolves outside assetFolder, for
        // example through ".." parts.
        if (!IsInsideAssetFolder(assetFolder + "/" + penultimate + "/" + last)) {
            Debug.Log("资源包路径不在资源包文件夹内: " + assetsBundleName);
            yield break;
        }

        Debug.Log("即将创建文件夹 " + assetFolder + "/" + penultimate);
        if (!Directory.Exists(assetFolder + "/" + penultimate)) {
            Directory.CreateDirectory(assetFolder + "/" + penultimate);
        }
        // Set before the downloads start. DownloadFile clears it on a request error, and the
        // remaining files are still attempted.
        flag_DownloadModel = true;

        string internetfrom = Config.baseURL + "/AssetBundles/Android/" + penultimate + "/" + GetLastPartOfPath(penultimate);
        string localto = assetFolder + "/" + penultimate + "/" + GetLastPartOfPath(penultimate);
        Debug.Log("正在下载" + internetfrom + "到" + localto);
        yield return DownloadFile(internetfrom, localto);

        internetfrom = Config.baseURL + "/AssetBundles/Android/" + penultimate + "/" + GetLastPartOfPath(penultimate) + ".manifest";
        localto = assetFolder + "/" + penultimate + "/" + GetLastPartOfPath(penultimate) + ".manifest";
        Debug.Log("正在下载" + internetfrom + "到" + localto);
        yield return DownloadFile(internetfrom, localto);


        internetfrom = Config.baseURL + "/AssetBundles/Android/" + penultimate + "/" + last;
        localto = assetFolder + "/" + penultimate + "/" + last;
        Debug.Log("正在下载" + internetfrom + "到" + localto);
        yield return DownloadFile(internetfrom, localto);

        internetfrom = Config.baseURL + "/AssetBundles/Android/" + penultimate + "/" + last + ".manifest";
        localto = assetFolder + "/" + penultimate + "/" + last + ".manifest";
        Debug.Log("正在下载" + internetfrom + "到" + localto);
        yield return DownloadFile(internetfrom, localto);
    }

    IEnumerator DownloadFile(string internet, string local) {
        // Each target path is checked again, because the file names come from the bundle name.
        if (!IsInsideAssetFolder(local)) {
            Debug.Log("文件路径不在资源包文件夹内: " + local);
            yield break;
        }
        WWW www = new WWW(internet);
        yield return www;
        if (www.error != null) {
            Debug.Log(www.error);
            flag_DownloadModel = false;
            yield break;
        }
        // Overwrites any file already at that path.
        File.WriteAllBytes(local, www.bytes);
    }

    /// <summary>
    /// Succeeds only when the bundle opens and holds the prefab named after the last path part. Any
    /// exception is only logged and leaves the flag false.
    /// </summary>
    IEnumerator LoadModelFromLocal(string assetBundleName) {//assetsBundleName: android/SPEED3000/SPEED3000 or SPEED3000/SPEED3000 FCT
        flag_LoadModelFromLocal = false;
        string uri = assetFolderForInternet + "/" + assetBundleName;
        Debug.Log("正在从本地加载模型: " + uri);
        // A crc of 0 makes Unity skip the CRC check on the bundle.
        UnityWebRequest request = UnityWebRequest.GetAssetBundle(uri, 0);
        Config.Toast("从本地加载模型" + uri, true);
        yield return request.Send();
        try {
            Debug.Log(string.Format("本地模型{0}加载完成", assetBundleName));
            bundle = DownloadHandlerAssetBundle.GetContent(request);
            try {
                GameObject obj = bundle.LoadAsset<GameObject>(GetLastPartOfPath(assetBundleName) + ".prefab");
                flag_LoadModelFromLocal = (obj != null);
            } catch (System.Exception e) {
                Debug.Log(e);
            }
        }catch(System.Exception e) {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Last resort: loads the bundle straight from the server without saving it. The flag ends true
    /// even when the load throws, so it marks that the step finished, and bundle keeps its previous
    /// value if GetContent throws.
    /// </summary>
    IEnumerator LoadModelFromInternet(string assetBundleName) {//assetsBundleName: android/SPEED3000/SPEED3000 or SPEED3000/SPEED3000 FCT
        flag_LoadModelFromInternet = false;
        string uri = Config.baseURL+"/AssetBundles/Android" + "/" + assetBundleName;
        Debug.Log("(崩溃模式)直接从网络上下载模型: " + uri);
        Config.Toast("缓存不足, 直接从网络上下载并使用", false);
        UnityWebRequest request = UnityWebRequest.GetAssetBundle(uri, 0);
        yield return request.Send();
        try {
            bundle = DownloadHandlerAssetBundle.GetContent(request);
            GameObject obj = bundle.LoadAsset<GameObject>(GetLastPartOfPath(assetBundleName) + ".prefab");
            Debug.Log(string.Format("模型{0}下载完成", assetBundleName));
            flag_LoadModelFromInternet = true;
        } catch (System.Exception e) {
            Debug.Log(e.Message);
            flag_LoadModelFromInternet = true;
        }
    }

    /// <summary>
    /// A missing file or a parse error leaves the list empty, so every model then counts as
    /// uncached.
    /// </summary>
    void ReadAssetListFromFile() {
        if (File.Exists(recordFile)) {
            string json = File.ReadAllText(recordFile);

            try {
                Assets assets = JsonUtility.FromJson<Assets>(json);
                assetList.Clear();
                for (int i = 0; i < assets.assets.Length; i++) {
                    
                    assetList.AddLast(assets.assets[i]);
                }
            } catch {
                assetList.Clear();
            }
        } else {
            assetList.Clear();
        }
    }

    /// <summary>
    /// Builds JSON by hand from AssetItem.ToString in the {"assets":[...]} shape that
    /// ReadAssetListFromFile parses. The trailing comma is removed, and an empty list gives
    /// {"assets":[]}.
    /// </summary>
    void SaveAssetListToFile() {
        StringBuilder sb = new StringBuilder();
        sb.Append("{\"assets\":[");
        foreach (var asset in assetList) {
            sb.Append(asset.ToString());
            sb.Append(',');
        }
        if (assetList.Count > 0) {
            sb.Remove(sb.Length - 1, 1);
        }
        sb.Append("]}");
        File.WriteAllText(recordFile, sb.ToString());
    }

    /// <summary>
    /// Splits at the last '/': "a/b/c" gives penultimate "a/b" and last "c". A route with no '/'
    /// makes Substring get a length of -1, which throws.
    /// </summary>
    public void GetLastTwoPaths(string route, out string penultimate, out string last) {
        string[] parts = route.Split('/');
        last = parts[parts.Length-1];
        penultimate = route.Substring(0, route.Length - last.Length - 1);
    }

    /// <summary>
    /// "a/b/c" gives "c", and a route with no '/' returns the whole string.
    /// </summary>
    public static string GetLastPartOfPath(string route) {
        string[] parts = route.Split('/');
        return parts[parts.Length - 1];
    }

    private bool IsInsideAssetFolder(string path) {
        // Appends a separator so that a sibling such as ".../assetsX" doesn't match the
        // ".../assets" prefix. GetFullPath resolves ".." before the compare.
        string root = Path.GetFullPath(assetFolder).TrimEnd('/', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, System.StringComparison.Ordinal);
    }
}
