// The start: plays MelonLoader's and the game's part for the mod, then prints what the game and
// Chassis hold. Host is shared with the tests, which join the mod the same way.
using System;
using System.Linq;
using System.Reflection;
using Chassis.Api;
using Il2CppFishNet;
using Il2CppScheduleOne.Vehicles;
using MelonLoader;
using UnityEngine;

// Plays the host for the mod outside the game. StartMod loads the Bananacar assembly and applies
// its Harmony patches. LoadGame supplies the shader, the font, the FishNet manager and the stock
// Hounddog. Each WakeManager then lists the Hounddog and calls Awake, so the patches act on a list
// shaped like the game's. The script prints what two woken managers list, the Bananacar prefab's
// FishNet ID and Chassis profile, and the paint targets and lit parts of a spawned copy. It ends
// with the Hounddog, to show what the mod left of it.
Host.StartMod();
Host.LoadGame();
// Two managers are woken so the output shows whether a second Awake lists the vehicle again or
// reuses the first prefab; the tests assert it is the same object.
var managers = new[] { Host.WakeManager(), Host.WakeManager() };
foreach (var manager in managers)
    Console.WriteLine("Vehicles listed: " + string.Join("; ", manager.VehiclePrefabs.Select(v => $"{v.vehicleCode} \"{v.vehicleName}\" ${v.vehiclePrice} top speed {v.TopSpeed}")));
// GetVehiclePrefab is a List.Find, so it gives null when no listed vehicle has this code, for
// example if the patches did not run.
var prefab = managers[0].GetVehiclePrefab("weltenia_bananacar")!;
var network = prefab.GetComponent<Il2CppFishNet.Object.NetworkObject>()!;
Console.WriteLine($"FishNet prefab ID: {network.PrefabId} of {InstanceFinder.NetworkManager!.SpawnablePrefabs.GetObjectCount()} spawnable prefabs");
var profile = ChassisApi.GetProfile(prefab.vehicleCode)!;
Console.WriteLine($"Chassis profile: {profile.Seats.Count} seats, {profile.Interior.Parts.Count} interior parts, {profile.Gauges.Count} gauges, " +
    $"controls {string.Join(", ", profile.Controls.Select(c => c.Name))}; steering {profile.Steering!.Path}");
Console.WriteLine($"Horn {profile.Horn!.Clip}: {ChassisApi.GetSound(profile.Horn.Clip)!.length:0.00} s");
// Spawn works on a copy, so the lamp changes below leave the prefab itself untouched.
var car = Host.Spawn(prefab);
Console.WriteLine("Paint targets: " + string.Join(", ", ChassisApi.GetPaintTargets(car).Select(t => $"{t.Renderer.name} {t.Slot}{(t.Accent ? " (accent)" : "")}")));
var lights = car.GetComponent<VehicleLights>()!;
lights.headLightsOn = true;
// There is no frame loop here, so Update is called by hand after the flag is set; without it the
// materials would still show the off state.
lights.Update();
// Renderers count as lit when their shared material is the very same object as headlightMat_On,
// and lights count as lit when they are enabled.
var lit = car.GetComponentsInChildren<MeshRenderer>(true).Where(r => r.sharedMaterial == lights.headlightMat_On).Select(r => r.name)
    .Concat(car.GetComponentsInChildren<Light>(true).Where(l => l.enabled).Select(l => l.name));
Console.WriteLine("Lit with the headlights on: " + string.Join(", ", lit));
var hounddog = Host.Hounddog;
Console.WriteLine($"Hounddog as it was: code {hounddog.vehicleCode}, " +
    $"{hounddog.GetComponentsInChildren<MeshRenderer>(true).Count(r => r.enabled)} meshes shown, top speed {hounddog.TopSpeed}, " +
    $"wheels at z {string.Join(" ", hounddog.GetComponentsInChildren<Wheel>(true).Select(w => w.transform.localPosition.z.ToString("0.00")))}");

/// <summary>What MelonLoader and the game do for the mod.</summary>
public static class Host
{
    /// <summary>
    /// Both fields are set once and then reused, so repeated StartMod and LoadGame calls from the
    /// tests never start a second mod or build a second Hounddog.
    /// </summary>
    private static MelonMod? mod;
    private static LandVehicle? hounddog;

    public static LandVehicle Hounddog => hounddog!;

    /// <summary>Finds the mod by its MelonInfo, applies its Harmony patches and starts it, once.</summary>
    public static MelonMod StartMod()
    {
        if (mod != null) return mod;
        // Assembly.Load throws if no Bananacar assembly can be found; nothing here catches it.
        var assembly = Assembly.Load("Bananacar");
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>()!;
        mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
        mod.LoggerInstance = new MelonLogger.Instance(info.Name);
        mod.HarmonyInstance = new HarmonyLib.Harmony($"{info.Author}.{info.Name}");
        // The patches go in before OnInitializeMelon and before any manager wakes, so the first
        // Awake already runs patched.
        mod.HarmonyInstance.PatchAll(assembly);
        mod.OnInitializeMelon();
        return mod;
    }

    /// <summary>What the game has loaded before its vehicle managers wake: shader, font, network, the Hounddog.</summary>
    public static void LoadGame()
    {
        // The shader, font and network manager are checked on every call, not only the first, so a
        // test that removed one can call LoadGame again to restore it. The shader must exist
        // before Hounddog.Build, which looks it up for its paint.
        if (Shader.Find("Universal Render Pipeline/Lit") == null) _ = new Shader("Universal Render Pipeline/Lit");
        if (Il2CppTMPro.TMP_Settings.defaultFontAsset == null) Il2CppTMPro.TMP_Settings.defaultFontAsset = new Il2CppTMPro.TMP_FontAsset { name = "LiberationSans SDF" };
        InstanceFinder.NetworkManager ??= new Il2CppFishNet.Managing.NetworkManager();
        if (hounddog != null) return;
        hounddog = Il2CppScheduleOne.Vehicles.Hounddog.Build();
        InstanceFinder.NetworkManager.SpawnablePrefabs.AddObject(hounddog.GetComponent<Il2CppFishNet.Object.NetworkObject>(), true);
    }

    /// <summary>
    /// LoadGame must have run first, or Hounddog is null and a null entry is listed. The Hounddog
    /// is added before Awake so the mod's patch finds the stock vehicle in the list.
    /// </summary>
    public static VehicleManager WakeManager()
    {
        var manager = new GameObject("VehicleManager").AddComponent<VehicleManager>();
        manager.VehiclePrefabs.Add(Hounddog);
        manager.Awake();
        return manager;
    }

    public static LandVehicle Spawn(LandVehicle prefab)
    {
        // With no parent and worldPositionStays false, the copy keeps the prefab's local pose;
        // references inside it point at the copied parts.
        var car = UnityEngine.Object.Instantiate(prefab.gameObject, null, false);
        // The copy keeps the prefab's activeSelf, so this switches it on even if the prefab is
        // stored inactive.
        car.SetActive(true);
        return car.GetComponent<LandVehicle>()!;
    }
}
