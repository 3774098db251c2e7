using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookListStartup : MonoBehaviour {
    public GameObject bookItem;
    public GameObject bookParent;
    public ButtonBackListener back;
    public Text copyrightUI;
    internal string copyright = " ";
    // Use this for initialization
    void Start () {
        AndroidStatusBar.statusBarState = AndroidStatusBar.States.TranslucentOverContent;
        StartCoroutine(DownloadBookList());
        back.backEvents += delegate {
            Application.Quit();
        };
        // This runs before the reply is handled, because the coroutine started above first waits
        // on its request, so the loop sees the right value.
        Config.isTestUser = Config.group_id == 1;
    }

    bool legalTest(int book_id) {
        return book_id >= 13 && book_id <= 16;
    }

    IEnumerator DownloadBookList() {
        WWWForm form = new WWWForm();
        form.AddField("group_id", Config.group_id);
        WWW postData = new WWW(Config.baseURL + "/query_available_books.php", form);
        yield return postData;
        if (postData.error != null) {
            Debug.Log(postData.error);
        } else {
            Debug.Log(postData.text);
            BookList list = JsonUtility.FromJson<BookList>(postData.text);
            int fctBookId = 0;
            // Loops up to count rather than books.Length, so it relies on the server's count
            // matching the array.
            for (int i = 0; i < list.count; i++) {
                if (list.books[i].group_id != Config.group_id) {
                    continue;
                }
                if (fctBookId == 0) {
                    fctBookId = list.books[i].id;
                }
                GameObject item = Instantiate(bookItem, bookParent.transform);
                BookItem book = item.GetComponent<BookItem>();

                // A test user's books outside 13 to 16 get group_id 0. That differs from
                // Config.group_id (1), so BookItem greys those books out and disables them.
                if (Config.isTestUser && !legalTest(list.books[i].id)) {
                    book.group_id = 0;
                } else {
                    book.group_id = list.books[i].group_id;
                }
                book.book_id = list.books[i].id;
                book.cover = list.books[i].cover;
                // A leading '*' marks a non-AR book, and the star is dropped from the shown name.
                // Example: "*Reader" shows "Reader" with is_ar false.
                if (list.books[i].name.StartsWith("*")) {
                    book.book_name = list.books[i].name.Substring(1);
                    book.is_ar = false;
                } else {
                    book.book_name = list.books[i].name;
                    book.is_ar = true;
                }
            }
            if (fctBookId != 0) {
                StartCoroutine(DownloadCopyright(fctBookId));
            }
        }
    }

    IEnumerator DownloadCopyright(int book_id) {
        Debug.Log("正在下载" + book_id + "的版权");
        WWWForm form = new WWWForm();
        form.AddField("book_id", book_id);
        WWW postData = new WWW(Config.baseURL + "/query_copyright.php", form);
        yield return postData;
        if (postData.error != null) {
            Debug.Log(postData.error);
        } else {
            Debug.Log(postData.text);
            copyright = postData.text;
        }
        // Runs on error too, so the footer then shows the default single space. Each "<br>" in the
        // reply becomes a line break.
        copyrightUI.text = copyright.Replace("<br>","\n");
    }

	// Update is called once per frame
	void Update () {
		
	}
}
