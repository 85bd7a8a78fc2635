// Stand-in for the game's vehicles (Il2CppScheduleOne.Vehicles): the components the mod reads and
// sets, the vehicle manager that lists vehicle prefabs, the lamp work of VehicleLights, and a builder
// of the stock Hounddog prefab as the game ships it. No driving, physics or rendering.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Il2CppFishNet.Object;
using UnityEngine;

namespace Il2CppScheduleOne.Vehicles;

public sealed class LandVehicle : MonoBehaviour
{
    public string vehicleCode = "", vehicleName = "";
    public float vehiclePrice, TopSpeed, maxSteeringAngle, steerRate;
    public GameObject vehicleModel;
    public VehicleSeat[] Seats;
}

public sealed class VehicleSeat : MonoBehaviour { }

public sealed class Wheel : MonoBehaviour
{
    public WheelCollider wheelCollider;
    public Transform wheelModel;
}

public sealed class VehicleLights : MonoBehaviour
{
    public bool headLightsOn, brakesApplied, reversing, hasReverseLights;
    public MeshRenderer[] headLightMeshes = System.Array.Empty<MeshRenderer>(), brakeLightMeshes = System.Array.Empty<MeshRenderer>(),
        reverseLightMeshes = System.Array.Empty<MeshRenderer>();
    public Material headlightMat_On, headLightMat_Off, brakeLightMat_On, brakeLightMat_Off, reverseLightMat_On, reverseLightMat_Off;
    public Light[] headLightSources;

    /// <summary>Each frame: lit materials and head light sources follow the vehicle's lamp state.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        Show(headLightMeshes, headLightsOn ? headlightMat_On : headLightMat_Off);
        foreach (var source in headLightSources ?? System.Array.Empty<Light>()) if (source != null) source.enabled = headLightsOn;
        Show(brakeLightMeshes, brakesApplied ? brakeLightMat_On : brakeLightMat_Off);
        if (hasReverseLights) Show(reverseLightMeshes, reversing ? reverseLightMat_On : reverseLightMat_Off);
    }

    private static void Show(MeshRenderer[] meshes, Material material)
    {
        foreach (var mesh in meshes) if (mesh != null) mesh.sharedMaterial = material;
    }
}

public sealed class VehicleManager : MonoBehaviour
{
    public List<LandVehicle> VehiclePrefabs = new();

    public LandVehicle GetVehiclePrefab(string code) => VehiclePrefabs.Find(vehicle => vehicle.vehicleCode == code);

    /// <summary>The engine calls this once when the manager wakes; here the host does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { }
}

/// <summary>The stock Hounddog prefab: body meshes under its model, four wheels, four seats, lamps.</summary>
public static class Hounddog
{
    public static LandVehicle Build()
    {
        var root = new GameObject("Hounddog") { layer = 11 };
        var car = root.AddComponent<LandVehicle>();
        (car.vehicleCode, car.vehicleName, car.vehiclePrice, car.TopSpeed, car.maxSteeringAngle, car.steerRate) = ("hounddog", "Hounddog", 9500f, 24f, 35f, 90f);
        root.AddComponent<NetworkObject>();
        var model = Child(root.transform, "Model", Vector3.zero).gameObject;
        car.vehicleModel = model;
        var paint = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Hounddog paint" };
        Part(model.transform, "Body", new Vector3(0, .1f, 0), new Vector3(1.8f, .6f, 4.4f), paint);
        Part(model.transform, "Cabin", new Vector3(0, .6f, -.2f), new Vector3(1.6f, .5f, 2.2f), paint);
        var lights = root.AddComponent<VehicleLights>();
        lights.headLightMeshes = new[] { Part(model.transform, "Headlight_L", new Vector3(-.6f, .2f, 2.2f), new Vector3(.3f, .15f, .05f), paint),
            Part(model.transform, "Headlight_R", new Vector3(.6f, .2f, 2.2f), new Vector3(.3f, .15f, .05f), paint) };
        lights.brakeLightMeshes = new[] { Part(model.transform, "Brakelight_L", new Vector3(-.6f, .2f, -2.2f), new Vector3(.3f, .1f, .05f), paint),
            Part(model.transform, "Brakelight_R", new Vector3(.6f, .2f, -2.2f), new Vector3(.3f, .1f, .05f), paint) };
        (lights.headLightMat_Off, lights.headlightMat_On) = (paint, new Material(paint) { name = "Hounddog lamp on" });
        (lights.brakeLightMat_Off, lights.brakeLightMat_On) = (paint, new Material(paint) { name = "Hounddog brake on" });
        lights.headLightSources = new[] { -1f, 1f }.Select(x => Child(root.transform, "HeadLightSource", new Vector3(x * .6f, .2f, 2.3f)).gameObject.AddComponent<Light>()).ToArray();
        foreach (var (x, z) in new[] { (-.8f, 1.4f), (.8f, 1.4f), (-.8f, -1.4f), (.8f, -1.4f) })
        {
            var wheel = Child(root.transform, z > 0 ? "Wheel_Front" : "Wheel_Rear", new Vector3(x, -.3f, z)).gameObject.AddComponent<Wheel>();
            wheel.wheelModel = Child(wheel.transform, "WheelModel", Vector3.zero);
            Part(wheel.wheelModel, "Tyre", Vector3.zero, new Vector3(.25f, .7f, .7f), paint);
            wheel.wheelCollider = wheel.gameObject.AddComponent<WheelCollider>();
        }

        car.Seats = new[] { (-.4f, .3f), (.4f, .3f), (-.4f, -.6f), (.4f, -.6f) }
            .Select(seat => Child(root.transform, "Seat", new Vector3(seat.Item1, 0, seat.Item2)).gameObject.AddComponent<VehicleSeat>()).ToArray();
        Child(root.transform, "FrontAxlePosition", new Vector3(0, -.3f, 1.4f));
        Child(root.transform, "RearAxlePosition", new Vector3(0, -.3f, -1.4f));
        return car;
    }

    private static Transform Child(Transform parent, string name, Vector3 at)
    {
        var child = new GameObject(name) { layer = parent.gameObject.layer };
        child.transform.SetParent(parent, false);
        child.transform.localPosition = at;
        return child.transform;
    }

    private static MeshRenderer Part(Transform parent, string name, Vector3 at, Vector3 size, Material paint)
    {
        var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
        part.name = name;
        part.transform.SetParent(parent, false);
        (part.transform.localPosition, part.transform.localScale) = (at, size);
        var renderer = part.GetComponent<MeshRenderer>()!;
        renderer.sharedMaterial = paint;
        return renderer;
    }
}
