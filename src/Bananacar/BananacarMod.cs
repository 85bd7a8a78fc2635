/*
 * Adds a custom vehicle to the game as a MelonLoader mod. A Harmony postfix on
 * VehicleManager.Awake builds the vehicle prefab once, keeps it in a static field, and registers
 * its NetworkObject with FishNet's spawnable prefabs and the manager's prefab list. The prefab is
 * cloned from a donor vehicle and then reshaped by the handling, body and effects helpers before
 * its Chassis profile, horn sound and paint targets are registered. A failed registration is
 * logged and leaves the vehicle unavailable rather than throwing into the game.
 */
using System;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(Bananacar.BananacarMod), "Bananacar", "1.0.0", "WelteNia")]
[assembly: MelonGame("TVGS", "Schedule I")]

// Adds one custom vehicle to the deployed Schedule I game without editing game assets.
namespace Bananacar;

public sealed class BananacarMod : MelonMod
{
    internal const string Code = "weltenia_bananacar";
    internal const string Horn = "bananacar_squeak";
    private const string DonorCode = "hounddog";
    private const string ChoiceId = "weltenia_bananacar_dealer";

    internal static MelonLogger.Instance Log { get; private set; } = null!;
    internal static bool Listed => reportedListing;
    private static Il2CppScheduleOne.Vehicles.LandVehicle? prefab;
    private static bool reportedMissingLink;
    private static bool reportedListing;

    public override void OnInitializeMelon()
    {
        Log = LoggerInstance;
        Log.Msg("Bananacar idea by Robin Example.");
        // The effects hooks are installed on the mod's own Harmony instance at start-up.
        BananaVfx.Install(HarmonyInstance);
    }

    [HarmonyPatch(typeof(Il2CppScheduleOne.Vehicles.VehicleManager), "Awake")]
    private static class VehicleRegistration
    {
        private static void Postfix(Il2CppScheduleOne.Vehicles.VehicleManager __instance)
        {
            try
            {
                Il2CppScheduleOne.Vehicles.LandVehicle? existing = __instance.GetVehiclePrefab(Code);

                if (existing != null)
                {
                    // The code is taken by some other prefab, so this one is not registered; if it
                    // is our own cached prefab, this manager already has it.
                    if (existing != prefab) Log.Error($"Vehicle code {Code} is in use. Bananacar registration skipped.");
                    return;
                }

                Il2CppFishNet.Managing.Object.PrefabObjects? spawnablePrefabs = Il2CppFishNet.InstanceFinder.NetworkManager?.SpawnablePrefabs;
                if (spawnablePrefabs == null) throw new InvalidOperationException("FishNet spawnable prefabs are unavailable.");

                // Built on the first Awake and reused on each later one, so the donor is cloned
                // only once.
                if (prefab == null) prefab = BuildPrefab(__instance);

                Il2CppFishNet.Object.NetworkObject network = prefab.GetComponent<Il2CppFishNet.Object.NetworkObject>();
                int registeredCount = spawnablePrefabs.GetObjectCount();
                bool alreadyRegistered = false;

                // Skips FishNet registration when the NetworkObject is already listed, so repeated
                // Awakes don't add it twice.
                for (int i = 0; i < registeredCount; i++)
                {
                    if (spawnablePrefabs.GetObject(true, i) == network) { alreadyRegistered = true; break; }
                }

                if (!alreadyRegistered) spawnablePrefabs.AddObject(network, false);
                __instance.VehiclePrefabs.Add(prefab);
                Log.Msg($"Registered {Code} with FishNet prefab ID {network.PrefabId}.");
            }
            catch (Exception error) { Log.Error($"Registration failed for {Code}. Bananacar is unavailable. {error}"); }
        }
    }

