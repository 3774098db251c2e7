/*
 * Loads the pages of the current chapter and lists them. It posts Config.chapter_id to
 * query_available_pages.php, parses the JSON into PageList and instantiates one PageItem per page.
 * The back button and the single-page case both read Config.directionIsIn to tell moving forward
 * from returning, so a chapter with one page is passed through in both directions.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

[System.Serializable]
public class PageList
{
    public int count;
    public Page[] pages;
}
[System.Serializable]
public class Page
{
    public int id;
    public string name;
    public bool open;
}

public class PageListStartup : MonoBehaviour
{
    public Text title;
    public GameObject pageItem;
    public GameObject pageParent;
    public ButtonBackListener back;
    void Start()
    {
        title.text = Config.chapter_name;
        AndroidStatusBar.statusBarState = AndroidStatusBar.States.TranslucentOverContent;
        StartCoroutine(DownloadPageList());
        back.backEvents += backEvent;
    }

    void backEvent()
    {
        // UIManager's back handler also clears this flag, so returning from a single-page
        // chapter's model list arrives here with it false and continues straight to the chapter
        // list.
        Config.directionIsIn = false;
        SceneManager.LoadScene("ChapterList");
    }

    IEnumerator DownloadPageList()
    {
        WWWForm form = new WWWForm();
        form.AddField("chpater_id", Config.chapter_id);
        WWW postData = new WWW(Config.baseURL + "/query_available_pages.php", form);
        yield return postData;

        if (postData.error != null)
        {
            Debug.Log(postData.error);
        }
        else
        {
            Debug.Log(postData.text);
            PageList list = JsonUtility.FromJson<PageList>(postData.text);
            PageItem onlyShowPage = null;
            for (int i = 0; i < list.count; ++i)
            {
                GameObject obj = GameObject.Instantiate(pageItem, pageParent.transform);
                PageItem item = obj.GetComponent<PageItem>();
                // Ends up holding the last item created, which is the only one when count is 1.
                onlyShowPage = item;
                item.page_name = list.pages[i].name;
                item.page_id = list.pages[i].id;
            }
            // 只有一页时跳过列表：进入时直接打开该页，返回时直接回到章节列表
            if(list.count == 1)
            {
                onlyShowPage.gameObject.SetActive(false);
                if (Config.directionIsIn)
                {
                    if (onlyShowPage != null)
                    {
                        onlyShowPage.OnClick();
                    }
                }
                else
                {
                    backEvent();
                }
            }
        }
    }
}
