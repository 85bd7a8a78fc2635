/*
 * Describes the banana car's dashboard, glovebox, ignition and mirrors to Chassis as kit parts,
 * gauges and controls appended to one ChassisProfile, and bakes the instrument cluster and emblem
 * meshes straight onto the body. Fit is the only entry point. It carries the profile, a holder for
 * text labels, the resolved font and the driver's eye position in a Cockpit value passed by ref,
 * so every helper appends to the same lists. Kit is the one writer of Interior.Parts. Gauge, Lamp
 * and Switch each pair a part with a profile entry whose Path is that part's name.
 */
using System.Collections.Generic;
using Chassis.Api;
using UnityEngine;

namespace Bananacar;

internal static class BananaCockpit
{
    /// <summary>
    /// Z plane for the text labels printed above the switches; GaugeFaceZ is the plane of the
    /// emblem and the gauge digits, and the cluster face sits 1 mm behind it.
    /// </summary>
    private const float ButtonFaceZ = 0.78f;
    private const float GaugeFaceZ = 0.8935f;

    private static readonly Color Green = new(.17f, .29f, .10f);
    private static readonly Color Ink = new(.06f, .11f, .04f);
    private static readonly Color Cream = new(.98f, .88f, .51f);
    private static readonly Color Lime = new(.56f, .75f, .24f);
    private static readonly Color Red = new(.85f, .19f, .065f);
    /// <summary>
    /// State shared by every helper through ref. A null font turns every Legend call into a no-op,
    /// and eye must be set before AngleTowardCockpit is used.
    /// </summary>
    private struct Cockpit { public ChassisProfile profile; public Il2CppTMPro.TMP_FontAsset? font; public GameObject? legend; public Vector3 eye; }

