/*
 * Serializable records for the asset manifest: a wrapper array of items, each with id, file,
 * version and a loaded bundle.
 */
using UnityEngine;

[System.Serializable]
public class Assets {
    public AssetItem[] assets;
}

[System.Serializable]
public class AssetItem {
    public int id;
    public string file;
    public int version;
    public AssetBundle assetbundle;

    public override string ToString() {
        // Writes JSON with id, file and version only, leaving out the bundle.
        return string.Format("{{\"id\":{0},\"file\":\"{1}\",\"version\":{2}}}", id, file, version);
    }
}
