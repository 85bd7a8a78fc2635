using HarmonyLib;
using Il2CppScheduleOne.Vehicles;
using UnityEngine;

namespace Bananacar;

/// <summary>
/// A ripe yellow underglow beneath the peel that shines while the headlights are on.
/// </summary>
internal static class BananaVfx
{
    private const string GlowName = "BananaUnderglow";

    internal static void Install(Harmony harmony)
    {
        harmony.Patch(AccessTools.Method(typeof(VehicleLights), nameof(VehicleLights.Update)),
            postfix: new HarmonyMethod(typeof(BananaVfx), nameof(FollowHeadlights)));
    }

    internal static void Attach(GameObject vehicle)
    {
        var glow = new GameObject(GlowName) { layer = vehicle.layer };
        glow.transform.SetParent(vehicle.transform, false);
        // The peel runs from z -2.88 to 2.73 and its belly sits near y -0.5.
        glow.transform.localPosition = new Vector3(0, -0.45f, -0.08f);
        ColorUtility.TryParseHtmlString("#FFD236", out var ripe);
        var light = glow.AddComponent<Light>();
        light.color = ripe;
        light.range = 2.5f;
        // Off until the first VehicleLights.Update with the headlights on.
        light.enabled = false;
    }

    // Vehicles without an underglow, the stock ones included, are left alone.
    private static void FollowHeadlights(VehicleLights __instance)
    {
        var glow = __instance.transform.Find(GlowName);
        if (glow == null) return;
        glow.GetComponent<Light>().enabled = __instance.headLightsOn;
    }
}
