// The example plays the host game's part: it makes hands, grabs and lets go, sets the hand's input
// and steps frames of the stand-in engine.
using System;
using FistVR;
using UnityEngine;

public static class Host
{
    public const float FrameTime = 1f / 60f;

    /// <summary>Steps frames of FrameTime seconds, or the given time.</summary>
    public static void Frames(int count = 1, float deltaTime = FrameTime)
    {
        for (int i = 0; i < count; i++) World.Step(deltaTime);
    }

    /// <summary>Steps frames until the given seconds have passed.</summary>
    public static void Seconds(float seconds)
    {
        Frames((int)Math.Ceiling(seconds / FrameTime - 1e-3));
    }

    public static FVRViveHand NewHand(string name, bool streamlined = false)
    {
        FVRViveHand hand = new GameObject(name).AddComponent<FVRViveHand>();
        hand.IsInStreamlinedMode = streamlined;
        return hand;
    }

    public static void Grab(FVRViveHand hand, FVRInteractiveObject o)
    {
        hand.ForceSetInteractable(o);
        o.BeginInteraction(hand);
    }

    public static void Release(FVRViveHand hand)
    {
        hand.CurrentInteractable.EndInteraction(hand);
    }

    /// <summary>Lets go of o into a new inventory slot.</summary>
    public static void Belt(FVRViveHand hand, FVRPhysicalObject o)
    {
        o.EndInteractionIntoInventorySlot(hand, new GameObject("QuickBeltSlot").AddComponent<FVRQuickBeltSlot>());
    }

    /// <summary>Sets input edges for one frame, steps it, then clears them.</summary>
    public static void Press(FVRViveHand hand, Action<HandInput> set)
    {
        set(hand.Input);
        Frames();
        hand.Input.TriggerDown = hand.Input.TouchpadDown = hand.Input.TouchpadUp = false;
        hand.Input.AXButtonDown = hand.Input.BYButtonDown = false;
    }

    /// <summary>An inactive object, as a prefab's parts are built before activation.</summary>
    public static GameObject Part(string name, GameObject parent = null, Vector3 localPosition = default(Vector3))
    {
        GameObject go = new GameObject(name);
        if (parent == null) go.SetActive(false);
        else go.transform.SetParent(parent.transform);
        go.transform.localPosition = localPosition;
        return go;
    }

    public static string Round(float value)
    {
        return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }
}
