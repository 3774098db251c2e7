// Stand-in for Unity's assets, services and input: textures through StbImageSharp, bundles as a small JSON text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {
    public class Texture2D : Object {
        public int width, height;
        internal byte[] pixels;

        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        public bool LoadImage(byte[] data) {
            try {
                ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            } catch {
                width = height = 8;
                pixels = Enumerable.Repeat(new byte[] { 255, 0, 255, 255 }, 64).SelectMany(p => p).ToArray();
                return false;
            }
        }

        public byte[] EncodeToPNG() {
            var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }

        internal bool SamePixels(Texture2D other) {
            return width == other.width && height == other.height && pixels.SequenceEqual(other.pixels);
        }
    }

    public class Sprite : Object {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) {
            // rect, pivot and pixelsPerUnit are ignored and the sprite keeps the whole texture,
            // unlike Unity, whose sprite covers only rect.
            return new Sprite { texture = texture };
        }
    }

    public class AssetBundle : Object {
        class Asset {
            public string name;
            public float[] size;
            public bool animated;
        }

        Asset[] assets;

        internal static AssetBundle Load(byte[] data) {
            try {
                Asset[] assets = JsonConvert.DeserializeAnonymousType(Encoding.UTF8.GetString(data), new { assets = new Asset[0] }).assets;
                return assets == null ? null : new AssetBundle { assets = assets };
            } catch (JsonException) {
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object {
            Asset asset = assets?.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
            if (asset == null) {
                return null;
            }
            var model = new GameObject(Path.GetFileNameWithoutExtension(asset.name));
            Host.RemoveFromScene(model);
            model.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds { size = new Vector3(asset.size[0], asset.size[1], asset.size[2]) } };
            if (asset.animated) {
                model.AddComponent<Animation>();
            }
            return model as T;
        }

        public void Unload(bool unloadAllLoadedObjects) {
            // The argument is ignored and models already loaded stay, while Unity's Unload(true)
            // destroys them.
            assets = null;
        }
    }

    public class Mesh : Object {
        public Bounds bounds;
    }

    public class MeshFilter : Component {
        public Mesh mesh;
    }

    public class Animation : Behaviour {
        public bool isPlaying;

        public bool Play() {
            isPlaying = true;
            return true;
        }
    }

    public class Camera : Behaviour {
    }

    public static class JsonUtility {
        public static T FromJson<T>(string json) {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Host.log("" + message);
        }

        public static void LogError(object message) {
            Host.log("Error: " + message);
        }
    }

    public static class Application {
        public static string persistentDataPath => Host.dataPath + "/files";
        public static string temporaryCachePath => Host.dataPath + "/cache";

        public static void Quit() {
            Host.quit = true;
        }
    }

    public static class Screen {
        /// <summary>
        /// A fixed portrait size, where Unity reports the real display.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum KeyCode { Escape }

    public struct Touch {
        public Vector2 position;
    }

    // Fed by the host: the mouse, the touches on the screen, and the keys pressed in this frame.
    public static class Input {
        public static Vector3 mousePosition;
        public static bool mousePressed;
        public static Touch[] touches = new Touch[0];
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool mouseWasPressed;

        public static int touchCount => touches.Length;

        public static bool GetMouseButton(int button) {
            // Only button 0 can ever read as pressed here, unlike Unity, which tracks the other
            // buttons too.
            return button == 0 && mousePressed;
        }

        public static bool GetMouseButtonDown(int button) {
            return GetMouseButton(button) && !mouseWasPressed;
        }

        public static bool GetKeyDown(KeyCode key) {
            return keysDown.Contains(key);
        }

        public static Touch GetTouch(int index) {
            return touches[index];
        }

        internal static void EndFrame() {
            mouseWasPressed = mousePressed;
            keysDown.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        public static void LoadScene(string sceneName) {
            Host.sceneToLoad = sceneName;
        }
    }
}
