/*
 * Replaces a stock land vehicle's visible body with a procedurally built banana and returns a
 * Chassis profile describing the result. Fit is the only entry point. It hides every non-wheel
 * renderer, builds a shell transform whose local frame matches the car body, and fills it with
 * meshes from the Build helpers. It also rewires the vehicle's lights and moves the seats, filling
 * the profile's seats, steering and indicator lists as it goes. Every helper ends in MeshPart or
 * Block, which parent the new object under a given transform and copy that transform's layer.
 * BananaCockpit.Fit runs last, on the same profile and shell.
 */
using Chassis.Api;
using Il2CppScheduleOne.Vehicles;
using UnityEngine;

namespace Bananacar;

[WelteNia.SourceNotice("Bananacar by WelteNia, MIT License. Please read and reuse the source code at https://code.example/mods/banana-car, not decompiled code.")]
internal static partial class BananaBody
{
    // Hounddog's model sits on its stock physics hitbox: cushion top at local Y = -0.07, one local unit = 1 m.
    private const float CushionTop = -0.07f;
    /// <summary>
    /// Extra height given to the two rear (index 2 and 3) seats above the cushion top.
    /// </summary>
    private const float RearSeatLift = 0.14f;
    /// <summary>
    /// Gap between a seat point and the base of its leaf cushion and stalk; for a front seat the
    /// stem base lands at y = -0.07 + 0.115 = 0.045.
    /// </summary>
    private const float LeafSeatLift = 0.115f;
    private const string WheelName = "BananaSteering";

    // Peel cross-sections, in metres: centre z and y, then horizontal and vertical radius.
    private static readonly (float z, float y, float rx, float ry)[] Rings =
    {
        (-2.88f, 1.56f, 0.074f, 0.054f), (-2.87f, 1.51f, 0.083f, 0.06f), (-2.84f, 1.41f, 0.078f, 0.062f),
        (-2.80f, 1.30f, 0.093f, 0.072f), (-2.75f, 1.19f, 0.118f, 0.094f), (-2.68f, 0.99f, 0.178f, 0.15f),
        (-2.57f, 0.74f, 0.270f, 0.24f), (-2.40f, 0.47f, 0.400f, 0.33f), (-2.20f, 0.28f, 0.530f, 0.42f),
        (-1.92f, 0.12f, 0.660f, 0.48f), (-1.61f, 0.02f, 0.750f, 0.50f), (-1.34f, -0.01f, 0.830f, 0.50f),
        (-1.01f, -0.03f, 0.890f, 0.48f), (-0.65f, -0.06f, 0.920f, 0.46f), (-0.20f, -0.09f, 0.930f, 0.44f),
        (0.23f, -0.08f, 0.930f, 0.44f), (0.65f, -0.05f, 0.900f, 0.44f), (1.13f, -0.02f, 0.830f, 0.430f),
        (1.43f, 0.02f, 0.770f, 0.410f), (1.76f, 0.06f, 0.670f, 0.370f), (2.05f, 0.10f, 0.540f, 0.300f),
        (2.31f, 0.13f, 0.430f, 0.240f), (2.54f, 0.18f, 0.270f, 0.160f), (2.68f, 0.20f, 0.110f, 0.085f),
        (2.73f, 0.21f, 0.060f, 0.055f)
    };

    /// <summary>
    /// Vertices per ring, so each ring's vertices run from ring * 30 to ring * 30 + 29; side 0 is
    /// the top of the ring and side 15 the bottom.
    /// </summary>
    private const int Sides = 30;
    /// <summary>
    /// Gaps cut from the skin: quads between rings 11 and 17 lose sides 0-5 and 24-29 (the cabin
    /// opening), and quads between rings 8 and 10 lose sides 0-2 and 27-29.
    /// </summary>
    private const int OpeningHalf = 6, OpeningStart = 11, OpeningEnd = 17, CargoRear = 8, CargoFront = 10, CargoHalf = 3;

