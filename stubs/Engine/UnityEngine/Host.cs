// Stand-in for Unity's host and device side: Debug (console), PlayerPrefs (a file), Application, Input and Screen
// (state that the host or a test sets), Camera, Physics2D over box colliders, renderers, Animator, audio (silent),
// sprites and textures (PNG size only) and Resources (PNG files under Assets/Resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every line logged since the last reset.</summary>
        public static readonly List<string> history = new List<string>();
        public static bool echo = true;

        static void Write(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            lock (history) history.Add(line);
            if (echo) Console.WriteLine(line);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
    }

    public static class PlayerPrefs
    {
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return values;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
            }
            return values;
        }

        static void Store(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }

        public static bool HasKey(string key) { return Load().ContainsKey(key); }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            return Load().TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            // Each SetString rewrites the whole file at once, and each read loads the file again.
            // Unity keeps prefs in memory and writes them on PlayerPrefs.Save or at quit.
            var values = Load();
            values[key] = value;
            Store(values);
        }
    }

    public static class Application
    {
        /// <summary>The folder for PlayerPrefs and saved files; the host sets it.</summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");
        public static bool isMobilePlatform;
        public static readonly List<string> openedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            // The URL is only recorded and logged; no browser opens as it would with Unity's
            // OpenURL.
            openedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }
    }

    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode { Space }

    /// <summary>Input is state that the host or a test sets for a frame; the presses and touches end with the frame.</summary>
    public static class Input
    {
        static Vector3 mouse;

        /// <summary>On a touch screen Unity moves the mouse position with the first finger.</summary>
        public static Vector3 mousePosition
        {
            get { return touches.Count > 0 ? (Vector3)touches[0].position : mouse; }
            set { mouse = value; }
        }

        public static readonly List<Touch> touches = new List<Touch>();
        public static readonly HashSet<int> mouseDown = new HashSet<int>();
        public static readonly HashSet<int> mouseUp = new HashSet<int>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static int touchCount { get { return touches.Count; } }

        public static Touch GetTouch(int index) { return touches[index]; }

        public static bool GetMouseButtonDown(int button) { return mouseDown.Contains(button); }

        public static bool GetMouseButtonUp(int button) { return mouseUp.Contains(button); }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        internal static void SendMouseEvents()
        {
            if (!mouseDown.Contains(0) || Camera.main == null) return;
            Collider2D hit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(mousePosition));
            if (hit == null) return;
            foreach (MonoBehaviour mb in hit.GetComponents<MonoBehaviour>()) Engine.CallMessage(mb, "OnMouseDown");
        }

        internal static void EndFrame()
        {
            touches.Clear();
            mouseDown.Clear();
            mouseUp.Clear();
            keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            mouse = Vector3.zero;
            Application.isMobilePlatform = false;
            EventSystems.EventSystem.pointerOverUI = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed portrait size that can be assigned. Unity reports the real screen size
        /// through read-only properties.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 50f;
        public RenderTexture targetTexture;
        public int renders;

        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")); }
        }

        /// <summary>Orthographic: the screen's height spans twice orthographicSize world units around the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            // Orthographic maths is used whatever orthographic holds, and the camera's rotation is
            // ignored. For example, a height of 1920 and a size of 50 give 100/1920 units per
            // pixel, so the screen centre (540, 960) maps to the camera's own x and y.
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x - Screen.width / 2f) * unitsPerPixel,
                p.y + (screen.y - Screen.height / 2f) * unitsPerPixel, screen.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            Vector3 p = transform.position;
            return new Vector3((world.x - p.x) * pixelsPerUnit + Screen.width / 2f,
                (world.y - p.y) * pixelsPerUnit + Screen.height / 2f, world.z - p.z);
        }

        /// <summary>Drawing is the renderer's: a render only counts.</summary>
        public void Render() { renders++; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        internal virtual bool Contains(Vector2 point) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override bool Contains(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0f);
            // The transform's rotation is ignored, so the box stays axis-aligned, unlike Unity's
            // box collider, which turns with its object.
            float hw = Math.Abs(size.x * s.x) / 2f;
            float hh = Math.Abs(size.y * s.y) / 2f;
            return point.x >= c.x - hw && point.x <= c.x + hw && point.y >= c.y - hh && point.y <= c.y + hh;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics2D
    {
        /// <summary>A ray along `direction` from `origin`; with a zero direction it hits the collider that holds the point.
        /// Of several, the one with the lowest Z (as Unity's OverlapPoint), then the one drawn on top (the highest sorting
        /// order, then the last made) is hit.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // The direction is never used. Every ray tests only the origin point and reports it as
            // the hit point, whereas Unity casts along a nonzero direction.
            Collider2D hit = OverlapPoint(origin);
            return new RaycastHit2D { collider = hit, point = origin };
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return Engine.LiveObjects().Where(go => go.activeInHierarchy && go.sceneOf.isLoaded && Mirror.NetworkClient.Sees(go))
                .SelectMany(go => go.GetComponents<Collider2D>())
                .Where(c => c.enabled && c.Contains(point))
                .Select((c, i) => new { c, i, order = c.GetComponent<SpriteRenderer>() is SpriteRenderer r ? r.sortingOrder : 0 })
                .OrderByDescending(x => x.c.transform.position.z).ThenBy(x => x.order).ThenBy(x => x.i)
                .Select(x => x.c).LastOrDefault();
        }
    }

    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }

        public void SetBool(string name, bool value) { bools[name] = value; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play() { }

        public void PlayOneShot(AudioClip audioClip) { }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Reads from RenderTexture.active: the picture is the renderer's, the size is kept.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>Reads the width and height of a PNG; other bytes leave the texture as it was and answer false.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // JPEG data answers false here, though Unity's LoadImage also decodes JPEG. No pixels
            // are kept, only the width and height from the PNG header.
            if (data == null || data.Length < 24 || !signature.SequenceEqual(data.Take(8))) return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            return true;
        }

        static int ReadInt(byte[] d, int at) { return (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3]; }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture == null ? "" : texture.name };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // pixelsPerUnit is dropped here; in Unity it sets the sprite's size in world units.
            return Create(texture, rect, pivot);
        }
    }

    public static class Resources
    {
        /// <summary>The folder that holds the Resources files: Assets/Resources beside the program.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(root, path);
            // Only sprites load, one per PNG, each covering the whole texture. Any other type
            // gives an empty array, where Unity's LoadAll returns every asset of that type.
            if (typeof(T) != typeof(Sprite) || !Directory.Exists(dir)) return new T[0];
            var sprites = new List<T>();
            foreach (string file in Directory.GetFiles(dir, "*.png").OrderBy(f => f, StringComparer.Ordinal))
            {
                var tex = new Texture2D(0, 0) { name = Path.GetFileNameWithoutExtension(file) };
                if (!tex.LoadImage(File.ReadAllBytes(file))) continue;
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprites.Add((T)(Object)s);
            }
            return sprites.ToArray();
        }
    }

    public class Canvas : Behaviour { }
}
