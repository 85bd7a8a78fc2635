// Stand-in for Chassis.Api, another mod's API that can't be had here: the vehicle profiles that mods
// hand it, and a registry that keeps them, with the look-ups the host and the tests read back. It
// builds no interior, gauges or controls itself.
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.Vehicles;
using UnityEngine;

namespace Chassis.Api;

public sealed class ChassisProfile
{
    public string Code { get; set; } = "";
    public HornProfile Horn { get; set; }
    public LampProfile Lamps { get; set; } = new();
    public bool AutoLights { get; set; }
    public SteeringProfile Steering { get; set; }
    public List<SeatProfile> Seats { get; } = new();
    public InteriorProfile Interior { get; set; } = new();
    public List<GaugeProfile> Gauges { get; } = new();
    public List<ControlProfile> Controls { get; } = new();
}

public sealed class HornProfile
{
    public string Clip { get; set; } = "";
    public Vector3 Position { get; set; }
}

/// <summary>Names of the objects that blink with each indicator.</summary>
public sealed class LampProfile
{
    public List<string> Left { get; } = new();
    public List<string> Right { get; } = new();
}

public sealed class SteeringProfile
{
    public string Path { get; set; } = "";
    public float Ratio { get; set; }
}

public sealed class SeatProfile
{
    public int Index { get; set; }
    /// <summary>Where the seat sits, in the body's space.</summary>
    public Vector3 Position { get; set; }
    public bool Steers { get; set; }
    public float Cushion { get; set; }
    public Vector3 Eyes { get; set; }
    public FeetProfile Feet { get; } = new();
}

public sealed class FeetProfile
{
    public Vector3 Position { get; set; }
}

public sealed class InteriorProfile
{
    public bool Lining { get; set; }
    public Material Glass { get; set; }
    public List<KitPart> Parts { get; } = new();
}

public sealed class KitPart
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Parent { get; set; } = "";
    public Vector3 Position { get; set; }
    public Vector3 Size { get; set; }
    public Vector3 Rotation { get; set; }
    public Color Color { get; set; }
}

public sealed class GaugeProfile
{
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Path { get; set; } = "";
    public string Source { get; set; } = "";
    public string Format { get; set; } = "";
    public float Size { get; set; }
    public Color Color { get; set; }
}

public sealed class ControlProfile
{
    public string Name { get; set; } = "";
    public string Label { get; set; } = "";
    public string Action { get; set; } = "";
    public string Source { get; set; } = "";
    public string Path { get; set; } = "";
    public string Kind { get; set; } = "";
    public Vector3 Axis { get; set; }
    public float Angle { get; set; }
    public float Min { get; set; }
    public float Max { get; set; }
    public float Step { get; set; }
    public float Press { get; set; }
    public float Default { get; set; }
}

/// <summary>A material slot that the paint menu recolours; an accent takes the second colour.</summary>
public sealed class PaintTarget
{
    public PaintTarget(Renderer renderer, int slot, bool accent = false) => (Renderer, Slot, Accent) = (renderer, slot, accent);
    public Renderer Renderer { get; }
    public int Slot { get; }
    public bool Accent { get; }
}

public static class ChassisApi
{
    private static readonly Dictionary<string, ChassisProfile> Profiles = new();
    private static readonly Dictionary<string, AudioClip> Sounds = new();
    private static readonly Dictionary<string, Func<LandVehicle, IEnumerable<PaintTarget>>> Paint = new();

    public static void Register(ChassisProfile profile) => Profiles[profile.Code] = profile;
    public static void RegisterSound(string name, AudioClip clip) => Sounds[name] = clip;
    public static void SetPaintTargets(string code, Func<LandVehicle, IEnumerable<PaintTarget>> targets) => Paint[code] = targets;

    /// <summary>The profile of car.Seats[index], placed in body space; steering is the wheel it holds, if any.</summary>
    public static SeatProfile FitSeat(LandVehicle car, int index, Transform body, Transform steering, float cushion)
    {
        var seat = car.Seats![index];
        return new SeatProfile { Index = index, Position = body.InverseTransformPoint(seat.transform.position), Steers = steering != null, Cushion = cushion };
    }

    public static ChassisProfile GetProfile(string code) => Profiles.GetValueOrDefault(code);
    public static AudioClip GetSound(string name) => Sounds.GetValueOrDefault(name);

    public static IEnumerable<PaintTarget> GetPaintTargets(LandVehicle car) =>
        Paint.TryGetValue(car.vehicleCode, out var targets) ? targets(car) : Array.Empty<PaintTarget>();
}