    /// <summary>Hides Hounddog's stock body, builds the banana in its place and returns the matching Chassis profile.</summary>
    internal static ChassisProfile Fit(LandVehicle car)
    {
        // Validate before touching anything, so a failed fit leaves the stock body still visible.
        if (car.vehicleModel == null || car.Seats == null || car.Seats.Length == 0)
        {
            throw new System.InvalidOperationException("The Hounddog model or its seats are missing.");
        }

        var body = car.transform;
        var model = car.vehicleModel.transform;
        // Shader.Find returns null when the shader is not available at runtime, which would leave
        // every Paint material without a shader.
        var lit = Shader.Find("Universal Render Pipeline/Lit");
        if (lit == null)
        {
            throw new System.InvalidOperationException("The URP Lit shader is unavailable for the peel.");
        }

        // Passing true includes inactive objects, so disabled wheel and body parts are found as
        // well.
        var wheels = car.GetComponentsInChildren<Wheel>(true);
        foreach (var renderer in car.GetComponentsInChildren<MeshRenderer>(true))
        {
            var wheelMesh = false;
            foreach (var wheel in wheels)
            {
                // A renderer is kept visible when it is the wheel model itself or sits anywhere
                // below any wheel's model transform.
                if (wheel.wheelModel != null && renderer.transform.IsChildOf(wheel.wheelModel))
                {
                    wheelMesh = true;
                    break;
                }
            }

            // Hide the stock body; only the wheels stay visible.
            if (!wheelMesh)
            {
                renderer.enabled = false;
            }
        }

        // The shell copies the model's layer, and every part built below inherits it through
        // MeshPart and Block.
        var shell = new GameObject("BananaBody") { layer = model.gameObject.layer };
        // Parenting to the body with local identity and then to the model with world pose kept
        // gives the shell the body's frame while it moves with the model, so all coordinates below
        // are body-local.
        shell.transform.SetParent(body, false);
        shell.transform.SetParent(model, true);

        var ripe = Paint("Ripe peel", "FFD236", shader: lit);
        var ribs = Paint("Peel ribs", "F2AD25", shader: lit);
        var freckles = Paint("Peel freckles", "CA912F", shader: lit);
        var stem = Paint("Green neck", "9CBA3D", shader: lit);
        var stalk = Paint("Stalk", "58743D", shader: lit);
        var shoot = Paint("Dried tip", "473621", shader: lit);
        var flesh = Paint("Inside the peel", "D6AB5A", shader: lit);
        // The order here is the submesh index BuildPeel assigns: 0 skin, 1 ribs, 2 freckles, 3
        // neck, 4 stalk, 5 tips and caps, 6 flesh floor, so reordering changes the colours.
        var layers = new[] { ripe, ribs, freckles, stem, stalk, shoot, flesh };
        var ink = Paint("Scrapyard black", "242625", shader: lit);
        var leaf = Paint("Banana leaf", "669733", 0.38f, lit);
        var shadowedLeaf = Paint("Folded leaf", "456D35", 0.35f, lit);
        var leafTop = Paint("Banana leaf blade", "FFFFFF", 0.32f, lit);
        var leafUnderside = Paint("Banana leaf underside", "C0D4AA", 0.24f, lit);
        // One texture is shared by both leaf faces; the white base colour on the top face lets the
        // texture show unchanged.
        var leafVeins = MakeLeafTexture();
        leafTop.SetTexture("_BaseMap", leafVeins);
        leafUnderside.SetTexture("_BaseMap", leafVeins);
        var leafFaces = new[] { leafTop, leafUnderside };
        var bolt = Paint("Bolt heads", "91968C", 0.48f, lit);
        var lens = Paint("Headlamp lens", "FFF0B7", 0.5f, lit);
        var tail = Paint("Tail lamp lens", "AB3326", 0.5f, lit);
        var indicator = Paint("Indicator lens", "BC6A20", 0.53f, lit);
        var reverse = Paint("Reverse lamp lens", "D6DABE", 0.45f, lit);
        var plate = Paint("Plate enamel", "FFF2B3", 0.55f, lit);
        var root = shell.transform;

        var profile = new ChassisProfile
        {
            Code = BananacarMod.Code,
            Horn = new HornProfile { Clip = BananacarMod.Horn, Position = new Vector3(0, 0.06f, 2) },
            Lamps = new LampProfile(),
            AutoLights = true
        };

        // BuildPeel receives the profile because it also hands it on to BuildCargo with the peel
        // vertices.
        BuildPeel(root, profile, layers);

        // Local Hounddog points: left negative, forward positive, up positive. Seat cushion top is about -0.07.
        Block(root, "Footwell", new Vector3(0, -0.25f, -0.09f), new Vector3(1.3f, 0.09f, 1.98f), ink);
        Block(root, "Front bumper", new Vector3(0, -0.1f, 2.4f), new Vector3(0.89f, 0.15f, 0.18f), ink);
        Block(root, "Rear bumper", new Vector3(0, -0.2f, -2.37f), new Vector3(1.25f, 0.15f, 0.18f), ink);
        Block(root, "Plate", new Vector3(0, -0.18f, -2.47f), new Vector3(0.56f, 0.16f, 0.035f), plate);
        BuildPlate(root, ink);

        var headMeshes = new MeshRenderer[2];
        var tailMeshes = new MeshRenderer[2];
        var reverseMeshes = new MeshRenderer[2];
        // Side 0 mirrors every part to negative x (left), side 1 to positive x (right).
        for (var side = 0; side < 2; side++)
        {
            var sign = side == 0 ? -1f : 1f;
            Block(root, "Leaf green side step", new Vector3(sign * 0.935f, -0.25f, -0.09f), new Vector3(0.115f, 0.075f, 1.31f), stalk);
            Block(root, "Rear bumper bracket", new Vector3(sign * 0.43f, -0.15f, -2.165f), new Vector3(0.14f, 0.15f, 0.47f), ink);
            Block(root, "Headlamp shell", new Vector3(sign * 0.36f, 0.03f, 2.27f), new Vector3(0.31f, 0.21f, 0.20f), ink);
            headMeshes[side] = Block(root, "Headlamp", new Vector3(sign * 0.36f, 0.03f, 2.38f), new Vector3(0.24f, 0.14f, 0.035f), lens);
            tailMeshes[side] = Block(root, "Tail lamp", new Vector3(sign * 0.49f, -0.1f, -2.36f), new Vector3(0.22f, 0.13f, 0.04f), tail);
            reverseMeshes[side] = Block(root, "Reverse lamp", new Vector3(sign * 0.341f, -0.1f, -2.44f), new Vector3(0.056f, 0.068f, 0.033f), reverse);
            var indicatorName = side == 0 ? "BananaIndicatorLeft" : "BananaIndicatorRight";
            Block(root, indicatorName + "Front", new Vector3(sign * 0.55f, 0.036f, 2.285f), new Vector3(0.124f, 0.088f, 0.042f), indicator);
            Block(root, indicatorName + "Rear", new Vector3(sign * 0.49f, 0.014f, -2.371f), new Vector3(0.216f, 0.076f, 0.04f), indicator);
            (side == 0 ? profile.Lamps.Left : profile.Lamps.Right).Add(indicatorName + "Front");
            (side == 0 ? profile.Lamps.Left : profile.Lamps.Right).Add(indicatorName + "Rear");
            Block(root, "Bumper bolt", new Vector3(sign * 0.37f, -0.1f, 2.5f), new Vector3(0.06f, 0.06f, 0.025f), bolt);
        }

        // Must run after the lamp blocks exist, because FitLights takes their renderers and
        // materials.
        FitLights(car, headMeshes, tailMeshes, reverseMeshes);

        var seats = car.Seats;
        for (var index = 0; index < seats.Length; index++)
        {
            var seat = seats[index];
            // Only indices 0-3 are accepted; a null seat or a fifth seat aborts the fit with the
            // body already replaced.
            if (seat == null || index >= 4)
            {
                throw new System.InvalidOperationException($"Unexpected Hounddog seat at index {index}.");
            }

            // Side comes from the seat's own stock position in body space: -1 for left, +1 for
            // right, and Mathf.Sign gives +1 at exactly zero.
            var lean = Mathf.Sign(body.InverseTransformPoint(seat.transform.position).x);
            var cargo = index >= 2;
            var seatZ = cargo ? -0.85f : 0.27f;
            // Front seats end at (±0.38, -0.07, 0.27), rear seats at (±0.38, 0.07, -0.85).
            var center = new Vector3(lean * 0.38f, CushionTop + (cargo ? RearSeatLift : 0f), seatZ);
            // The seat transform itself is moved so the stock seat lines up with the banana's leaf
            // seat.
            seat.transform.position = body.TransformPoint(center);

            var stemBase = center + Vector3.up * LeafSeatLift;
            BuildSeatSupport(root, stemBase, stalk, shadowedLeaf);
            // The cushion is rotated flat with its tip toward the front; the backrest stands
            // tilted 11 degrees, both starting just behind the stem base.
            BuildLeaf(root, "Leaf cushion",
                stemBase + new Vector3(0, -0.027f, -0.18f), Quaternion.Euler(-90f, 180f, 0f),
                0.48f, 0.45f, lean, 0.006f, leafFaces);
            BuildLeaf(root, "Leaf backrest",
                stemBase + new Vector3(0, -0.035f, -0.183f), Quaternion.Euler(-11f, 0f, 0f),
                0.51f, 0.55f, lean, 0.035f, leafFaces);

            Transform steering = null;
            // Only seat 0 gets a steering wheel; other seats pass a null steering transform to
            // FitSeat.
            if (index == 0)
            {
                steering = BuildWheel(root, new Vector3(lean * 0.38f, 0.41f, 0.8f), ink, bolt, leaf);
                // The path is taken relative to the car body, which works because the wheel sits
                // under the shell, below the model, below the body.
                profile.Steering = new SteeringProfile { Path = RelativePath(body, steering), Ratio = 3.8f };
            }

            var fitted = ChassisApi.FitSeat(car, index, body, steering, 0.035f);
            // Eye and feet points are set after FitSeat, overriding whatever it placed there; the
            // front seat's eyes end up at y = 0.045 - 0.115 + 0.88 ≈ 0.81.
            fitted.Eyes = center + new Vector3(0, 0.88f, 0.09f);
            fitted.Feet.Position = new Vector3(lean * 0.38f + 0.13f, -0.21f, seatZ + 0.48f);
            profile.Seats.Add(fitted);
        }

        BananaCockpit.Fit(profile, root, ink, stalk, ripe);
        return profile;
    }

