// A plain stand-in for the Unity engine, not Unity itself: only the members that src/ calls and what
// Program.cs needs to run a frame. Sprites are drawn by a small software renderer (Texture2D.ReadPixels);
// there is no GPU, window, audio, UI system, animation or 3D physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine;
public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public static Vector2 down = new(0, -1);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
}

public struct Quaternion { public static Quaternion identity; }

public struct Rect(float x, float y, float width, float height)
{
    public float x = x, y = y, width = width, height = height;
}

public enum KeyCode { LeftControl, RightControl, Delete }
public enum TextureFormat { ARGB32 }

public static class Screen { public const int width = 1280, height = 720; }
public static class Application { public static string dataPath = "Assets"; }
public static class Debug { public static void Log(object message) => Console.WriteLine(message); }
public static class Random { public static int Range(int min, int max) => System.Random.Shared.Next(min, max); }

public class Object
{
    public static implicit operator bool(Object o) => o is not null;

    // Copies the prefab's components onto a new scene object, then runs their Awake.
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        var from = (GameObject)original;
        var copy = new GameObject(from.tag);
        copy.transform.position = position;
        copy.transform.localScale = from.transform.localScale;
        foreach (var c in from.components) copy.AddComponent((Component)c.MemberwiseClone());
        foreach (var c in copy.components) Player.Call(c, "Awake");
        return copy;
    }

    public static void Destroy(Object obj) => GameObject.scene.Remove(obj as GameObject);
}

public class GameObject : Object
{
    // The scene's objects, in the order they were made: later ones are drawn and hit on top.
    public static readonly List<GameObject> scene = new();
    public readonly List<Component> components = new();
    public readonly Transform transform;
    public string tag;
    public bool activeSelf { get; private set; } = true;

    public GameObject(string tag = null)
    {
        this.tag = tag;
        transform = new Transform { gameObject = this };
        scene.Add(this);
    }

    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public static GameObject FindGameObjectWithTag(string tag) => scene.Find(o => o.tag == tag);

    public T AddComponent<T>() where T : Component, new() => AddComponent(new T());

    internal T AddComponent<T>(T component) where T : Component
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    public Vector3 position, localEulerAngles, localScale = new(1, 1, 1);
}

public class MonoBehaviour : Component
{
    public void StartCoroutine(IEnumerator routine) => Player.Resume(routine);
}

// Every coroutine's yield waits for the end of the frame: src/ yields only this.
public class WaitForEndOfFrame { }

public class Camera : Component
{
    // The first camera of the scene.
    public static Camera main => GameObject.scene.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c);

    // Orthographic at 100 pixels a unit, centred on the camera.
    public Vector3 ScreenToWorldPoint(Vector3 p)
    {
        var c = transform.position;
        return new(c.x + (p.x - Screen.width / 2f) / 100, c.y + (p.y - Screen.height / 2f) / 100, c.z + p.z);
    }
}

public class Sprite : Object
{
    public Texture2D texture;
    public Vector2 pivot;
    public float pixelsPerUnit;

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new() { texture = texture, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
}

public class SpriteRenderer : Component
{
    public Sprite sprite;

    // The index of the sprite's pixel at world point p, or -1 off the sprite: the sprite's box is
    // moved, scaled and rotated (about z) with the transform.
    internal int PixelAt(Vector2 p)
    {
        if (!sprite) return -1;
        var t = transform;
        var tex = sprite.texture;
        double a = -t.localEulerAngles.z * Math.PI / 180, x = p.x - t.position.x, y = p.y - t.position.y;
        double u = (x * Math.Cos(a) - y * Math.Sin(a)) / t.localScale.x * sprite.pixelsPerUnit + sprite.pivot.x * tex.width;
        double v = (x * Math.Sin(a) + y * Math.Cos(a)) / t.localScale.y * sprite.pixelsPerUnit + sprite.pivot.y * tex.height;
        return u >= 0 && u < tex.width && v >= 0 && v < tex.height ? (int)v * tex.width + (int)u : -1;
    }
}

// The box of its object's sprite.
public class Collider2D : Component
{
    internal bool Holds(Vector2 p) => gameObject.activeSelf && GetComponent<SpriteRenderer>().PixelAt(p) >= 0;
}

public struct RaycastHit2D
{
    public Collider2D collider;
    public Transform transform => collider ? collider.transform : null;
    public static implicit operator bool(RaycastHit2D hit) => hit.collider;
}

public static class Physics2D
{
    // The topmost collider that holds the point.
    public static Collider2D OverlapPoint(Vector2 point) =>
        GameObject.scene.Select(o => o.GetComponent<Collider2D>()).LastOrDefault(c => c && c.Holds(point));

