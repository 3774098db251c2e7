/*
 * List entry for one model: it shows the model's name and thumbnail and, on click, moves the
 * selection to itself by calling OnTargetLost on the previous entry's behaviour and OnTargetFound
 * on its own, with the selection held in static fields shared by every entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ModelItem : MonoBehaviour {
    static int selected_id = -1;
    internal int id;
    internal string model_name;
    internal ModelImageTargetBehaviour2 behaviour;
    private static ModelItem selected_item;
    // Use this for initialization
    void Awake()
    {
        // Each entry's Awake clears the shared selection, so a freshly built list starts with
        // nothing chosen.
        selected_id = -1;
        selected_item = null;
    }
    // Use this for initialization
    void Start () {
        this.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnClick()
    {
        // Clicking the entry that is already chosen does nothing.
        if (selected_id == id)
            return;
        if(selected_item != null)
        {
            selected_item.behaviour.OnTargetLost();
        }
        behaviour.OnTargetFound();
        selected_id = id;
        selected_item = this;
    }

    internal void Setup()
    {
        transform.GetChild(0).GetComponent<Text>().text = model_name;
    }

    internal void SetupWithImage(string filePath)
    {
        try
        {
            // Child 1 holds the thumbnail Image; a missing or unreadable file is only logged and
            // the old sprite stays.
            transform.GetChild(1).GetComponent<Image>().sprite = SplashImageLoader.getImageByte(filePath);
        }
        catch (Exception e)
        {
            Debug.Log("加载缩略图失败 " + e);
        }
    }
}