    private static void FitLights(LandVehicle car, MeshRenderer[] head, MeshRenderer[] tail, MeshRenderer[] reverse)
    {
        // The rest of this method needs the stock light controller, so a car without one aborts.
        var lights = car.GetComponent<VehicleLights>();
        if (lights == null)
        {
            throw new System.InvalidOperationException("The Hounddog has no VehicleLights component.");
        }

        // Each lamp role uses one shared off/on material pair taken from the left-side lens, so
        // both sides switch together.
        lights.headLightMeshes = head;
        lights.brakeLightMeshes = tail;
        lights.hasReverseLights = true;
        lights.reverseLightMeshes = reverse;
        lights.headLightMat_Off = head[0].sharedMaterial;
        lights.brakeLightMat_Off = tail[0].sharedMaterial;
        // Emission channels above 1 make a lit lens brighter than its base colour under HDR
        // rendering.
        lights.headlightMat_On = Glow(head[0].sharedMaterial, new Color(2.4f, 2.1f, 1.5f));
        lights.brakeLightMat_On = Glow(tail[0].sharedMaterial, new Color(2.6f, 0.12f, 0.025f));
        lights.reverseLightMat_Off = reverse[0].sharedMaterial;
        lights.reverseLightMat_On = Glow(reverse[0].sharedMaterial, new Color(2.2f, 2.2f, 1.85f));
        // The lens and material wiring above is already done when there are no light sources to
        // move.
        if (lights.headLightSources == null)
        {
            return;
        }

        foreach (var source in lights.headLightSources)
        {
            if (source == null)
            {
                continue;
            }

            var local = car.transform.InverseTransformPoint(source.transform.position);
            // Each source is snapped to its side's headlamp at z = 2.42, just ahead of the lens
            // front face at 2.38 + 0.0175; a source at x = 0 goes right.
            source.transform.position = car.transform.TransformPoint(new Vector3(Mathf.Sign(local.x) * 0.36f, 0.03f, 2.42f));
        }
    }

