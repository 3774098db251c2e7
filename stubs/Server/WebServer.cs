// Replacement for the app's web server: the PHP endpoints answered from data.json, and the files under www/.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public class WebServer {
    readonly HttpListener listener = new HttpListener();
    readonly string folder;
    public readonly JsonObject data;

    public WebServer(string folder, int port) {
        this.folder = folder;
        data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "data.json"))).AsObject();
        listener.Prefixes.Add("http://localhost:" + port + "/");
    }

    static void Main(string[] args) {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        new WebServer(AppContext.BaseDirectory, port).Start();
        Console.WriteLine("Serving on http://localhost:" + port);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start() {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() {
        listener.Close();
    }

    void Serve() {
        while (listener.IsListening) {
            HttpListenerContext context;
            try {
                context = listener.GetContext();
            } catch (Exception) {
                return;
            }
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            string text = Answer(context.Request.Url.AbsolutePath, form);
            string file = Path.Combine(folder, "www", context.Request.Url.AbsolutePath.TrimStart('/'));
            byte[] body = text != null ? Encoding.UTF8.GetBytes(text) : File.Exists(file) ? File.ReadAllBytes(file) : null;
            if (body == null) {
                context.Response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("Not Found");
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    string Answer(string path, NameValueCollection form) {
        switch (path) {
            case "/login.php": return Login(form["username"], form["password"], form["key"]);
            case "/change_password.php": return ChangePassword(form["username"], form["old"], form["new"]);
            case "/query_available_books.php": return List(Rows("books", "group_id", form["group_id"]), "books", "group_id", "id", "name", "cover", "cr").ToJsonString();
            case "/query_copyright.php": return Rows("books", "id", form["book_id"]).Select(b => (string)b["cr"]).FirstOrDefault() ?? "";
            case "/query_available_chapters.php": return List(Rows("chapters", "book_id", form["book_id"]), "chapters", "id", "name", "open").ToJsonString();
            case "/query_available_pages.php": return List(Rows("pages", "chapter_id", form["chpater_id"]), "pages", "id", "name", "open").ToJsonString();
            case "/query_models.php":
                IEnumerable<JsonNode> rows = Rows("models", "page_id", form["page_id"]).Where(m => form["not_ar"] == "1" || (string)m["image_target_path"] != "");
                JsonObject models = List(rows, "models", "id", "name", "file_path", "image_target_path", "thumbnail", "version");
                models["message"] = "ok";
                models["result"] = 1;
                return models.ToJsonString();
            default: return null;
        }
    }

    string Login(string username, string password, string key) {
        JsonNode user = Rows("users", "username", username).FirstOrDefault();
        if (user == null) {
            return new JsonObject { ["result"] = 901 }.ToJsonString();
        }
        if (key != null ? key != Key(user) : password != (string)user["password"]) {
            return new JsonObject { ["result"] = 902 }.ToJsonString();
        }
        JsonObject answer = Pick(user, "nickname", "group_id", "group_name");
        answer["result"] = 1;
        answer["pw_key"] = Key(user);
        return answer.ToJsonString();
    }

    string ChangePassword(string username, string old, string password) {
        JsonNode user = Rows("users", "username", username).FirstOrDefault();
        if (user == null || string.IsNullOrEmpty(password)) {
            return "missing user or new password";
        }
        if (old != (string)user["password"]) {
            return "incorrect";
        }
        user["password"] = password;
        return "success";
    }

    static string Key(JsonNode user) {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(user["username"] + ":" + user["password"]));
        return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
    }

    IEnumerable<JsonNode> Rows(string table, string key, string value) {
        return data[table].AsArray().Where(row => row[key].ToString() == value);
    }

    static JsonObject List(IEnumerable<JsonNode> rows, string name, params string[] fields) {
        JsonNode[] picked = rows.Select(row => (JsonNode)Pick(row, fields)).ToArray();
        return new JsonObject { ["count"] = picked.Length, [name] = new JsonArray(picked) };
    }

    static JsonObject Pick(JsonNode row, params string[] fields) {
        var picked = new JsonObject();
        foreach (string field in fields) {
            picked[field] = row[field]?.DeepClone();
        }
        return picked;
    }
}
