/*
 * Shared info panel for the selected model, reached through the static _instance. It shows the
 * title while a model is selected and remembers that model's id, so only that model's finished
 * bundle goes into Config.assetBundle for the model view scene. On back, it unloads the bundles of
 * every registered target before returning to the page list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIManager : MonoBehaviour
{
    public static UIManager _instance;
    public Text title;
    int modelId;
    public ButtonBackListener back;

    internal List<ModelImageTargetBehaviour> imageTargets = new List<ModelImageTargetBehaviour>();
    internal List<ModelImageTargetBehaviour2> imageTargets2 = new List<ModelImageTargetBehaviour2>();


    private void Awake()
    {
        _instance = this;
        back.backEvents += delegate {
            Config.directionIsIn = false;
            UnityEngine.SceneManagement.SceneManager.LoadScene("PageList");
            // The unloads still run because LoadScene only switches the scene after this frame.
            foreach (ModelImageTargetBehaviour item in imageTargets)
            {
                item.UnloadAssetBundle();
            }
            foreach (ModelImageTargetBehaviour2 item in imageTargets2)
            {
                item.UnloadAssetBundle();
            }
        };
    }
    // Use this for initialization
    void Start()
    {
        this.enabled = false;
        // Hidden until the first model is selected.
        gameObject.SetActive(false);
    }

    internal void OnTargetFound(string title, int modelId)
    {
        this.title.text = title;
        this.modelId = modelId;
        gameObject.SetActive(true);
    }

    internal void OnTargetLost()
    {
        gameObject.SetActive(false);
        // -1 matches no model, so a load that finishes after deselection does not touch
        // Config.assetBundle.
        modelId = -1;
    }

    internal void OnModelDownloadComplete(int modelId, AssetBundle assetbundle)
    {
        // Only the bundle of the model on screen is kept, e.g. model 7 finishing while model 9 is
        // shown is ignored.
        if (this.modelId == modelId)
        {
            Config.assetBundle = assetbundle;
        }
    }

    public void OnViewModelClicked()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("ModelView");
    }
}
