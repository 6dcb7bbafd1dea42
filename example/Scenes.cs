// The scenes: each builds a layout, gives it what the game would, steps frames with input and prints
// what happened (the stand-ins' log lines and the states that show the result).
using System;
using FistVR;
using UnityEngine;
using static Host;

public static class Scenes
{
    public static void LadderScene()
    {
        PIPScopeControllerLadder scope = Layouts.Ladder(0f, 5f, 10f);
        scope.ZeroDistanceIndex = 1;
        Frames();
        Console.WriteLine("zero index 1: ladder X angle " + Round(scope.Ladder.localEulerAngles.x));
        scope.ZeroDistanceIndex = 2;
        Frames();
        Console.WriteLine("zero index 2: ladder X angle " + Round(scope.Ladder.localEulerAngles.x));
        scope.ZeroDistanceIndex = 5;
        Frames();
        Console.WriteLine("zero index 5 (outside the list): ladder X angle " + Round(scope.Ladder.localEulerAngles.x));
    }

    public static void StockFixScene()
    {
        FVRFireArm rifle = Layouts.StockedFirearm();
        Frames();
        rifle.StockPos = null;
        rifle.HasActiveShoulderStock = false;
        Console.WriteLine("host cleared the stock");
        Frames();
        Console.WriteLine("next frame: StockPos " + (rifle.StockPos != null ? rifle.StockPos.name : "none") + ", HasActiveShoulderStock " + rifle.HasActiveShoulderStock);
        Layouts.MountedStock(rifle);
        rifle.StockPos = null;
        rifle.HasActiveShoulderStock = false;
        Console.WriteLine("attachable stock on a mount, host cleared the stock");
        Frames();
        Console.WriteLine("next frame: StockPos " + (rifle.StockPos != null ? rifle.StockPos.name : "none") + ", HasActiveShoulderStock " + rifle.HasActiveShoulderStock);
    }

    public static void AT4Scene()
    {
        AT4 launcher = Layouts.Launcher();
        AT4ArmingLever lever = launcher.ArmingLever;
        FVRViveHand right = NewHand("RightHand");
        FVRViveHand left = NewHand("LeftHand");
        Grab(right, launcher);
        right.Input.TriggerFloat = 0.5f;
        Press(right, i => i.TriggerDown = true);
        Console.WriteLine("unarmed, trigger 0.5: trigger model at " + launcher.Trigger.localPosition + ", round spent " + launcher.Chamber.IsSpent);
        right.Input.TriggerFloat = 0f;
        Grab(left, lever);
        foreach (Vector3 hand in new[] { new Vector3(0f, 0.05f, 0f), new Vector3(0f, 0.05f, 0.085f), new Vector3(0.05f, 0.05f, 0.3f) })
        {
            left.Input.Pos = hand;
            Frames();
            Console.WriteLine("lever hand at " + hand + ": lever at " + lever.LeverRoot.localPosition + ", turned " + Round(lever.LeverRoot.localEulerAngles.y) + ", armed " + lever.IsArmed);
        }
        left.Input.Pos = new Vector3(0f, 0.05f, 0.06f);
        Frames();
        Release(left);
        Console.WriteLine("lever let go at " + left.Input.Pos + ": lever at " + lever.LeverRoot.localPosition + ", turned " + Round(lever.LeverRoot.localEulerAngles.y));
        right.Input.TriggerFloat = 1f;
        Press(right, i => i.TriggerDown = true);
        Console.WriteLine("armed, trigger pressed: round spent " + launcher.Chamber.IsSpent);
        Seconds(5f);
        Release(right);
        Console.WriteLine("held 5 s after the shot, then let go");
        Seconds(launcher.DestroyDelay - 0.5f);
        Console.WriteLine("out of the hand " + Round(launcher.DestroyDelay - 0.5f) + " s: launcher " + (launcher != null ? "still there" : "destroyed"));
        Seconds(1f);
        Console.WriteLine("out of the hand " + Round(launcher.DestroyDelay + 0.5f) + " s: launcher " + (launcher != null ? "still there" : "destroyed"));
    }

    public static void AT4SightScene()
    {
        AT4 launcher = Layouts.Launcher();
        AT4SightCover cover = launcher.GetComponentInChildren<AT4SightCover>();
        FVRViveHand hand = NewHand("LeftHand");
        Grab(hand, cover);
        foreach (Vector3 pos in new[] { new Vector3(0f, 0.1f, -0.3f), new Vector3(0.02f, 0.08f, -0.1f), new Vector3(0f, 0.08f, -0.005f), new Vector3(0f, 0.1f, 0.2f) })
        {
            hand.Input.Pos = pos;
            Frames();
            Console.WriteLine("hand at " + pos + ": cover at " + cover.Cover.position + ", sight at " + cover.Sight.localPosition + " angles " + cover.Sight.localEulerAngles);
        }
    }
}
