// Stand-in for the Unity engine (UnityEngine): a plain object model with Unity's conventions and no
// rendering, physics or sound output. Only what the mod, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 right => new(1, 0, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 back => new(0, 0, -1);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    internal N.Vector3 Sys => new(x, y, z);
    internal static Vector3 From(N.Vector3 v) => new(v.X, v.Y, v.Z);
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0, 0, 0, 1);
    internal N.Quaternion Sys => new(x, y, z, w);
    internal static Quaternion From(N.Quaternion q) => new(q.X, q.Y, q.Z, q.W);

    /// <summary>Degrees, applied about Z, then X, then Y.</summary>
    public static Quaternion Euler(float x, float y, float z)
    {
        const float rad = MathF.PI / 180f;
        return From(N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitY, y * rad) * N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitX, x * rad)
            * N.Quaternion.CreateFromAxisAngle(N.Vector3.UnitZ, z * rad));
    }

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    public Vector3 eulerAngles
    {
        get
        {
            // Reads the Z-X-Y angles back from the rotation matrix, each in [0, 360).
            var m = N.Matrix4x4.CreateFromQuaternion(Sys);
            float Degrees(float radians) => (radians * 180f / MathF.PI % 360f + 360f) % 360f;
            return new(Degrees(MathF.Asin(Math.Clamp(-m.M32, -1f, 1f))), Degrees(MathF.Atan2(m.M31, m.M33)), Degrees(MathF.Atan2(m.M12, m.M22)));
        }
    }

    /// <summary>The rotation that turns +z to forward and +y as near to up as it can.</summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        // A zero forward gives NaN components here, while Unity logs that the look rotation
        // viewing vector is zero and returns the identity.
        var z = N.Vector3.Normalize(forward.Sys);
        var x = N.Vector3.Normalize(N.Vector3.Cross(upwards.Sys, z));
        var y = N.Vector3.Cross(z, x);
        return From(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.Sys * b.Sys);
    public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(N.Vector3.Transform(v.Sys, q.Sys));
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public struct Color32
{
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public static class ColorUtility
{
    /// <summary>Reads #RRGGBB; anything else is refused.</summary>
    public static bool TryParseHtmlString(string text, out Color color)
    {
        color = default;
        // Only the six-digit form is read here; Unity also accepts #RGB, #RGBA, #RRGGBBAA and
        // colour names such as red.
        if (text.Length != 7 || text[0] != '#' || !int.TryParse(text.AsSpan(1), System.Globalization.NumberStyles.AllowHexSpecifier, null, out var rgb)) return false;
        color = new Color((rgb >> 16) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
        return true;
    }
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Exp(float f) => MathF.Exp(f);
    public static float Abs(float f) => MathF.Abs(f);
    public static float Round(float f) => MathF.Round(f);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    /// <summary>1 for zero and above, -1 below.</summary>
    public static float Sign(float f) => f >= 0f ? 1f : -1f;
    public static float Clamp01(float f) => f < 0f ? 0f : f > 1f ? 1f : f;
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
}

public class Object
{
    private static readonly List<Object> Live = new();
    private bool destroyed;
    public string name = "";
    public Object() => Live.Add(this);

    public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>A deep copy of the hierarchy; references into it, arrays included, point at the copies.</summary>
    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
    {
        var copies = new Dictionary<Object, Object>();
        var copy = original.CopyTree(copies);
        copy.name = original.name + "(Clone)";
        foreach (var component in copies.Values.OfType<Component>().Where(component => component is not Transform)) component.Remap(copies);
        copy.transform.SetParent(parent, worldPositionStays);
        return copy;
    }

    /// <summary>
    /// Destroy takes effect at once here, while Unity delays it to the end of the frame. The object
    /// is removed from Live and compares equal to null straight away.
    /// </summary>
    public static void Destroy(Object target) => DestroyImmediate(target);

    public static void DestroyImmediate(Object target)
    {
        if (target == null) return;
        target.destroyed = true;
        Live.Remove(target);
        target.OnDestroy();
    }

    /// <summary>There are no scenes here, so nothing is unloaded anyway.</summary>
    public static void DontDestroyOnLoad(Object target) { }

    internal virtual void OnDestroy() { }

    internal T Copy<T>() where T : Object
    {
        var copy = (T)MemberwiseClone();
        Live.Add(copy);
        return copy;
    }

    internal static T[] FindAll<T>() where T : Object => Live.OfType<T>().ToArray();
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll<T>();
}

public enum PrimitiveType { Cube }

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    public int layer;
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
    }

    public Transform transform => (Transform)components[0];
    /// <summary>
    /// Only the flag changes here; no OnEnable or OnDisable runs, as they would in Unity.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// No Awake or OnEnable is called on the new component here, unlike Unity, which calls Awake on
    /// a MonoBehaviour added to an active object.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    /// <summary>A unit cube with its mesh, renderer and box collider.</summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var cube = new GameObject(type.ToString());
        // Only the eight corners are made here, with no triangles, normals or uv; Unity's built-in
        // cube mesh has 24 vertices and twelve triangles.
        var mesh = new Mesh { name = "Cube", vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - .5f, (i >> 1 & 1) - .5f, (i >> 2) - .5f)).ToArray() };
        cube.AddComponent<MeshFilter>().sharedMesh = mesh;
        cube.AddComponent<MeshRenderer>();
        cube.AddComponent<BoxCollider>();
        return cube;
    }

    internal GameObject CopyTree(Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
        copies[this] = copy;
        copies[transform] = copy.transform;
        copy.transform.localPosition = transform.localPosition;
        copy.transform.localRotation = transform.localRotation;
        copy.transform.localScale = transform.localScale;
        foreach (var component in components.Skip(1))
        {
            var duplicate = component.Copy<Component>();
            duplicate.gameObject = copy;
            copy.components.Add(duplicate);
            copies[component] = duplicate;
        }

        foreach (var child in transform.children) child.gameObject.CopyTree(copies).transform.SetParent(copy.transform, false);
        return copy;
    }

    internal override void OnDestroy()
    {
        transform.SetParent(null, false);
        foreach (var child in transform.children.ToArray()) DestroyImmediate(child.gameObject);
        foreach (var component in components.ToArray()) DestroyImmediate(component);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public new string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) where T : class
    {
        var found = new List<T>();
        void Visit(Transform node)
        {
            if (!includeInactive && !node.gameObject.activeSelf) return;
            found.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.children) Visit(child);
        }

        Visit(transform);
        return new Il2CppArrayBase<T>(found.ToArray());
    }

    internal override void OnDestroy()
    {
        if (this is not Transform) gameObject.components.Remove(this);
    }

    /// <summary>Points references at copied objects to the copies; arrays of objects are copied.</summary>
    internal void Remap(Dictionary<Object, Object> copies)
    {
        for (var type = GetType(); type != typeof(Component); type = type.BaseType)
        {
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                         | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                var value = field.GetValue(this);
                if (value is Object target && copies.TryGetValue(target, out var copy)) field.SetValue(this, copy);
                else if (value is Object[] array)
                {
                    var copied = (Object[])array.Clone();
                    for (var i = 0; i < copied.Length; i++)
                        if (copied[i] is { } item && copies.TryGetValue(item, out var mapped)) copied[i] = mapped;
                    field.SetValue(this, copied);
                }
            }
        }
    }
}

