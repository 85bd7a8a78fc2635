using Chassis.Api;
using UnityEngine;

namespace Bananacar;

internal static partial class BananaBody
{
    private const string CargoHinge = "BananaCargoHinge";

    /// <summary>Fills BuildPeel's cargo hole with a lid hinged on its front edge.</summary>
    private static void BuildCargo(Transform parent, ChassisProfile profile, System.Collections.Generic.List<Vector3> vertices, Material[] materials)
    {
        // The hinge sits at the top of ring CargoFront and turns about x, so the lid swings up
        // from its rear edge.
        var hinge = new GameObject(CargoHinge) { layer = parent.gameObject.layer };
        hinge.transform.SetParent(parent, false);
        hinge.transform.localPosition = vertices[CargoFront * Sides];

        var faces = new System.Collections.Generic.List<int>[materials.Length];
        for (var material = 0; material < faces.Length; material++)
        {
            faces[material] = new System.Collections.Generic.List<int>();
        }

        // The quads BuildPeel skips: strips 8 and 9, sides 0–2 and 27–29, ribbed where the peel is.
        for (var ring = CargoRear; ring < CargoFront; ring++)
        {
            for (var side = 0; side < Sides; side++)
            {
                if (side >= CargoHalf && side < Sides - CargoHalf)
                {
                    continue;
                }

                var nextSide = (side + 1) % Sides;
                Quad(faces[side % 6 == 2 ? 1 : 0], ring * Sides + side, (ring + 1) * Sides + side,
                    (ring + 1) * Sides + nextSide, ring * Sides + nextSide);
            }
        }

        // The lid keeps the skin's vertices, so it is offset back by the hinge position to stay in
        // place while closed.
        MeshPart(hinge.transform, "CargoPeel", vertices, faces, materials);
        hinge.transform.Find("CargoPeel").localPosition = -hinge.transform.localPosition;
        profile.Controls.Add(new ControlProfile { Name = "cargo", Label = "Cargo lid", Action = "cargo",
            Source = "cargo", Path = CargoHinge, Kind = "toggle", Axis = Vector3.right, Angle = 70f });
    }
}
