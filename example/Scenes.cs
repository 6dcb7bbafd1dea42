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
}
