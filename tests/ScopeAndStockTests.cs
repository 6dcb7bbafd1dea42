/*
 * Checks that a scope ladder follows the zero-distance index, and that a stock fix puts back a
 * firearm's cleared stock position and shoulder flag. It also checks that the fix does nothing
 * while a mounted attachable stock owns the shoulder, and nothing at all on a firearm that never
 * had a stock.
 */
using FistVR;
using UnityEngine;
using Xunit;
using static Host;

public class ScopeAndStockTests : WorldTest
{
    [Fact]
    public void LadderFollowsTheZeroIndexAndKeepsItsAngleOutsideTheList()
    {
        PIPScopeControllerLadder scope = Layouts.Ladder(0f, 5f, 10f);
        scope.ZeroDistanceIndex = 1;
        Frames();
        Assert.Equal(5f, scope.Ladder.localEulerAngles.x, 3);
        scope.ZeroDistanceIndex = 2;
        Frames();
        Assert.Equal(10f, scope.Ladder.localEulerAngles.x, 3);
        // Index 3 is past the three listed angles, so the ladder keeps the last angle, 10.
        scope.ZeroDistanceIndex = 3;
        Frames();
        Assert.Equal(10f, scope.Ladder.localEulerAngles.x, 3);
    }

    [Fact]
    public void ClearedStockIsPutBackUnlessAMountedStockOwnsTheShoulder()
    {
        FVRFireArm rifle = Layouts.StockedFirearm();
        Transform stockPos = rifle.StockPos;
        Frames();
        // Clearing both values without a mounted stock must be undone on the next frame.
        rifle.StockPos = null;
        rifle.HasActiveShoulderStock = false;
        Frames();
        Assert.Same(stockPos, rifle.StockPos);
        Assert.True(rifle.HasActiveShoulderStock);

        // While this stock is mounted, the cleared values stay cleared.
        AttachableStock stock = Layouts.MountedStock(rifle);
        rifle.StockPos = null;
        rifle.HasActiveShoulderStock = false;
        Frames();
        Assert.Null(rifle.StockPos);
        Assert.False(rifle.HasActiveShoulderStock);

        // Once the stock leaves its mount, the original stock position comes back.
        stock.Attachment.curMount = null;
        Frames();
        Assert.Same(stockPos, rifle.StockPos);
    }

    [Fact]
    public void FirearmWithoutAStockIsLeftAlone()
    {
        GameObject bare = Part("Pistol");
        FVRFireArm pistol = bare.AddComponent<FVRFireArm>();
        bare.AddComponent<AttachableStockFix>();
        bare.SetActive(true);
        Frames(2);
        Assert.Null(pistol.StockPos);
        Assert.False(pistol.HasActiveShoulderStock);
    }
}