public sealed class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;
    public Transform parent { get; private set; }

    private N.Matrix4x4 Local => N.Matrix4x4.CreateScale(localScale.Sys) * N.Matrix4x4.CreateFromQuaternion(localRotation.Sys) * N.Matrix4x4.CreateTranslation(localPosition.Sys);
    private N.Matrix4x4 World => parent == null ? Local : Local * parent.World;
    private N.Matrix4x4 Inverse => N.Matrix4x4.Invert(World, out var inverse) ? inverse : throw new InvalidOperationException("The transform has a zero scale.");

    public Vector3 position
    {
        get => Vector3.From(World.Translation);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Vector3 TransformPoint(Vector3 point) => Vector3.From(N.Vector3.Transform(point.Sys, World));
    public Vector3 InverseTransformPoint(Vector3 point) => Vector3.From(N.Vector3.Transform(point.Sys, Inverse));
    public Vector3 TransformVector(Vector3 vector) => Vector3.From(N.Vector3.TransformNormal(vector.Sys, World));

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        var world = World;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        if (!worldPositionStays) return;
        var local = newParent == null ? world : world * newParent.Inverse;
        // A parent with shear makes this throw here, while Unity keeps an approximate pose
        // instead.
        if (!N.Matrix4x4.Decompose(local, out var scale, out var rotation, out var translation))
            throw new InvalidOperationException("The transform can't keep its pose under a sheared parent.");
        (localScale, localRotation, localPosition) = (Vector3.From(scale), Quaternion.From(rotation), Vector3.From(translation));
    }

    /// <summary>True for this transform and everything below parent.</summary>
    public bool IsChildOf(Transform parent)
    {
        for (Transform node = this; node != null; node = node.parent) if (node == parent) return true;
        return false;
    }

    /// <summary>A child by name, or by a path of names joined with '/'.</summary>
    public Transform Find(string path)
    {
        Transform node = this;
        foreach (var part in path.Split('/')) node = node?.children.FirstOrDefault(child => child.name == part);
        return node;
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour { }

public sealed class Light : Behaviour
{
    public Color color = new(1, 1, 1);
    public float range = 10f;
}

public class Collider : Component { }

public sealed class BoxCollider : Collider { }

public struct WheelFrictionCurve
{
    public float stiffness;
}

public sealed class WheelCollider : Collider
{
    public Vector3 center;
    public WheelFrictionCurve sidewaysFriction = new() { stiffness = 1f };
}

public sealed class Shader : Object
{
    /// <summary>Loads a shader; the host does this, as the game's assets would.</summary>
    public Shader(string name) => this.name = name;
    public static Shader Find(string name) => Resources.FindObjectsOfTypeAll<Shader>().FirstOrDefault(shader => shader.name == name);
}

public sealed class Material : Object
{
    public readonly Shader shader;
    internal readonly Dictionary<string, object> properties = new();
    internal readonly HashSet<string> keywords = new();
    public Material(Shader shader) => this.shader = shader;

    public Material(Material source)
    {
        (shader, name) = (source.shader, source.name);
        properties = new(source.properties);
        keywords = new(source.keywords);
    }

    public Color color { get => properties.TryGetValue("_Color", out var value) ? (Color)value : new Color(1, 1, 1); set => properties["_Color"] = value; }
    public void SetFloat(string property, float value) => properties[property] = value;
    public void SetColor(string property, Color value) => properties[property] = value;
    public void SetTexture(string property, Texture2D value) => properties[property] = value;
    public void EnableKeyword(string keyword) => keywords.Add(keyword);
    public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
}

public enum TextureFormat { RGBA32 }
public enum TextureWrapMode { Repeat, Clamp }
public enum FilterMode { Point, Bilinear, Trilinear }

public sealed class Texture2D : Object
{
    private Color32[] pixels;
    public TextureWrapMode wrapMode;
    public FilterMode filterMode;

    public Texture2D(int width, int height, TextureFormat format, bool mipChain) => pixels = new Color32[width * height];

    public void SetPixels32(Color32[] colors)
    {
        if (pixels == null) throw new InvalidOperationException("The texture is not readable.");
        if (colors.Length != pixels.Length) throw new ArgumentException("The pixel count doesn't match the texture.");
        colors.CopyTo(pixels, 0);
    }

    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
        if (makeNoLongerReadable) pixels = null;
    }
}

