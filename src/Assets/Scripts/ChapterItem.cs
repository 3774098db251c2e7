/*
 * One chapter tile: it shows the name, disables and dims closed chapters, and on click stores the
 * chapter in Config and opens the page list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ChapterItem : MonoBehaviour {
    public int chapter_id;
    public string chapter_name;
    public bool open;

	// Use this for initialization
	void Start () {
        transform.GetChild(0).GetComponent<Text>().text = chapter_name;
        GetComponent<Button>().interactable = open;
        if (!open) {
            transform.GetChild(0).GetComponent<Text>().color = new Color(0, 0, 0, 0.5f);
        }
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnClick()
    {
        // Needed because ChapterListStartup can call OnClick from code, not only through the
        // button.
        if (!open) {
            Config.Toast("本章节尚未开放!", false);
            return;
        }
        Config.chapter_name = chapter_name;
        Config.chapter_id = chapter_id;
        Config.directionIsIn = true;
        SceneManager.LoadScene("PageList");
    }
}
