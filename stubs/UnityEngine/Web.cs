// Stand-in for Unity's WWW and UnityWebRequest: http:// through HttpClient, file:// from disk; a request is done before the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine {
    /// <summary>
    /// Both WWW and UnityWebRequest read through Fetch, which sends a GET, posts a form's fields
    /// URL-encoded, or reads a file.
    /// </summary>
    public class WWWForm {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i) {
            AddField(fieldName, i.ToString());
        }
    }

    public class WWW {
        static readonly HttpClient client = new HttpClient();
        public readonly string error;
        public readonly byte[] bytes;

        public WWW(string url) : this(url, null) {
        }

        public WWW(string url, WWWForm form) {
            Fetch(url, form, out bytes, out error);
        }

        public string text => Encoding.UTF8.GetString(bytes);

        public Texture2D texture {
            get {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        // Returns false when the host can't be reached or the file can't be read.
        internal static bool Fetch(string url, WWWForm form, out byte[] data, out string error) {
            data = new byte[0];
            error = null;
            try {
                if (url.StartsWith("file://")) {
                    data = File.ReadAllBytes(url.Substring("file://".Length));
                    return true;
                }
                HttpResponseMessage response = form == null ? client.GetAsync(url).Result : client.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
                data = response.Content.ReadAsByteArrayAsync().Result;
                if (!response.IsSuccessStatusCode) {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                return true;
            } catch (Exception e) {
                error = (e.InnerException ?? e).Message;
                return false;
            }
        }
    }

    /// <summary>
    /// Empty here, with no isDone or progress, unlike Unity's AsyncOperation.
    /// </summary>
    public class AsyncOperation {
    }
}

namespace UnityEngine.Networking {
    public class UnityWebRequest {
        readonly string url;
        public DownloadHandler downloadHandler;
        public bool isError { get; private set; }

        public UnityWebRequest(string url) {
            this.url = url;
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc) {
            // The crc is ignored here, whereas Unity checks the downloaded bundle against a
            // nonzero crc.
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle() };
        }

        public AsyncOperation Send() {
            byte[] data;
            string error;
            isError = !WWW.Fetch(url, null, out data, out error);
            if (!isError) {
                downloadHandler.Receive(data);
            }
            return new AsyncOperation();
        }
    }

    public abstract class DownloadHandler {
        internal abstract void Receive(byte[] data);
    }

    public class DownloadHandlerTexture : DownloadHandler {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The readable flag is ignored here; Unity uses it to keep the texture readable from
        /// scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable) {
        }

        internal override void Receive(byte[] data) {
            texture = new Texture2D(2, 2);
            texture.LoadImage(data);
        }
    }

    public class DownloadHandlerAssetBundle : DownloadHandler {
        AssetBundle bundle;

        internal override void Receive(byte[] data) {
            bundle = AssetBundle.Load(data);
        }

        public static AssetBundle GetContent(UnityWebRequest www) {
            return ((DownloadHandlerAssetBundle)www.downloadHandler).bundle;
        }
    }
}