public sealed class Mesh : Object
{
    private Vector3[] points = Array.Empty<Vector3>();
    private readonly List<int[]> submeshes = new() { Array.Empty<int>() };
    public Vector2[] uv = Array.Empty<Vector2>();
    /// <summary>
    /// The getter hands out the stored array itself, so writes to it change the mesh; Unity's
    /// getter returns a new copy each time.
    /// </summary>
    public Vector3[] vertices { get => points; set => points = (Vector3[])value.Clone(); }

    public int subMeshCount
    {
        get => submeshes.Count;
        set { while (submeshes.Count < value) submeshes.Add(Array.Empty<int>()); submeshes.RemoveRange(value, submeshes.Count - value); }
    }

    public void SetTriangles(int[] triangles, int submesh)
    {
        if (triangles.Length % 3 != 0) throw new ArgumentException("Triangle indices must come in threes.");
        if (triangles.Any(index => index < 0 || index >= points.Length)) throw new ArgumentException("A triangle index is outside the vertices.");
        submeshes[submesh] = (int[])triangles.Clone();
    }

    public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();
    /// <summary>
    /// Both do nothing here, while Unity recomputes the normals and bounds from the vertices and
    /// triangles.
    /// </summary>
    public void RecalculateNormals() { }
    public void RecalculateBounds() { }
}

public sealed class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class Renderer : Component
{
    public bool enabled = true;
    public Material[] sharedMaterials = Array.Empty<Material>();
    public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
}

public sealed class MeshRenderer : Renderer { }

public sealed class AudioClip : Object
{
    private float[] data = Array.Empty<float>();
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length => (float)samples / frequency;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

    /// <summary>False when the data doesn't fit the clip from offsetSamples on.</summary>
    public bool SetData(float[] values, int offsetSamples)
    {
        if (offsetSamples < 0 || offsetSamples * channels + values.Length > data.Length) return false;
        values.CopyTo(data, offsetSamples * channels);
        return true;
    }

    public bool GetData(float[] values, int offsetSamples)
    {
        if (offsetSamples < 0 || offsetSamples * channels + values.Length > data.Length) return false;
        Array.Copy(data, offsetSamples * channels, values, 0, values.Length);
        return true;
    }
}
