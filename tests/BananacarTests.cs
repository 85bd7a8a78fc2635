/*
 * xUnit tests that bring up the mod through Host, as the example does, then check the Bananacar
 * prefab one concern at a time. They cover its registration, body and seats, wheel layout and
 * grip, lamps on a spawned copy, cockpit parts and legends, the horn clip, paint targets and the
 * cargo lid. They also check the refusals when the code is taken, FishNet is absent or a donor is
 * broken. Host's mod and Hounddog persist across tests, so every test can call Prefab and gets the
 * same prefab back. Tests that remove the shader, font or network manager, or move shared state,
 * restore it in finally blocks or at their end.
 */
using System;
using System.IO;
using System.Linq;
using Bananacar;
using Chassis.Api;
using Il2CppFishNet;
using Il2CppFishNet.Object;
using Il2CppScheduleOne.Vehicles;
using Il2CppTMPro;
using UnityEngine;
using Xunit;

// The mod keeps static state (its prefab, its log, Chassis's registry), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bananacar.Tests;

/// <summary>Each test joins the mod as the host does: mod start, game assets, then VehicleManager.Awake.</summary>
public class BananacarTests
{
    /// <summary>
    /// StartMod and LoadGame return early once done, so every test may call this; a caller can pass
    /// its own manager to look the prefab up in that one.
    /// </summary>
    private static LandVehicle Prefab(VehicleManager? manager = null)
    {
        Host.StartMod();
        Host.LoadGame();
        return (manager ?? Host.WakeManager()).GetVehiclePrefab(BananacarMod.Code)!;
    }