    internal static void Fit(
        ChassisProfile profile, Transform body, Material dial, Material bezel, Material peel)
    {
        Cockpit cockpit = new() { profile = profile };
        // Replaces the interior before any Kit call, so every part below lands in this fresh Parts
        // list and anything added earlier is dropped.
        cockpit.profile.Interior = new InteriorProfile { Lining = false, Glass = null };
        // One holder object for all TextMeshPro labels, parented to the body with its local frame
        // kept, so label positions are in body space.
        cockpit.legend = new GameObject("BananaDashMarkings") { layer = body.gameObject.layer };
        cockpit.legend.transform.SetParent(body, false);
        cockpit.font = Il2CppTMPro.TMP_Settings.defaultFontAsset;
        // When TMP has no default font, the first non-null font asset already loaded is used
        // instead.
        if (cockpit.font == null) foreach (Il2CppTMPro.TMP_FontAsset asset in Resources.FindObjectsOfTypeAll<Il2CppTMPro.TMP_FontAsset>()) {
            if (asset != null) { cockpit.font = asset; break; }}
        if (cockpit.font == null) BananacarMod.Log.Warning("No cockpit font is loaded. The controls retain their Chassis hover labels.");

        Panel("BananaDashLeft", new Vector3(-0.432f, .153f, .955f), new Vector3(.51f, .186f, .30f), Green, ref cockpit);
        Panel("BananaCentreStack", new Vector3(.043f, .195f, .948f), new Vector3(.44f, .22f, .31f), Green, ref cockpit);
        Panel("BananaSwitchFascia", new Vector3(.016f, .185f, .789f), new Vector3(.358f, .198f, .016f), Ink, ref cockpit);
        Panel("BananaGaugeStand", new Vector3(.043f, .331f, .974f), new Vector3(.270f, .065f, .085f), Green, ref cockpit);
        // The cluster and emblem are real meshes on the body rather than kit parts, so they bypass
        // the profile.
        BuildInstruments(body, dial, bezel, peel);

        // Speed and RPM use larger digits (.037 and .033) than the odometer and trip readouts
        // (.024). The format strings select whole numbers or one decimal.
        Gauge("speed", "SPEED", new Vector3(-.084f, .470f, GaugeFaceZ), "0", .037f, ref cockpit);
        Gauge("rpm", "RPM", new Vector3(.152f, .470f, GaugeFaceZ), "0", .033f, ref cockpit);
        Gauge("odometer", "ODO", new Vector3(-.079f, .398f, GaugeFaceZ), "0.0", .024f, ref cockpit);
        Gauge("trip", "TRIP", new Vector3(.145f, .398f, GaugeFaceZ), "0.0", .024f, ref cockpit);
        Lamp("indicator_left", new Vector3(-.157f, .502f, .893f), Lime, ref cockpit);
        Lamp("indicator_right", new Vector3(.222f, .502f, .893f), Lime, ref cockpit);
        Lamp("lights", new Vector3(.040f, .407f, .893f), new Color(.25f, .65f, 1f), ref cockpit);
        Lamp("auto_ignition", new Vector3(-.114f, .129f, .786f), new Color(1f, .61f, .12f), ref cockpit);

        // Indicators and trip reset pass an empty source, which makes them momentary buttons.
        // Hazard, lights and auto ignition pass a source and become toggles.
        Switch("indicator_left", "Left indicator", "LEFT", -.141f, Lime, "", .234f, ref cockpit);
        Switch("indicator_right", "Right indicator", "RIGHT", -.073f, Lime, "", .234f, ref cockpit);
        Switch("hazard", "Hazard lights", "HAZ", -.005f, Red, "hazard", .234f, ref cockpit);
        Switch("lights", "Headlights", "LIGHT", .063f, Cream, "lights", .234f, ref cockpit);
        Switch("trip_reset", "Reset trip meter", "TRIP", .131f, Lime, "", .234f, ref cockpit);
        Switch("auto_ignition", "Auto ignition", "AUTO", -.060f, Cream, "auto_ignition", .129f, ref cockpit);
        Vector3 keyway = new(-.250f, .139f, .795f);
        // The key sits 15 mm nearer the cabin than its socket. The ignition control below turns it
        // 45° about Vector3.back.
        Kit("BananaKeySocket", "button", keyway, new Vector3(.025f, 0, .012f), Ink, Vector3.zero, "", ref cockpit);
        Kit("Chassis_IgnitionKey", "key", keyway + new Vector3(0, 0, -.015f),
            new Vector3(.009f, .030f, .048f), new Color(.65f, .70f, .57f), Vector3.zero, "", ref cockpit);
        cockpit.profile.Controls.Add(new ControlProfile { Name = "ignition", Label = "Ignition", Action = "ignition",
            Source = "ignition", Path = "Chassis_IgnitionKey", Kind = "toggle", Axis = Vector3.back, Angle = 45f });
        Legend("KEY", new Vector3(-.250f, .185f, .804f), .016f, ref cockpit);
        Vector3 dome = new(.050f, .142f, .762f);
        Panel("Chassis_DomeLight", dome, new Vector3(.060f, .028f, .024f), Cream, ref cockpit);
        // Min 0, Max 2 and Step 1 give the cabin light a knob with three positions: 0, 1 and 2.
        cockpit.profile.Controls.Add(new ControlProfile { Name = "dome", Label = "Cabin light",
            Path = "Chassis_DomeLight", Kind = "knob", Min = 0, Max = 2, Step = 1, Angle = 0f,
            Axis = Vector3.forward, Press = .006f });
        Legend("CABIN", new Vector3(dome.x, .181f, ButtonFaceZ), .016f, ref cockpit);

        // Back, shelf, shade and two sides enclose the glovebox space behind the lid at z .793.
        Panel("BananaGloveboxBack", new Vector3(.454f, .160f, 1.020f), new Vector3(.390f, .200f, .046f), Ink, ref cockpit);
        Panel("BananaGloveboxShelf", new Vector3(.454f, .085f, .917f), new Vector3(.390f, .035f, .240f), Green, ref cockpit);
        Panel("BananaGloveboxShade", new Vector3(.454f, .243f, .917f), new Vector3(.390f, .034f, .240f), Green, ref cockpit);
        Panel("BananaGloveboxSideL", new Vector3(.282f, .160f, .917f), new Vector3(.045f, .180f, .240f), Green, ref cockpit);
        Panel("BananaGloveboxSideR", new Vector3(.626f, .160f, .917f), new Vector3(.045f, .180f, .240f), Green, ref cockpit);
        Panel("Chassis_GloveboxLid", new Vector3(.454f, .168f, .793f), new Vector3(.306f, .128f, .031f), Green, ref cockpit);
        // Parenting the handle to Chassis_GloveboxLid makes it follow the lid.
        Kit("BananaGloveboxHandle", "panel", new Vector3(.454f, .196f, .770f), new Vector3(.110f, .015f, .023f),
            Cream, Vector3.zero, "Chassis_GloveboxLid", ref cockpit);
        cockpit.profile.Controls.Add(new ControlProfile { Name = "glovebox", Label = "Glovebox",
            Path = "Chassis_GloveboxLid", Action = "glovebox", Axis = Vector3.forward, Press = .005f });
        cockpit.profile.Controls.Add(new ControlProfile { Name = "horn", Label = "Banana horn",
            Path = "BananaHornButton", Action = "horn", Axis = Vector3.forward, Press = .008f });
        // Reads the first seat's eyes, so the profile must already have at least one seat. The
        // mirrors below are aimed at this point.
        cockpit.eye = cockpit.profile.Seats[0].Eyes;

        Vector3 mirror = new(.020f, .733f, 1.075f);
        Panel("BananaCentreMirrorStem", new Vector3(.020f, .606f, 1.102f), new Vector3(.029f, .202f, .030f), Green, ref cockpit);
        Panel("BananaCentreMirrorBase", new Vector3(.020f, .504f, 1.050f), new Vector3(.068f, .044f, .140f), Green, ref cockpit);
        Kit("Chassis_RearMirror", "mirror", mirror, new Vector3(.298f, .091f, .030f), Ink,
            AngleTowardCockpit(mirror, new Vector3(0, -.018f, -1), ref cockpit), "", ref cockpit);
        // side 0 builds the left mirror (x = -1) and side 1 the right (x = +1). Every x offset and
        // the stand's lean are mirrored by that sign, so the stand tilts +13° on the left and -13°
        // on the right.
        for (int side = 0; side < 2; side++)
        {
            float x = side == 0 ? -1f : 1f;
            string suffix = side == 0 ? "L" : "R";
            Vector3 pivot = new(x * .744f, .530f, 1.360f);
            Panel("BananaMirrorBase" + suffix, new Vector3(x * .675f, .211f, 1.400f),
                new Vector3(.094f, .083f, .095f), Green, ref cockpit);
            Kit("BananaMirrorStand" + suffix, "panel", new Vector3(x * .709f, .350f, 1.402f),
                new Vector3(.038f, .276f, .041f), Green, new Vector3(0f, 0f, -x * 13f), "", ref cockpit);
            Vector3 angle = AngleTowardCockpit(pivot, new Vector3(x * .268f, -.035f, -1), ref cockpit);
            // Places the housing 12 mm along the glass's own forward axis, so it stays behind the
            // glass at any aim angle.
            Vector3 housing = pivot + Quaternion.Euler(angle) * new Vector3(0f, 0f, .012f);
            Kit("BananaMirrorHousing" + suffix, "panel", housing, new Vector3(.229f, .130f, .042f), Ink, angle, "", ref cockpit);
            Kit("Chassis_SideMirror" + suffix, "mirror", pivot, new Vector3(.211f, .112f, .036f), Ink, angle, "", ref cockpit);
        }
    }