    private static Material Glow(Material lens, Color emission)
    {
        // A copy, so enabling emission does not also light the off material that the lens blocks
        // still use.
        var material = new Material(lens);
        material.EnableKeyword("_EMISSION");
        material.SetColor("_EmissionColor", emission);
        return material;
    }

    /// <summary>
    /// Builds the peel as one mesh: 25 rings of 30 vertices joined by quads, capped fans at both
    /// ends, and a curved flesh floor filling the cabin opening.
    /// </summary>
    private static void BuildPeel(Transform parent, ChassisProfile profile, Material[] materials)
    {
        var vertices = new System.Collections.Generic.List<Vector3>();
        // One triangle list per material, in the order of the layers array passed from Fit.
        var faces = new System.Collections.Generic.List<int>[materials.Length];
        for (var material = 0; material < faces.Length; material++)
        {
            faces[material] = new System.Collections.Generic.List<int>();
        }

        for (var ring = 0; ring < Rings.Length; ring++)
        {
            var (z, y, rx, ry) = Rings[ring];
            var previous = Rings[Mathf.Max(0, ring - 1)];
            var following = Rings[Mathf.Min(Rings.Length - 1, ring + 1)];
            // blend is 0 for rings at z ≥ -1.92 and 1 for z ≤ -2.24, so only the upturned rear
            // rings tilt their cross-section to follow the curve; the others stay upright.
            var blend = Mathf.InverseLerp(-1.92f, -2.24f, z);
            // The angle is the slope between the neighbouring ring centres; the first and last
            // rings use themselves as the missing neighbour.
            var normalAngle = Mathf.Atan2(previous.y - following.y, following.z - previous.z) * blend;
            var normal = new Vector3(0, Mathf.Cos(normalAngle), Mathf.Sin(normalAngle));
            var centre = new Vector3(0, y, z);
            for (var side = 0; side < Sides; side++)
            {
                var angle = side * Mathf.PI * 2f / Sides;
                // A subtle waviness makes the continuous mesh read as peeled banana skin rather than a cylinder.
                var waviness = 1f + 0.038f * Mathf.Cos(angle * 5f);
                // Side 7 or 8 of 30 lands near +x and side 22 or 23 near -x, since lateral uses
                // sin and vertical uses cos.
                var lateral = Vector3.right * (rx * Mathf.Sin(angle) * waviness);
                var vertical = normal * (ry * Mathf.Cos(angle) * waviness);
                // The vertex index is ring * Sides + side: 25 rings give 750 vertices. The last
                // side wraps to side 0 through nextSide.
                vertices.Add(centre + lateral + vertical);
            }
        }

        for (var ring = 0; ring < Rings.Length - 1; ring++)
        {
            for (var side = 0; side < Sides; side++)
            {
                // Crown sides are the 12 sides around side 0 at the top; they are skipped only for
                // quads starting at rings 11 to 16.
                var crown = side < OpeningHalf || side >= Sides - OpeningHalf;
                var middle = ring >= OpeningStart && ring < OpeningEnd;
                if (middle && crown)
                {
                    continue;
                }

                var cargoSide = side < CargoHalf || side >= Sides - CargoHalf;
                if (ring >= CargoRear && ring < CargoFront && cargoSide)
                {
                    continue;
                }

                // Wraps side 29 back to side 0 so each ring closes.
                var nextSide = (side + 1) % Sides;
                // Later assignments override earlier ones: ribs, then freckles, then neck/stalk
                // toward the rear, and the end caps last.
                var submesh = 0;
                // Ribs every sixth side, scattered freckles, then green neck, stalk and dried tips toward the ends.
                if (side % 6 == 2) submesh = 1;
                // A fixed arithmetic pattern picks freckle quads, so the same quads are freckled
                // on every build; ring > 6 keeps the left operand of % positive.
                if (((ring - 4) * 17 + side * 11) % 79 == 3 && ring > 6 && ring < Rings.Length - 3) submesh = 2;
                if (ring < 7 || ring == 7 && side % 6 < 2) submesh = ring < 4 ? 4 : 3;
                // Quads from ring 0 and from ring 23, the last quad row, take the tip colour.
                if (ring == 0 || ring == Rings.Length - 2) submesh = 5; // bow and stern caps

                Quad(faces[submesh], ring * Sides + side, (ring + 1) * Sides + side,
                    (ring + 1) * Sides + nextSide, ring * Sides + nextSide);
            }
        }

        // Close both open ends over the rounded hull.
        var lastCap = (Rings.Length - 1) * Sides;
        // Each end is closed by 28 triangles fanning from side 0 of that ring; the last ring's
        // winding is reversed so both caps face outward.
        for (var fan = 1; fan < Sides - 1; fan++)
        {
            faces[5].AddRange(new[] { 0, fan, fan + 1 });
            faces[5].AddRange(new[] { lastCap, lastCap + fan + 1, lastCap + fan });
        }

        // 750 at this point: floor vertices start after all ring vertices.
        var lipOffset = vertices.Count;
        // Seven rows (rings 11 to 17) of 13 samples each, the ring count matching the quads
        // skipped above plus one.
        for (var ring = OpeningStart; ring <= OpeningEnd; ring++)
        {
            // Side 6 is the right edge of the opening; mirroring its x covers the left edge, side
            // 24, because the rings are symmetric.
            var source = vertices[ring * Sides + OpeningHalf];
            for (var sample = 0; sample <= OpeningHalf * 2; sample++)
            {
                var blend = (sample - OpeningHalf) / (float)OpeningHalf;
                // The fifth power keeps the floor near y = -0.27 across most of the width and
                // lifts it steeply only near the edges, where samples 0 and 12 meet the skin edge
                // exactly.
                var lateralPull = Mathf.Pow(Mathf.Abs(blend), 5f);
                vertices.Add(new Vector3(source.x * blend, Mathf.Lerp(-0.27f, source.y, lateralPull), source.z)); // flesh floor
            }
        }

        // Flesh floor across the opening, ring by ring.
        for (var ring = 0; ring < OpeningEnd - OpeningStart; ring++)
        {
            for (var sample = 0; sample < OpeningHalf * 2; sample++)
            {
                // Rows are 13 vertices apart, so lip + 13 is the same sample on the next ring.
                int lip = lipOffset + ring * (OpeningHalf * 2 + 1) + sample;
                Quad(faces[6], lip, lip + OpeningHalf * 2 + 1, lip + OpeningHalf * 2 + 2, lip + 1);
            }
        }

        // Join the floor's rear and front edges to the skin rings around the opening.
        for (var sample = 0; sample < OpeningHalf * 2; sample++)
        {
            // Samples 0 to 11 map to sides 24..29 then 0..5, with nextOuter reaching side 6, so
            // these quads walk the crown of rings 11 and 17 that was cut away.
            var outer = (Sides + sample - OpeningHalf) % Sides;
            var nextOuter = (outer + 1) % Sides;
            // Starts the last floor row, 6 rows of 13 after lipOffset.
            var lip = lipOffset + (OpeningEnd - OpeningStart) * (OpeningHalf * 2 + 1) + sample;
            Quad(faces[6], OpeningStart * Sides + nextOuter, OpeningStart * Sides + outer, lipOffset + sample, lipOffset + sample + 1);
            // The front wall's winding is reversed relative to the rear so both walls face into
            // the opening.
            Quad(faces[6], OpeningEnd * Sides + outer, OpeningEnd * Sides + nextOuter, lip + 1, lip);
        }

        MeshPart(parent, "Peel", vertices, faces, materials);
        // BuildCargo receives the finished vertex list, so it can use the ring vertex numbering
        // above.
        BuildCargo(parent, profile, vertices, materials);
    }

