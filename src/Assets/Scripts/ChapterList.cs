/*
 * JSON shape of the chapter-list reply: a count plus chapters with id, name and open flag.
 */
using UnityEngine;

[System.Serializable]
public class ChapterList {
    public int count;
    public Chapter[] chapters;
}

[System.Serializable]
public class Chapter {
    public int id;
    public string name;
    public bool open;
}