    private static void BuildInstruments(Transform body, Material dial, Material bezel, Material peel)
    {
        // Eight points trace the cluster's outline clockwise from the lower left, in metres around
        // centre.
        Vector2[] rim = new[] {
            new Vector2(-.193f, -.088f), new Vector2(-.231f, -.042f), new Vector2(-.227f, .042f),
            new Vector2(-.182f, .081f), new Vector2(.171f, .081f), new Vector2(.225f, .045f),
            new Vector2(.231f, -.033f), new Vector2(.199f, -.088f) };
        var vertices = new List<Vector3>(); var face = new List<int>(); var bezelBand = new List<int>(); var side = new List<int>();
        Vector3 centre = new(.037f, .439f, GaugeFaceZ + .001f);
        // Builds three rings of eight vertices. Ring 0 (indices 0–7) is the dial face, shrunk to
        // 96%×89%. Ring 1 (8–15) is the full outline 14 mm deeper. Ring 2 (16–23) is an 80%×78%
        // back 130 mm deep.
        foreach (Vector2 point in rim) vertices.Add(centre + new Vector3(point.x * .96f, point.y * .89f, 0));
        foreach (Vector2 point in rim) vertices.Add(centre + new Vector3(point.x, point.y, .014f));
        foreach (Vector2 point in rim) vertices.Add(centre + new Vector3(point.x * .80f, point.y * .78f, .130f));
        int count = rim.Length;
        for (int i = 0; i < count; i++)
        {
            // For i from 1 to 6, this fans triangles from vertex 0 to give the 6 face triangles.
            // It also fans a back cap from vertex 16 with the winding reversed, so the cap faces
            // the other way.
            if (i > 0 && i < count - 1) { face.AddRange(new[] { 0, i, i + 1 }); side.AddRange(new[] { count * 2, count * 2 + i + 1, count * 2 + i }); }
            // next wraps 7 back to 0, which closes the bezel and the side walls.
            int next = (i + 1) % count;
            // Each pair of triangles joins ring 0 to ring 1 (the bezel lip), and the next line
            // joins ring 1 to ring 2 (the housing sides).
            bezelBand.AddRange(new[] { i, i + count, next + count, i, next + count, next });
            side.AddRange(new[] { i + count, i + count * 2, next + count * 2, i + count, next + count * 2, next + count });
        }
        // Three submeshes map in order to the dial, bezel and dial materials, so the face and the
        // sides share the dial material.
        BananaBody.MeshPart(body, "Banana instrument cluster", vertices, new List<int>[] { face, bezelBand, side }, new[] { dial, bezel, dial }, null);

        Vector2[] emblem = new[] {
            new Vector2(-.036f, .012f), new Vector2(-.034f, .017f), new Vector2(-.023f, .002f),
            new Vector2(-.019f, .011f), new Vector2(-.005f, -.006f), new Vector2(.003f, .008f),
            new Vector2(.017f, -.006f), new Vector2(.016f, .014f), new Vector2(.033f, .005f),
            new Vector2(.024f, .027f), new Vector2(.036f, .023f), new Vector2(.028f, .036f),
            new Vector2(.032f, .042f), new Vector2(.026f, .042f) };
        var emblemVertices = new List<Vector3>(); var emblemTris = new List<int>();
        foreach (Vector2 point in emblem) emblemVertices.Add(new Vector3(.040f + point.x, .453f + point.y, GaugeFaceZ));
        // The 14 points form a strip in pairs. i takes the values 0, 2 … 10, and each step emits a
        // quad (i, i+1, i+3) and (i, i+3, i+2), giving 6 quads that link one pair to the next.
        for (int i = 0; i < emblem.Length - 2; i += 2) emblemTris.AddRange(new[] { i, i + 1, i + 3, i, i + 3, i + 2 });
        BananaBody.MeshPart(body, "Banana instrument emblem", emblemVertices, new List<int>[] { emblemTris }, new[] { peel }, null);
    }