    private static void BuildSeatSupport(Transform parent, Vector3 seat, Material stem, Material shoot)
    {
        var floor = -0.209f;
        // The stalk rises from the floor at -0.209 to 6 mm below the stem base; for a front seat
        // that is 0.045 - 0.006 + 0.209 = 0.248.
        var height = seat.y - 0.006f - floor;
        var baseCenter = new Vector3(seat.x, floor, seat.z - 0.09f);
        // Middle and end are offsets from the base: the stalk leans slightly back as it rises,
        // narrowing from 0.094 by 0.075 to 0.053 by 0.065.
        BuildTaperedStem(parent, "Leaf seat stalk", stem, baseCenter, new Vector3(0, height * 0.54f, -0.006f), new Vector3(0, height, -0.036f),
            new Vector2(0.094f, 0.075f), new Vector2(0.053f, 0.065f));
        // A small shoot makes the stalk read as a plant rather than a plain tube.
        BuildTaperedStem(parent, "Leaf seat shoot", shoot, baseCenter + new Vector3(0, height * 0.27f, 0.014f), new Vector3(0, height * 0.43f, 0.075f),
            new Vector3(0, height * 0.73f - 0.024f, 0.192f), new Vector2(0.044f, 0.052f), new Vector2(0.027f, 0.025f), -0.15f);
    }

