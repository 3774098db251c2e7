/*
 * Builds the chapter list for the book chosen in Config. It posts book_id, parses the reply into a
 * ChapterList and creates a ChapterItem for each chapter. For test users, every chapter is closed
 * except fixed ones per book. When a normal user's book has exactly one open chapter, the list is
 * skipped: coming forward opens that chapter, and coming back returns to the book list. The back
 * button sets directionIsIn false and loads Booklist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ChapterListStartup : MonoBehaviour {
    public Text title;
    public GameObject chpaterItem;
    public GameObject chpaterParent;
    public ButtonBackListener back;

    // Use this for initialization
    void Start () {
        title.text = Config.book_name;
        AndroidStatusBar.statusBarState = AndroidStatusBar.States.TranslucentOverContent;
        back.backEvents += backEvent;
        StartCoroutine(DownloadChapterList());
	}

    void backEvent() {
        // directionIsIn is the flag the single-chapter skip below checks to choose between opening
        // the chapter and going back.
        Config.directionIsIn = false;
        SceneManager.LoadScene("Booklist");
    }

    IEnumerator DownloadChapterList() {
        WWWForm form = new WWWForm();
        form.AddField("book_id", Config.book_id);
        WWW postData = new WWW(Config.baseURL + "/query_available_chapters.php", form);
        yield return postData;
        if (postData.error != null) {
            Debug.Log(postData.error);
        } else {
            Debug.Log(postData.text);
            ChapterList list = JsonUtility.FromJson<ChapterList>(postData.text);
            ChapterItem lItem = null;
            for (int i = 0; i < list.count; i++) {
                GameObject item = Instantiate(chpaterItem, chpaterParent.transform);
                lItem = item.GetComponent<ChapterItem>();
                lItem.chapter_name = list.chapters[i].name;
                lItem.chapter_id = list.chapters[i].id;
                lItem.open = list.chapters[i].open;
                // Test-user limits: book 13 keeps only chapter 27, 14 keeps 33 and 38, 15 keeps 39
                // and 16 keeps 46. The kept chapters still follow the server's open flag, and
                // other books are left as the server sent them.
                if (Config.isTestUser) {
                    int id = list.chapters[i].id;
                    if (Config.book_id == 13) {
                        if (id != 27) {
                            lItem.open = false;
                        }
                    } else if (Config.book_id == 14) {
                        if (id == 33 || id == 38) {

                        } else {
                            lItem.open = false;
                        }
                    } else if (Config.book_id == 15) {
                        if (id != 39) {
                            lItem.open = false;
                        }
                    } else if (Config.book_id == 16) {
                        if (id != 46) {
                            lItem.open = false;
                        }
                    }
                }
            }
            // With a count of 1, lItem is the only tile, and it is hidden so the list is never
            // seen before the scene changes.
            if (!Config.isTestUser && list.count == 1 && list.chapters[0].open) {
                lItem.gameObject.SetActive(false);
                if (Config.directionIsIn) {
                    if (lItem != null) {
                        lItem.OnClick();
                    }
                } else {
                    // When arriving backwards, opening the chapter again would send the user
                    // forward, so this goes on back to the book list.
                    backEvent();
                }
            }
        }
    }

	// Update is called once per frame
	void Update () {
		
	}
}