    private static void AddLegend(Transform parent, Il2CppTMPro.TMP_FontAsset font, string words, Vector3 at, float height)
    {
        GameObject plate = new(words) { layer = parent.gameObject.layer };
        plate.transform.SetParent(parent, false);
        plate.transform.localPosition = at;
        Il2CppTMPro.TextMeshPro label = plate.AddComponent<Il2CppTMPro.TextMeshPro>();
        label.font = font;
        label.fontSize = 8f;
        label.alignment = Il2CppTMPro.TextAlignmentOptions.Center;
        label.color = Cream;
        label.text = words;
        // Scales the text so its laid-out height matches height. For example, a preferredHeight of
        // 10 with height .016 gives scale .0016. The .001 floor avoids division by zero for empty
        // text.
        plate.transform.localScale = Vector3.one * (height / Mathf.Max(.001f, label.preferredHeight));
    }

    private static void Kit(
        string name, string kind, Vector3 at, Vector3 size, Color color,
        Vector3 rotation, string parent, ref Cockpit cockpit)
    {
        // The only place parts are added. Parent names another part by its Name, and an empty
        // string attaches the part to the interior root.
        cockpit.profile.Interior.Parts.Add(new KitPart { Name = name, Kind = kind,
            Position = at, Size = size, Color = color, Rotation = rotation, Parent = parent });
    }