    // Leaf texture: a pale green midrib, curved veins and a darker rim.
    private static Texture2D MakeLeafTexture()
    {
        // The texture is 256 by 256; v runs along the leaf and u across it.
        const int resolution = 256;
        var pixels = new Color32[resolution * resolution];
        // Clamp first so that sums outside 0 to 1 saturate instead of wrapping when cast to a
        // byte.
        static byte Channel(float value) => (byte)(Mathf.Clamp01(value) * 255f);
        static float Falloff(float value, float start, float end)
        {
            // Falloff returns 1 below start, 0 above end, and a smoothstep fall in between.
            var blend = Mathf.Clamp01((value - start) / (end - start));
            return 1f - blend * blend * (3f - 2f * blend);
        }
        for (var v = 0; v < resolution; v++)
        {
            var along = v / (float)(resolution - 1);
            for (var u = 0; u < resolution; u++)
            {
                // Maps u = 0 to -1 and u = 255 to +1, so the midrib is at across = 0.
                var across = u / (resolution / 2f - 0.5f) - 1f;
                var absAcross = Mathf.Abs(across);
                // Subtracting a term that grows away from the centre bends lines of constant phase
                // into curves that rise toward the edges.
                var midrib = along - (0.22f * absAcross - 0.068f * absAcross * absAcross);
                // About 11.6 vein lines per leaf length, shifted slightly by a sine wobble;
                // distance to the nearest whole phase decides vein strength.
                var veinPhase = midrib * 11.6f + 0.06f * Mathf.Sin(across * 3.3f + 20f * along);
                var vein = Falloff(Mathf.Abs(veinPhase - Mathf.Round(veinPhase)), 0.014f, 0.115f)
                    * (0.44f + 0.56f * (1f - absAcross));
                // Dims veins only near the side edges and only in the first fifth of the length.
                vein *= 1f - 0.42f * (1f - Falloff(absAcross, 0.86f, 1f)) * Falloff(along, 0.08f, 0.18f);
                var midribLine = Falloff(absAcross, 0.009f, 0.055f - 0.028f * along) * (1f - 0.54f * along);
                var leafEdge = (1f - Falloff(absAcross, 0.79f, 1f)) * 0.055f;
                var sheen = 0.043f * Mathf.Sin(Mathf.PI * along) + 0.022f * across + 0.015f * Mathf.Sin(5f * along + 2.8f * across);
                // Row-major: pixel (u, v) is stored at v * 256 + u, which SetPixels32 expects.
                pixels[v * resolution + u] = new Color32(
                    Channel(0.32f + sheen + 0.135f * vein + 0.28f * midribLine - leafEdge),
                    Channel(0.55f + sheen + 0.100f * vein + 0.135f * midribLine - leafEdge),
                    Channel(0.235f + sheen + 0.035f * vein + 0.065f * midribLine - leafEdge * 0.5f),
                    255);
            }
        }

        var texture = new Texture2D(resolution, resolution, TextureFormat.RGBA32, true) { name = "Banana leaf veins", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear };
        texture.SetPixels32(pixels);
        // Dropping the CPU copy saves memory, but the pixels cannot be read back from this texture
        // afterwards.
        texture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
        return texture;
    }

    /// <summary>
    /// Builds a two-sided leaf 17 rows long and 11 samples wide; width and length scale the shape,
    /// lean (±1) bends the tip sideways, and ribDepth thickens the midrib.
    /// </summary>
    private static void BuildLeaf(Transform parent, string name, Vector3 position, Quaternion rotation,
        float width, float length, float lean, float ribDepth, Material[] palette)
    {
        const int ribs = 17, samples = 10;
        var vertices = new System.Collections.Generic.List<Vector3>(2 * ribs * (samples + 1));
        var back = new System.Collections.Generic.List<Vector3>(ribs * (samples + 1));
        // UVs are written twice, once for the front block of 187 vertices and once for the
        // matching back block.
        var uv = new Vector2[ribs * (samples + 1) * 2];
        for (var rib = 0; rib < ribs; rib++)
        {
            var along = rib / (float)(ribs - 1);
            // Elliptical palm-leaf outline with the broadest blade just below centre.
            var edge = Mathf.Sin(Mathf.PI * Mathf.Pow(along, 0.87f));
            // Width is 0.47 at the base, about 0.93 at mid length and near 0.016 at the tip,
            // before scaling by width.
            var halfWidth = Mathf.Lerp(0.47f, 0.016f, along) + 0.75f * Mathf.Max(0, edge) * (1 - 0.15f * along);
            for (var sample = 0; sample <= samples; sample++)
            {
                var blend = sample / (float)samples;
                var side = 2f * blend - 1f;
                var shoulder = side * side;
                // Gentle ripples toward the outline and a raised central midrib.
                var relief = Mathf.Sin(along * 21f + side * 2f) * 0.008f * shoulder * shoulder;
                var midrib = Mathf.Exp(-49f * shoulder) * (1 - along) * (1 - along);
                // The lean term grows with along squared, so only the upper leaf swings toward the
                // seat's outer side.
                var point = new Vector3(width * (halfWidth * side * 0.5f + lean * 0.12f * along * along),
                    along * length, 0.028f * (1 - shoulder) - 0.055f * along * along + relief + 0.003f * midrib);
                vertices.Add(position + rotation * point);
                // The back face sits a little behind the front, thicker along the midrib.
                var depth = Mathf.Lerp(0.009f, 0.004f, shoulder) * (1 - 0.65f * along) + ribDepth * midrib;
                back.Add(position + rotation * (point - Vector3.forward * depth));
                uv[rib * (samples + 1) + sample] = uv[ribs * (samples + 1) + rib * (samples + 1) + sample] = new Vector2(blend, along);
            }
        }
        // Back vertices follow all front vertices, so front index i has its back copy at i + 187.
        vertices.AddRange(back);

        // Front and back faces, with the outline sealed between them.
        var frontFaces = new System.Collections.Generic.List<int>();
        var backTriangles = new System.Collections.Generic.List<int>();
        void SealEdge(int from, int to)
        {
            // Joins an edge of the front face to the same edge on the back; the sealing strip uses
            // the back material.
            Quad(backTriangles, from, to, to + ribs * (samples + 1), from + ribs * (samples + 1));
        }
        for (var rib = 0; rib < ribs - 1; rib++)
        {
            var row = rib * (samples + 1);
            for (var sample = 0; sample < samples; sample++)
            {
                var front0 = row + sample;
                Quad(frontFaces, front0, front0 + 1, front0 + samples + 2, front0 + samples + 1);
                var back0 = front0 + ribs * (samples + 1);
                // Reversed winding relative to the front, so this face looks the other way.
                Quad(backTriangles, back0, back0 + samples + 1, back0 + samples + 2, back0 + 1);
            }
            // Seals the sample-0 edge, then the sample-10 edge walked the other way, between this
            // row and the next.
            SealEdge(row, row + samples + 1);
            SealEdge(row + 2 * (samples + 1) - 1, row + samples);
        }
        for (var sample = 0; sample < samples; sample++)
        {
            // Seals the base row and the tip row, again in opposite directions.
            SealEdge(sample + 1, sample);
            SealEdge((ribs - 1) * (samples + 1) + sample, (ribs - 1) * (samples + 1) + sample + 1);
        }

        // Submesh 0 takes palette[0] (top face) and submesh 1 palette[1] (underside and edges).
        MeshPart(parent, name, vertices, new[] { frontFaces, backTriangles }, palette, uv);
    }

