/*
 * One entry of the page list: it shows the page name and, on click, stores the page id in Config
 * and opens the AR model scene or the non-AR one depending on Config.is_ar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PageItem : MonoBehaviour {
    public string page_name;
    public int page_id;
	// Use this for initialization
	void Start () {

        // Start runs after the creator has set page_name, so the label shows it.
        transform.GetChild(0).GetComponent<Text>().text = page_name;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnClick()
    {
        Config.page_id = page_id;
        if(Config.is_ar)
            SceneManager.LoadScene("ModelSelect");
        else
            SceneManager.LoadScene("ModelSelect3");
    }
}
