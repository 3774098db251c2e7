/*
 * JSON shape of the book-list reply: a count plus the book records.
 */
using UnityEngine;

[System.Serializable]
public class BookList {
    public int count;
    public Book[] books;
}

[System.Serializable]
public class Book {
    public int group_id;
    public int id;
    public string name;
    public string cover;
    public string cr;
}