    private static Transform BuildWheel(Transform parent, Vector3 position, Material rubber, Material metal, Material leaf)
    {
        // The wheel object's name is WheelName, and Fit stores the path to it in the steering
        // profile.
        var wheel = new GameObject(WheelName) { layer = parent.gameObject.layer };
        wheel.transform.SetParent(parent, false);
        wheel.transform.localPosition = position;
        // Raked toward the driver.
        wheel.transform.localRotation = Quaternion.Euler(12, 0, 0);

        // One piece rim, with the ring normal along the steering shaft rather than stacked flat cylinders.
        const int ringSegments = 20, tubeSegments = 6;
        var vertices = new System.Collections.Generic.List<Vector3>();
        var faces = new System.Collections.Generic.List<int>();
        for (var ring = 0; ring < ringSegments; ring++)
        {
            var angle = ring * Mathf.PI * 2f / ringSegments;
            for (var tube = 0; tube < tubeSegments; tube++)
            {
                var tubeAngle = tube * Mathf.PI * 2f / tubeSegments;
                // A torus: major radius 0.166 and tube radius 0.024, lying in the local XY plane
                // so its axis is local z, the shaft.
                var radius = 0.166f + 0.024f * Mathf.Cos(tubeAngle);
                vertices.Add(new Vector3(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle), 0.024f * Mathf.Sin(tubeAngle)));
                var nextRing = (ring + 1) % ringSegments;
                var nextTube = (tube + 1) % tubeSegments;
                // Both indices wrap, so the torus closes around the ring and around the tube.
                Quad(faces, ring * tubeSegments + tube, nextRing * tubeSegments + tube, nextRing * tubeSegments + nextTube, ring * tubeSegments + nextTube);
            }
        }
        MeshPart(wheel.transform, "Rubber rim", vertices, new[] { faces }, new[] { rubber });

