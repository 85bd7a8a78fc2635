// Stand-in for TextMesh Pro: font assets, the default font setting and a 3D text component that
// measures its text (no glyphs are drawn).
namespace Il2CppTMPro;

public sealed class TMP_FontAsset : UnityEngine.Object { }

public static class TMP_Settings
{
    public static TMP_FontAsset defaultFontAsset { get; set; }
}

public enum TextAlignmentOptions { Center }

public sealed class TextMeshPro : UnityEngine.MonoBehaviour
{
    public TMP_FontAsset font;
    public float fontSize = 36f;
    public TextAlignmentOptions alignment;
    public UnityEngine.Color color;
    public string text = "";
    /// <summary>A line is 1.25 times the font size high.</summary>
    public float preferredHeight => text.Length == 0 ? 0f : fontSize * 1.25f * text.Split('\n').Length;
}
