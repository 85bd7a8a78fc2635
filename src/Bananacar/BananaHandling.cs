/*
 * Shortens the donor car's wheelbase, widens its track and strengthens grip and steering. It first
 * finds the foremost and rearmost wheel collider centres in the car's local frame. Each wheel is
 * then pulled toward their midpoint by WheelbaseScale and pushed 85 mm outward, and the axle
 * markers get the same scaling along z. Exactly four wheels, each with a collider, are required,
 * or it throws.
 */
using System;
using Il2CppScheduleOne.Vehicles;
using UnityEngine;

namespace Bananacar;

internal static class BananaHandling
{
    private const float WheelbaseScale = .84f;
    private const float SteeringLimit = 44f;

    internal static void Fit(LandVehicle car)
    {
        Transform root = car.transform;
        Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase<Wheel> wheels =
            car.GetComponentsInChildren<Wheel>(true);
        if (wheels.Length != 4) throw new InvalidOperationException(
            $"Expected four donor wheels, found {wheels.Length}.");

        float front = float.NegativeInfinity, rear = float.PositiveInfinity;
        for (int i = 0; i < wheels.Length; i++)
        {
            WheelCollider collider = wheels[i].wheelCollider;
            if (collider == null) throw new InvalidOperationException("Missing wheel collider on " + wheels[i].name + ".");
            Vector3 local = root.InverseTransformPoint(
                collider.transform.TransformPoint(collider.center));
            front = Mathf.Max(front, local.z);
            rear = Mathf.Min(rear, local.z);
        }

        float centre = (front + rear) * .5f;
        for (int i = 0; i < wheels.Length; i++)
        {
            Wheel wheel = wheels[i];
            WheelCollider collider = wheel.wheelCollider;
            Vector3 current = root.InverseTransformPoint(
                collider.transform.TransformPoint(collider.center));
            // Front or rear is decided from the position before the move. For example, with front
            // 1.4 and rear -1.2 the centre is 0.1, and a front wheel at 1.4 moves to 0.1 + 1.3 ×
            // .84 = 1.192.
            bool wasFront = current.z > centre;
            Vector3 target = new(
                current.x + Mathf.Sign(current.x) * .085f, current.y,
                centre + (current.z - centre) * WheelbaseScale);
            // The offset is computed in the car's local space and converted to a world vector, so
            // it is independent of the car's rotation.
            Vector3 delta = root.TransformVector(target - current);
            wheel.transform.position += delta;
            // A collider under the wheel already moved with it; moving it again would double the
            // offset.
            if (!collider.transform.IsChildOf(wheel.transform)) collider.transform.position += delta;
            WheelFrictionCurve grip = collider.sidewaysFriction;
            // Front sideways grip rises by 40% and rear by 25%.
            grip.stiffness *= wasFront ? 1.40f : 1.25f;
            collider.sidewaysFriction = grip;
        }

        MoveAxle(root.Find("FrontAxlePosition"), centre);
        MoveAxle(root.Find("RearAxlePosition"), centre);
        float original = car.maxSteeringAngle;
        // Max keeps the donor's values where they are already larger than 44° or 118.
        car.maxSteeringAngle = Mathf.Max(original, SteeringLimit);
        car.steerRate = Mathf.Max(car.steerRate, 118f);
        BananacarMod.Log.Msg(
            $"Bananacar axle spacing {front - rear:0.00} to {(front - rear) * WheelbaseScale:0.00} m, steering {original:0.#} to {car.maxSteeringAngle:0.#} degrees.");
    }

    private static void MoveAxle(Transform? marker, float centre)
    {
        if (marker == null) return;
        Vector3 local = marker.localPosition;
        // Scales the marker's distance from the wheel centre so it matches the moved wheels; a
        // missing marker is skipped.
        local.z = centre + (local.z - centre) * WheelbaseScale;
        marker.localPosition = local;
    }
}