    private static void Panel(string name, Vector3 at, Vector3 size, Color color, ref Cockpit cockpit)
    {
        Kit(name, "panel", at, size, color, default, "", ref cockpit);
    }

    private static void Legend(string text, Vector3 at, float height, ref Cockpit cockpit)
    {
        if (cockpit.font != null) AddLegend(cockpit.legend!.transform, cockpit.font, text, at, height);
    }

    private static void Gauge(string name, string caption, Vector3 at, string format, float size, ref Cockpit cockpit)
    {
        string socket = "BananaGauge_" + name;
        // The socket is a 1 mm ink cube that only gives the digit readout a named anchor point.
        Panel(socket, at, new Vector3(.001f, .001f, .001f), Ink, ref cockpit);
        cockpit.profile.Gauges.Add(new GaugeProfile { Name = name, Kind = "digits", Path = socket,
            Source = name, Format = format, Size = size, Color = Cream });
        // The caption floats 25 mm above the readout.
        Legend(caption, at + new Vector3(0, .025f, 0), .015f, ref cockpit);
    }

    private static void Lamp(string name, Vector3 at, Color glow, ref Cockpit cockpit)
    {
        string socket = "BananaLamp_" + name;
        // The lamp housing is always green. The glow colour goes on the gauge entry, which is
        // driven by the source of the same name.
        Kit(socket, "lamp", at, new Vector3(.017f, .012f, .007f), Green, default, "", ref cockpit);
        cockpit.profile.Gauges.Add(new GaugeProfile { Name = name, Kind = "lamp", Path = socket, Source = name, Color = glow });
    }
    private static void Switch(string action, string label, string marking, float x, Color color, string source, float y, ref Cockpit cockpit)
    {
        Vector3 at = new(x, y, .771f);
        string path = "BananaSwitch_" + action;
        Panel(path, at, new Vector3(.044f, .034f, .018f), color, ref cockpit);
        cockpit.profile.Controls.Add(new ControlProfile { Name = action, Label = label, Path = path, Action = action,
            Source = source, Kind = source.Length == 0 ? "button" : "toggle", Axis = Vector3.forward,
            Angle = 0, Press = .007f, Default = action == "auto_ignition" ? 1f : 0f });
        Legend(marking, new(x, y + .042f, ButtonFaceZ), .017f, ref cockpit);
    }

    private static Vector3 AngleTowardCockpit(Vector3 pivot, Vector3 rearward, ref Cockpit cockpit)
    {
        Vector3 toEye = cockpit.eye - pivot;
        // Adding the unit vectors toward the eye and rearward gives their bisector. A mirror whose
        // normal lies on that bisector reflects the rear view toward the eye.
        Vector3 direction = toEye.normalized + rearward.normalized;
        // LookRotation aims the part's forward axis opposite the bisector, so the part's back face
        // (-z) faces the cabin along that normal.
        return Quaternion.LookRotation(-direction.normalized, Vector3.up).eulerAngles;
    }
}