    // Steps along the ray a screen pixel (a hundredth of a unit) at a time, for 100 units.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
    {
        for (int i = 0; i < 10000; i++)
        {
            var c = OverlapPoint(origin + direction * (i / 100f));
            if (c) return new() { collider = c };
        }
        return default;
    }
}

// RGBA pixels, rows bottom first.
public class Texture2D : Object
{
    public int width, height;
    byte[] pixels;

    public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new byte[width * height * 4]; }
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

    public void LoadImage(byte[] data)
    {
        var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        width = image.Width;
        height = image.Height;
        pixels = Flip(image.Data);
    }

    public byte[] EncodeToPNG()
    {
        var png = new MemoryStream();
        new ImageWriter().WritePng(Flip(pixels), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
        return png.ToArray();
    }

    public void Apply() { }

    // The renderer's stand-in: draws what the main camera shows in the screen rectangle, the sprites
    // of the active scene objects with later ones on top, over a transparent background.
    public void ReadPixels(Rect source, int destX, int destY)
    {
        var camera = Camera.main;
        var sprites = GameObject.scene.Where(o => o.activeSelf).Select(o => o.GetComponent<SpriteRenderer>()).Where(s => s && s.sprite).ToList();
        for (int j = 0; j < (int)source.height && destY + j < height; j++)
            for (int i = 0; i < (int)source.width && destX + i < width; i++)
            {
                var p = camera.ScreenToWorldPoint(new Vector3(source.x + i + 0.5f, source.y + j + 0.5f, 0));
                int to = ((destY + j) * width + destX + i) * 4;
                Array.Clear(pixels, to, 4);
                foreach (var s in sprites)
                {
                    int from = s.PixelAt(p) * 4;
                    if (from >= 0 && s.sprite.texture.pixels[from + 3] > 0) Array.Copy(s.sprite.texture.pixels, from, pixels, to, 4);
                }
            }
    }

    byte[] Flip(byte[] rows)
    {
        var flipped = new byte[rows.Length];
        for (int y = 0; y < height; y++) Array.Copy(rows, y * width * 4, flipped, (height - 1 - y) * width * 4, width * 4);
        return flipped;
    }
}

// What is held in this frame and the frame before, and where the mouse is.
public static class Input
{
    internal static HashSet<string> held = new(), before = new();
    internal static Vector3 last;
    internal static bool first = true;
    public static Vector3 mousePosition { get; private set; }

    internal static void Next(Vector3 mouse, IEnumerable<string> keys)
    {
        before = held;
        held = new HashSet<string>(keys);
        last = first ? mouse : mousePosition;
        mousePosition = mouse;
        first = false;
    }

    public static bool GetKey(KeyCode key) => held.Contains(key.ToString());
    public static bool GetKeyDown(KeyCode key) => GetKey(key) && !before.Contains(key.ToString());
    public static bool GetMouseButton(int button) => held.Contains(button.ToString());
    public static bool GetMouseButtonDown(int button) => GetMouseButton(button) && !before.Contains(button.ToString());
    public static bool GetMouseButtonUp(int button) => !GetMouseButton(button) && before.Contains(button.ToString());

    // The mouse's movement since the frame before, a tenth per pixel.
    public static float GetAxis(string axisName) => (axisName == "Mouse X" ? mousePosition.x - last.x : mousePosition.y - last.y) / 10;
}

// The player's loop (not a Unity class): one frame in Unity's order.
public static class Player
{
    static GameObject pressed;
    static HashSet<MonoBehaviour> started = new();
    static List<IEnumerator> endOfFrame = new();

    public static void Reset()
    {
        GameObject.scene.Clear();
        Input.held.Clear();
        Input.first = true;
        pressed = null;
        started.Clear();
        endOfFrame.Clear();
    }

    // Input, mouse events, Start and Update, then the click of a button, then the end of the frame.
    public static void Frame(Vector3 mouse, IEnumerable<string> held, Action click)
    {
        Input.Next(mouse, held);
        if (Input.GetMouseButtonDown(0)) pressed = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(mouse))?.gameObject;
        else if (Input.GetMouseButton(0) && pressed) pressed.components.ForEach(c => Call(c, "OnMouseDrag"));
        foreach (var b in GameObject.scene.ToArray().Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()))
        {
            if (started.Add(b)) Call(b, "Start");
            Call(b, "Update");
        }
        click?.Invoke();
        var waiting = endOfFrame.ToArray();
        endOfFrame.Clear();
        foreach (var routine in waiting) Resume(routine);
    }

    // As in the player, a coroutine that throws is logged and the frame goes on.
    internal static void Resume(IEnumerator routine)
    {
        try { if (routine.MoveNext()) endOfFrame.Add(routine); }
        catch (Exception e) { Debug.Log(e.Message); }
    }

    internal static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
}