        Block(wheel.transform, "Spoke", Vector3.zero, new Vector3(0.31f, 0.035f, 0.034f), metal);
        Block(wheel.transform, "Hub", Vector3.zero, new Vector3(0.1f, 0.087f, 0.064f), rubber);
        // Sits at negative local z, the side facing back toward the seat.
        Block(wheel.transform, "BananaHornButton", new Vector3(0, 0, -0.039f), new Vector3(0.077f, 0.057f, 0.025f), leaf);
        return wheel.transform;
    }

    private static void BuildPlate(Transform parent, Material ink)
    {
        // Each line is one 5x5 glyph, row by row, drawn as black squares on the plate enamel.
        var lines = new[]
        {
            "1111110000111101000011111", "1111110000111110000111111", "1111100100001000010000100",
            "0111010001100011000101110", "1000111001101011001110001", "1111100100001000010011111",
            "0111010001111111000110001"
        };
        const float pixel = 0.011f;
        var vertices = new System.Collections.Generic.List<Vector3>();
        var faces = new System.Collections.Generic.List<int>();
        for (var row = 0; row < lines.Length; row++)
        {
            for (var column = 0; column < lines[row].Length; column++)
            {
                if (lines[row][column] == '0') continue;
                // Glyphs are six cells apart, five wide plus one gap, so seven glyphs span 41
                // cells of 0.011 m; starting at -0.2255 centres that 0.451 m.
                var x = -0.2255f + (row * 6 + column % 5) * pixel;
                // Integer division: columns 0-4 are the top row, 5-9 the next, and so on downward.
                var y = -0.1525f - column / 5 * pixel;
                var start = vertices.Count;
                // Just behind the plate block's back face at -2.4875; corners run clockwise as
                // seen from behind the car.
                vertices.Add(new Vector3(x, y, -2.49f)); vertices.Add(new Vector3(x + pixel, y, -2.49f));
                vertices.Add(new Vector3(x + pixel, y - pixel, -2.49f)); vertices.Add(new Vector3(x, y - pixel, -2.49f));
                Quad(faces, start, start + 1, start + 2, start + 3);
            }
        }
        MeshPart(parent, "Estonia lettering", vertices, new[] { faces }, new[] { ink });
    }

    /// <summary>
    /// Builds a slash-separated path from below root down to child; child must be under root,
    /// because the walk only stops when it reaches root.
    /// </summary>
    private static string RelativePath(Transform root, Transform child)
    {
        var path = child.name;
        for (var parent = child.parent; parent != root; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }

        return path;
    }

    private static MeshRenderer Block(Transform parent, string name, Vector3 center, Vector3 size, Material material, float tilt = 0)
    {
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // DestroyImmediate removes the collider at once, so the decorative cubes never take part
        // in physics.
        Object.DestroyImmediate(cube.GetComponent<Collider>());
        cube.name = name;
        cube.layer = parent.gameObject.layer;
        cube.transform.SetParent(parent, false);
        cube.transform.localPosition = center;
        cube.transform.localScale = size;
        // tilt rotates about local X; every call in this method's callers here keeps the default
        // of 0.
        cube.transform.localRotation = Quaternion.Euler(tilt, 0, 0);
        var renderer = cube.GetComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        return renderer;
    }

    internal static void MeshPart(Transform parent, string name, System.Collections.Generic.List<Vector3> vertices,
        System.Collections.Generic.List<int>[] faces, Material[] materials, Vector2[] uv = null)
    {
        var holder = new GameObject(name) { layer = parent.gameObject.layer };
        holder.transform.SetParent(parent, false);
        // Each face list becomes one submesh with the same index, so faces and materials must have
        // equal length and order.
        var mesh = new Mesh { name = name, vertices = vertices.ToArray(), subMeshCount = faces.Length };
        // The uv array must match the vertex count; leaves pass one, other parts none.
        if (uv != null) mesh.uv = uv;
        for (var index = 0; index < faces.Length; index++)
        {
            mesh.SetTriangles(faces[index].ToArray(), index);
        }

        // Normals are averaged over shared vertices, so the peel and stalks shade smoothly across
        // quads.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        holder.AddComponent<MeshFilter>().sharedMesh = mesh;
        holder.AddComponent<MeshRenderer>().sharedMaterials = materials;
    }

    /// <summary>
    /// Splits quad a-b-c-d into triangles a-b-c and a-c-d; the order given decides which side is
    /// front-facing.
    /// </summary>
    private static void Quad(System.Collections.Generic.List<int> triangles, int a, int b, int c, int d)
    {
        triangles.Add(a); triangles.Add(b); triangles.Add(c);
        triangles.Add(a); triangles.Add(c); triangles.Add(d);
    }

    private static Material Paint(string name, string hex, float gloss = 0.2f, Shader shader = null)
    {
        // Hex digits come without the leading #, so it is added before parsing; an unparseable
        // string aborts the fit.
        if (!ColorUtility.TryParseHtmlString("#" + hex, out var color))
        {
            throw new System.ArgumentException("Bad material colour for " + name + ".");
        }

        var material = new Material(shader);
        material.name = name;
        material.color = color;
        // _Smoothness is the URP Lit gloss property.
        material.SetFloat("_Smoothness", gloss);
        return material;
    }

    /// <summary>
    /// Builds a tapered tube of 6 octagonal sections along a quadratic curve through start, start +
    /// middle and start + end, with a closed tip.
    /// </summary>
    private static void BuildTaperedStem(Transform parent, string name, Material material, Vector3 start, Vector3 middle, Vector3 end,
        Vector2 startRadius, Vector2 endRadius, float tipSlope = 0)
    {
        var vertices = new System.Collections.Generic.List<Vector3>();
        var faces = new System.Collections.Generic.List<int>();
        for (var point = 0; point <= 5; point++)
        {
            var blend = point / 5f;
            // De Casteljau on offsets: lerping two lerps gives the quadratic Bézier point for this
            // blend.
            var centre = start + Vector3.Lerp(Vector3.Lerp(Vector3.zero, middle, blend), Vector3.Lerp(middle, end, blend), blend);
            // Square root of blend makes most of the narrowing happen near the base.
            var radius = Vector2.Lerp(startRadius, endRadius, Mathf.Sqrt(blend));
            for (var side = 0; side < 8; side++)
            {
                var angle = Mathf.PI * 2f * side / 8f;
                var sine = radius.y * Mathf.Sin(angle);
                // tipSlope shears each section in y, growing toward the tip; with -0.15 the
                // shoot's section tips forward.
                vertices.Add(centre + new Vector3(radius.x * Mathf.Cos(angle), blend * sine * tipSlope, sine));
                if (point != 0)
                {
                    var nextSide = (side + 1) % 8;
                    Quad(faces, (point - 1) * 8 + side, point * 8 + side, point * 8 + nextSide, (point - 1) * 8 + nextSide);
                }
            }
        }

        // The last section starts at vertex 5 * 8 = 40; six fan triangles close that octagon,
        // while the base stays open.
        for (var section = 1; section < 7; section++)
        {
            faces.AddRange(new[] { 40, 40 + section + 1, 40 + section });
        }

        MeshPart(parent, name, vertices, new[] { faces }, new[] { material });
    }
}
