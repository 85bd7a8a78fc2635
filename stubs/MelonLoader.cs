// Stand-in for MelonLoader, the mod loader: the mod base class, its logger and the attributes that
// name the mod and its game. The host (example/) does the loader's work of creating and starting mods.
using System;

namespace MelonLoader;

public abstract class MelonMod
{
    public MelonLogger.Instance LoggerInstance { get; set; }
    public HarmonyLib.Harmony HarmonyInstance { get; set; }
    public virtual void OnInitializeMelon() { }
}

public static class MelonLogger
{
    /// <summary>Writes to the console under the mod's name.</summary>
    public class Instance
    {
        private readonly string name;
        public Instance(string name) => this.name = name;
        public void Msg(string text) => Console.WriteLine($"[{name}] {text}");
        public void Warning(string text) => Console.WriteLine($"[{name}] [Warning] {text}");
        public void Error(string text) => Console.WriteLine($"[{name}] [Error] {text}");
    }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public MelonInfoAttribute(Type type, string name, string version, string author) => (SystemType, Name, Author) = (type, name, author);
    public Type SystemType { get; }
    public string Name { get; }
    public string Author { get; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonGameAttribute : Attribute
{
    public MelonGameAttribute(string developer, string name) { }
}