    /// <summary>
    /// Console.Out is restored in finally, so an action that throws does not leave later output
    /// captured. The tests look for the mod's log lines in the returned text.
    /// </summary>
    private static string Logged(Action action)
    {
        var before = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(before); }
        return log.ToString();
    }

    /// <summary>
    /// Single throws unless exactly one node has the name, so this also asserts the part exists
    /// once, which is how it is used on the lamp names below.
    /// </summary>
    private static Transform Named(Component root, string name) =>
        root.GetComponentsInChildren<Transform>(true).Single(node => node.name == name);

    /// <summary>
    /// Compares by distance, allowing up to 0.001 in total length rather than per axis.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    [Fact]
    public void RegistrationListsOneSharedPrefabAndLeavesTheHounddog()
    {
        var first = Host.WakeManager();
        var prefab = Prefab(first);
        var second = Host.WakeManager();

        // The second manager must list the very object the first built, not a new build.
        Assert.Same(prefab, second.GetVehiclePrefab(BananacarMod.Code));
        Assert.Equal(("Bananacar", 4999f, 18f), (prefab.vehicleName, prefab.vehiclePrice, prefab.TopSpeed));
        var network = prefab.GetComponent<NetworkObject>()!;
        var spawnable = InstanceFinder.NetworkManager!.SpawnablePrefabs;
        // Every spawnable index is scanned for the prefab's NetworkObject; a single hit at
        // PrefabId shows it was added once, though two managers woke.
        var listed = Enumerable.Range(0, spawnable.GetObjectCount()).Where(i => spawnable.GetObject(true, i) == network).ToList();
        Assert.Equal(new[] { (int)network.PrefabId }, listed);

        var hounddog = Host.Hounddog;
        // These are the values Hounddog.Build sets, so any change made to the stock prefab rather
        // than to a copy would show here.
        Assert.Equal(("hounddog", 24f, 35f), (hounddog.vehicleCode, hounddog.TopSpeed, hounddog.maxSteeringAngle));
        Assert.All(hounddog.GetComponentsInChildren<MeshRenderer>(true), renderer => Assert.True(renderer.enabled));
        Assert.Equal(new[] { 1.4f, 1.4f, -1.4f, -1.4f }, hounddog.GetComponentsInChildren<Wheel>(true).Select(wheel => wheel.transform.localPosition.z));
        Assert.Equal(-.6f, hounddog.Seats![3].transform.localPosition.z);
        Assert.Equal("Headlight_L", hounddog.GetComponent<VehicleLights>()!.headLightMeshes[0].name);
        Assert.DoesNotContain(hounddog.GetComponentsInChildren<Transform>(true), node => node.name is "BananaBody" or "BananaUnderglow");
    }

    [Fact]
    public void BodyFitHidesTheStockBodyBuildsThePeelAndRegistersTheProfile()
    {
        var prefab = Prefab();

        // Only enabled renderers count, so hidden stock parts still under the model are left out
        // while the four tyres stay.
        var shown = prefab.GetComponentsInChildren<MeshRenderer>(true).Where(renderer => renderer.enabled).Select(renderer => renderer.name).ToList();
        Assert.Equal(4, shown.Count(name => name == "Tyre"));
        Assert.DoesNotContain("Body", shown);
        Assert.DoesNotContain("Headlight_L", shown);
        Assert.Contains("Peel", shown);
        // Seat positions are taken in the prefab root's space, so the check holds wherever the
        // root sits.
        Near(new Vector3(-.38f, -.07f, .27f), prefab.transform.InverseTransformPoint(prefab.Seats![0].transform.position));
        Near(new Vector3(.38f, .07f, -.85f), prefab.transform.InverseTransformPoint(prefab.Seats[3].transform.position));

        var profile = ChassisApi.GetProfile(BananacarMod.Code)!;
        Assert.Equal(new[] { true, false, false, false }, profile.Seats.Select(seat => seat.Steers));
        Near(new Vector3(.38f, .07f, -.85f), profile.Seats[3].Position);
        Near(new Vector3(-.38f, .81f, .36f), profile.Seats[0].Eyes);
        // The steering path is resolved from the root with Transform.Find, so it must be a
        // '/'-joined path of child names.
        Assert.Equal("BananaSteering", prefab.transform.Find(profile.Steering!.Path)!.name);
        Assert.All(profile.Lamps.Left.Concat(profile.Lamps.Right), name => Named(prefab, name));
        Assert.Equal("bananacar_squeak", profile.Horn!.Clip);
    }

    [Fact]
    public void HandlingShortensTheWheelbaseWidensTheTrackAndAddsGrip()
    {
        var prefab = Prefab();

        var wheels = prefab.GetComponentsInChildren<Wheel>(true);
        // Wheels come back in build order: front left, front right, rear left, rear right. Against
        // the stock ±0.8 and ±1.4, x widens to ±0.885 and z shortens to ±1.176.
        Assert.Equal(new[] { -.885f, .885f, -.885f, .885f }, wheels.Select(wheel => MathF.Round(wheel.transform.localPosition.x, 3)));
        Assert.Equal(new[] { 1.176f, 1.176f, -1.176f, -1.176f }, wheels.Select(wheel => MathF.Round(wheel.transform.localPosition.z, 3)));
        Assert.Equal(new[] { 1.4f, 1.4f, 1.25f, 1.25f }, wheels.Select(wheel => wheel.wheelCollider!.sidewaysFriction.stiffness));
        // The rear axle marker must move with the rear wheels, to the same -1.176.
        Assert.Equal(-1.176f, MathF.Round(prefab.transform.Find("RearAxlePosition")!.localPosition.z, 3));
        Assert.Equal((44f, 118f), (prefab.maxSteeringAngle, prefab.steerRate));
    }

    [Fact]
    public void LampsAndUnderglowFollowVehicleLightsOnASpawnedCar()
    {
        var car = Host.Spawn(Prefab());
        var lights = car.GetComponent<VehicleLights>()!;
        var glow = Named(car, "BananaUnderglow").GetComponent<Light>()!;
        Assert.False(glow.enabled);

        (lights.headLightsOn, lights.brakesApplied, lights.reversing) = (true, false, true);
        lights.Update();
        Assert.All(lights.headLightMeshes, mesh => Assert.Same(lights.headlightMat_On, mesh.sharedMaterial));
        Assert.True(lights.headlightMat_On!.IsKeywordEnabled("_EMISSION"));
        Assert.Equal("Headlamp", lights.headLightMeshes[0].name);
        Assert.All(lights.brakeLightMeshes, mesh => Assert.Same(lights.brakeLightMat_Off, mesh.sharedMaterial));
        Assert.All(lights.reverseLightMeshes, mesh => Assert.Same(lights.reverseLightMat_On, mesh.sharedMaterial));
        Assert.All(lights.headLightSources!, source => Assert.True(source.enabled));
        Near(new Vector3(-.36f, .03f, 2.42f), car.transform.InverseTransformPoint(lights.headLightSources![0].transform.position));
        // The stub's Update never touches the underglow, so its switching comes from the mod's
        // patch on VehicleLights.Update.
        Assert.True(glow.enabled);

        lights.headLightsOn = false;
        lights.Update();
        Assert.False(glow.enabled);
        Assert.Same(lights.headLightMat_Off, lights.headLightMeshes[1].sharedMaterial);

        // Running Update on the stock Hounddog must not bring in any underglow. The flag is turned
        // off afterwards because the Hounddog is shared with later tests.
        var stock = Host.Hounddog.GetComponent<VehicleLights>()!;
        stock.headLightsOn = true;
        stock.Update();
        Assert.DoesNotContain(Host.Hounddog.GetComponentsInChildren<Light>(true), light => light.name == "BananaUnderglow");
        stock.headLightsOn = false;
        stock.Update();
    }

    [Fact]
    public void CockpitListsItsPartsAndDrawsLegendsOnlyWithAFont()
    {
        var prefab = Prefab();
        var profile = ChassisApi.GetProfile(BananacarMod.Code)!;
        Assert.Contains(profile.Interior.Parts, part => part.Name == "Chassis_IgnitionKey" && part.Kind == "key");
        Assert.Equal(8, profile.Gauges.Count);
        Assert.Equal("toggle", profile.Controls.Single(control => control.Name == "hazard").Kind);
        Assert.Equal(1f, profile.Controls.Single(control => control.Name == "auto_ignition").Default);
        var key = Named(prefab, "KEY").GetComponent<TextMeshPro>()!;
        Assert.NotNull(key.font);
        Assert.Equal(.0016f, key.transform.localScale.x, 5);

        // Clearing the default and destroying every font asset leaves no font for Fit to find; the
        // finally block's LoadGame restores the default font.
        TMP_Settings.defaultFontAsset = null;
        foreach (var font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) UnityEngine.Object.Destroy(font);
        var body = new GameObject("Body").transform;
        var bare = new ChassisProfile();
        bare.Seats.Add(new SeatProfile { Eyes = new Vector3(-.38f, .81f, .36f) });
        var paint = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        try
        {
            // A bare profile with one seat and a fresh body is fitted, so the real prefab is not
            // touched. Without a font, the fit is checked to warn, draw no legend and add one
            // control fewer than the full profile has.
            Assert.Contains("[Warning] No cockpit font is loaded", Logged(() => BananaCockpit.Fit(bare, body, paint, paint, paint)));
            Assert.Empty(body.GetComponentsInChildren<TextMeshPro>(true));
            Assert.Equal(profile.Controls.Count - 1, bare.Controls.Count);
        }
        finally { Host.LoadGame(); }
    }

    [Fact]
    public void HornIsTwoChirpsWithAGapWithinFullScale()
    {
        Prefab();
        var clip = ChassisApi.GetSound(BananacarMod.Horn)!;
        Assert.Equal(0.4f, clip.length, 4);
        var samples = new float[clip.samples];
        Assert.True(clip.GetData(samples, 0));
        Assert.All(samples, sample => Assert.InRange(sample, -1f, 1f));
        // A run of silent samples is required between the chirps, while samples 1000 and 6000 must
        // fall inside the two chirps.
        Assert.All(samples[3675..5145], sample => Assert.Equal(0f, sample));
        Assert.NotEqual(0f, samples[1000]);
        Assert.NotEqual(0f, samples[6000]);
    }

    [Fact]
    public void PaintTargetsOfferBothSlotsOfThePeelAndTheCargoLid()
    {
        var targets = ChassisApi.GetPaintTargets(Prefab()).Select(target => $"{target.Renderer.name} {target.Slot} {target.Accent}");
        Assert.Equal(new[] { "Peel 0 False", "Peel 1 True", "CargoPeel 0 False", "CargoPeel 1 True" }, targets);
    }

    [Fact]
    public void CargoLidFillsThePeelsHoleAndSwingsOnItsHinge()
    {
        var prefab = Prefab();
        var peel = Named(prefab, "Peel");
        var lid = Named(prefab, "CargoPeel");
        var skin = peel.GetComponent<MeshFilter>()!.sharedMesh!.vertices;
        var mesh = lid.GetComponent<MeshFilter>()!.sharedMesh!;
        var corners = mesh.GetTriangles(0).Concat(mesh.GetTriangles(1)).Distinct().OrderBy(index => index).ToArray();
        // Indices are ring*30+side, so the lid covers rings 8 to 10 and the seven sides 27, 28,
        // 29, 0, 1, 2, 3 across the seam; for example ring 9, side 28 is 298.
        var expected = from ring in new[] { 8, 9, 10 } from side in new[] { 0, 1, 2, 3, 27, 28, 29 } orderby ring * 30 + side select ring * 30 + side;
        Assert.Equal(expected, corners);
        // Three rings by seven sides make 2 by 6 quads, twelve in all, each two triangles or six
        // indices; ten quads go to submesh 0 and two to submesh 1.
        Assert.Equal((10 * 6, 2 * 6), (mesh.GetTriangles(0).Length, mesh.GetTriangles(1).Length));
        foreach (var corner in corners)
            Near(peel.TransformPoint(skin[corner]), lid.TransformPoint(mesh.vertices[corner]));

        var cargo = ChassisApi.GetProfile(BananacarMod.Code)!.Controls.Single(control => control.Name == "cargo");
        Assert.Equal(("toggle", Vector3.right), (cargo.Kind, cargo.Axis));
        var hinge = Named(prefab, cargo.Path);
        // Vertex 240 is ring 8, side 0; turning the hinge by the control's angle about X must lift
        // it by more than 0.2.
        var rear = lid.TransformPoint(mesh.vertices[8 * 30]);
        hinge.localRotation = Quaternion.Euler(cargo.Angle, 0, 0);
        try { Assert.True(lid.TransformPoint(mesh.vertices[8 * 30]).y > rear.y + .2f); }
        finally { hinge.localRotation = Quaternion.identity; }
    }

    [Fact]
    public void RegistrationIsSkippedWhenTheCodeIsTakenOrFishNetIsMissing()
    {
        Prefab();
        var manager = new GameObject("VehicleManager").AddComponent<VehicleManager>();
        var other = new GameObject("Other").AddComponent<LandVehicle>();
        other.vehicleCode = BananacarMod.Code;
        manager.VehiclePrefabs.Add(other);
        // A manager whose list already holds the code must log and keep the other vehicle instead
        // of adding the Bananacar.
        Assert.Contains($"Vehicle code {BananacarMod.Code} is in use", Logged(manager.Awake));
        Assert.Same(other, manager.GetVehiclePrefab(BananacarMod.Code));

        var network = InstanceFinder.NetworkManager;
        InstanceFinder.NetworkManager = null;
        try
        {
            var vehicles = Resources.FindObjectsOfTypeAll<LandVehicle>().Length;
            VehicleManager? orphan = null;
            Assert.Contains("FishNet spawnable prefabs are unavailable", Logged(() => orphan = Host.WakeManager()));
            Assert.Null(orphan!.GetVehiclePrefab(BananacarMod.Code));
            // The count of live LandVehicles must not change, so no vehicle is left behind when
            // registration is skipped.
            Assert.Equal(vehicles, Resources.FindObjectsOfTypeAll<LandVehicle>().Length);
        }
        finally { InstanceFinder.NetworkManager = network; }
    }

    [Fact]
    public void FitsRefuseADonorTheyCannotRebuild()
    {
        Prefab();
        // Each donor is a copy of the Hounddog, so breaking it never alters the shared stock
        // prefab.
        LandVehicle Donor() => UnityEngine.Object.Instantiate(Host.Hounddog.gameObject, null, false).GetComponent<LandVehicle>()!;
        void Refused(string message, Action fit) => Assert.Contains(message, Assert.Throws<InvalidOperationException>(fit).Message);

        var threeWheels = Donor();
        // Destroy acts at once in the stub, so the wheel is gone from the hierarchy before Fit
        // counts the wheels.
        UnityEngine.Object.Destroy(threeWheels.GetComponentsInChildren<Wheel>(true)[3].gameObject);
        Refused("Expected four donor wheels, found 3", () => BananaHandling.Fit(threeWheels));
        var noCollider = Donor();
        noCollider.GetComponentsInChildren<Wheel>(true)[2].wheelCollider = null;
        Refused("Missing wheel collider", () => BananaHandling.Fit(noCollider));

        var noSeats = Donor();
        noSeats.Seats = Array.Empty<VehicleSeat>();
        Refused("model or its seats are missing", () => BananaBody.Fit(noSeats));
        var noModel = Donor();
        noModel.vehicleModel = null;
        Refused("model or its seats are missing", () => BananaBody.Fit(noModel));
        // Refusing must leave every renderer enabled, so the check has to come before anything is
        // hidden.
        Assert.All(noModel.GetComponentsInChildren<MeshRenderer>(true), renderer => Assert.True(renderer.enabled));
        var noLights = Donor();
        UnityEngine.Object.Destroy(noLights.GetComponent<VehicleLights>());
        Refused("no VehicleLights", () => BananaBody.Fit(noLights));
        var fiveSeats = Donor();
        // The fifth seat repeats seat 0's reference, so only the count differs from the stock
        // seats.
        fiveSeats.Seats = fiveSeats.Seats!.Append(fiveSeats.Seats![0]).ToArray();
        Refused("Unexpected Hounddog seat at index 4", () => BananaBody.Fit(fiveSeats));

        // A destroyed shader leaves the live list, so Shader.Find returns null until the finally
        // block's LoadGame makes a new one.
        UnityEngine.Object.Destroy(Shader.Find("Universal Render Pipeline/Lit"));
        try
        {
            var unshaded = Donor();
            Refused("URP Lit shader is unavailable", () => BananaBody.Fit(unshaded));
            Assert.All(unshaded.GetComponentsInChildren<MeshRenderer>(true), renderer => Assert.True(renderer.enabled));
        }
        finally { Host.LoadGame(); }
    }
}