    private static Il2CppScheduleOne.Vehicles.LandVehicle BuildPrefab(Il2CppScheduleOne.Vehicles.VehicleManager manager)
    {
        Il2CppScheduleOne.Vehicles.LandVehicle donor = manager.GetVehiclePrefab(DonorCode);
        if (donor == null) throw new InvalidOperationException($"Missing donor prefab {DonorCode}.");
        GameObject holder = new("BananacarStaging");
        // Instantiating under an inactive parent keeps the clone's components from waking while it
        // is modified.
        holder.SetActive(false);
        GameObject? clone = null;

        try
        {
            clone = UnityEngine.Object.Instantiate(donor.gameObject, holder.transform, false);
            clone.SetActive(false);
            // Unparenting while the clone itself is inactive keeps it dormant, and it lets the
            // holder be destroyed without taking the clone along.
            clone.transform.SetParent(null, false);
            clone.name = "Bananacar";
            Il2CppScheduleOne.Vehicles.LandVehicle vehicle = clone.GetComponent<Il2CppScheduleOne.Vehicles.LandVehicle>();
            if (clone.GetComponent<Il2CppFishNet.Object.NetworkObject>() == null) throw new InvalidOperationException("The donor clone has no FishNet NetworkObject.");
            vehicle.vehicleCode = Code;
            vehicle.vehicleName = "Bananacar";
            vehicle.vehiclePrice = 4999f;
            // Caps top speed at 18 and never raises the donor's value.
            vehicle.TopSpeed = System.Math.Min(vehicle.TopSpeed, 18f);
            BananaHandling.Fit(vehicle);
            // Body fitting returns the profile that is registered below, after the sound and paint
            // targets.
            Chassis.Api.ChassisProfile profile = BananaBody.Fit(vehicle);
            BananaVfx.Attach(clone);
            Chassis.Api.ChassisApi.RegisterSound(Horn, MakeHorn());
            Chassis.Api.ChassisApi.SetPaintTargets(Code, PaintPeel);
            Chassis.Api.ChassisApi.Register(profile);
            UnityEngine.Object.DontDestroyOnLoad(clone);
            return vehicle;
        }
        catch
        {
            // A failure partway through destroys the half-built clone, so no broken prefab is left
            // behind before the exception is rethrown.
            if (clone != null) UnityEngine.Object.Destroy(clone);
            throw;
        }
        finally { UnityEngine.Object.Destroy(holder); }
    }

    private static System.Collections.Generic.IEnumerable<Chassis.Api.PaintTarget> PaintPeel(Il2CppScheduleOne.Vehicles.LandVehicle car)
    {
        foreach (MeshRenderer renderer in car.GetComponentsInChildren<MeshRenderer>(true))
        {
            // Only renderers named Peel or CargoPeel are paintable. Material slots 0 and 1 are
            // both returned, and slot 1 carries the extra true flag.
            if (renderer.name is "Peel" or "CargoPeel")
            {
                yield return new Chassis.Api.PaintTarget(renderer, 0);
                yield return new Chassis.Api.PaintTarget(renderer, 1, true);
            }
        }
    }

    private static AudioClip MakeHorn()
    {
        // 8820 frames at 22050 Hz give 0.4 s. Each of the two chirps lasts 3675 frames (about
        // 0.167 s), and the second starts at frame 5145, leaving 1470 silent frames between them.
        const int rate = 22050; const int frames = 8820; float[] samples = new float[frames];
        for (int j = 0; j < 2; j++) {
            float phase = 0f;
            for (int i = 0; i < 3675; i++) {
                // The pitch starts at 420 Hz for the first chirp or 630 Hz for the second. It
                // rises by about 77 Hz near t = 0.43 and ends 60 Hz below the start. The phase is
                // accumulated per sample so the sweep stays continuous.
                float t=i/3674f; float hz=(j==0?420f:630f)+360f*t-420f*t*t; phase+=6.28318530718f*hz/rate;
                // The volume ramps up over the first 1/18 of each chirp, then falls linearly to
                // zero at its end.
                float envelope=System.Math.Min(t*18f,1f)*(1f-t);
                // The fundamental plus 3rd and 5th harmonics peaks at 0.53 × 1.41 ≈ 0.75, which
                // stays below full scale.
                samples[j*5145+i]=0.53f*envelope*(Mathf.Sin(phase)+0.28f*Mathf.Sin(phase*3f)+0.13f*Mathf.Sin(phase*5f));
            }
        }
        AudioClip clip=AudioClip.Create(Horn,frames,1,rate,false);
        if (clip==null || !clip.SetData(samples,0)) throw new InvalidOperationException("Could not initialise the Bananacar horn clip.");
        return clip;
    }
}
