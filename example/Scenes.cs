// The scenes: each builds a layout, gives it what the game would, steps frames with input and prints
// what happened (the stand-ins' log lines and the states that show the result).
using System;
using FistVR;
using UnityEngine;
using static Host;

/// <summary>
/// Each Scene method plays the host's part for one component. It builds a layout from Layouts, sets
/// hand input, delivers collisions and trigger entries with SendMessage where physics would, steps
/// frames through Host, and prints the states that show the result. Helpers such as Pull, Poke,
/// LockBack, Hit, Dock, Enter and DropOnto bundle those host steps and are shared between scenes.
/// Several scenes depend on global state that a layout sets, such as GM.CurrentPlayerBody from
/// Layouts.Player. Timing comes from frame counts: Seconds(s) steps ceil(s·60 − 0.001) frames, so
/// 0.5 s is exactly 30 frames.
/// </summary>
public static class Scenes
{
    public static void LadderScene()
    {
        // The ladder rotations are 0, 5 and 10 at indices 0 to 2. One frame is stepped after each
        // index change before the X angle is read.
        PIPScopeControllerLadder scope = Layouts.Ladder(0f, 5f, 10f);
        scope.ZeroDistanceIndex = 1;
        Frames();
        Console.WriteLine("zero index 1: ladder X angle " + Round(scope.Ladder.localEulerAngles.x));
        scope.ZeroDistanceIndex = 2;
        Frames();
        Console.WriteLine("zero index 2: ladder X angle " + Round(scope.Ladder.localEulerAngles.x));
        // Index 5 lies past the three entries, so it shows how the ladder treats an index outside
        // its list.
        scope.ZeroDistanceIndex = 5;
        Frames();
        Console.WriteLine("zero index 5 (outside the list): ladder X angle " + Round(scope.Ladder.localEulerAngles.x));
    }

    public static void StockFixScene()
    {
        FVRFireArm rifle = Layouts.StockedFirearm();
        // One frame runs with the stock intact before the host clears it.
        Frames();
        rifle.StockPos = null;
        rifle.HasActiveShoulderStock = false;
        Console.WriteLine("host cleared the stock");
        Frames();
        Console.WriteLine("next frame: StockPos " + (rifle.StockPos != null ? rifle.StockPos.name : "none") + ", HasActiveShoulderStock " + rifle.HasActiveShoulderStock);
        // The second round adds an attachable stock whose attachment sits on a mount, then clears
        // the stock in the same way.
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
        // Press clears TriggerDown after its frame, but TriggerFloat stays at 0.5 until it is set
        // back to 0 below.
        right.Input.TriggerFloat = 0.5f;
        Press(right, i => i.TriggerDown = true);
        Console.WriteLine("unarmed, trigger 0.5: trigger model at " + launcher.Trigger.localPosition + ", round spent " + launcher.Chamber.IsSpent);
        right.Input.TriggerFloat = 0f;
        Grab(left, lever);
        // Hand z 0 is halfway along the lever's 0.2 m travel and z 0.085 is 92.5% of it. The last
        // point is 0.2 m past the forward end and 0.05 m off to the side.
        foreach (Vector3 hand in new[] { new Vector3(0f, 0.05f, 0f), new Vector3(0f, 0.05f, 0.085f), new Vector3(0.05f, 0.05f, 0.3f) })
        {
            left.Input.Pos = hand;
            Frames();
            Console.WriteLine("lever hand at " + hand + ": lever at " + lever.LeverRoot.localPosition + ", turned " + Round(lever.LeverRoot.localEulerAngles.y) + ", armed " + lever.IsArmed);
        }
        // The hand comes back to z 0.06, which is 80% of the travel, before letting go, so the
        // print shows the lever after a release short of the end.
        left.Input.Pos = new Vector3(0f, 0.05f, 0.06f);
        Frames();
        Release(left);
        Console.WriteLine("lever let go at " + left.Input.Pos + ": lever at " + lever.LeverRoot.localPosition + ", turned " + Round(lever.LeverRoot.localEulerAngles.y));
        right.Input.TriggerFloat = 1f;
        Press(right, i => i.TriggerDown = true);
        Console.WriteLine("armed, trigger pressed: round spent " + launcher.Chamber.IsSpent);
        // Seconds(5f) holds the launcher for 300 frames after the shot, and the release that
        // follows starts the out-of-hand time.
        Seconds(5f);
        Release(right);
        Console.WriteLine("held 5 s after the shot, then let go");
        // The launcher is checked 0.5 s before DestroyDelay and again one second later, 0.5 s
        // after it. The null comparison is how the scene tells whether it has been destroyed.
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
        // The hand starts behind the cap's rear end (z -0.3), passes an off-side point at z -0.1,
        // stops 5 mm short of the forward end at z 0, and ends 0.2 m beyond it.
        foreach (Vector3 pos in new[] { new Vector3(0f, 0.1f, -0.3f), new Vector3(0.02f, 0.08f, -0.1f), new Vector3(0f, 0.08f, -0.005f), new Vector3(0f, 0.1f, 0.2f) })
        {
            hand.Input.Pos = pos;
            Frames();
            Console.WriteLine("hand at " + pos + ": cover at " + cover.Cover.position + ", sight at " + cover.Sight.localPosition + " angles " + cover.Sight.localEulerAngles);
        }
    }

    public static void Pull(FVRViveHand hand, float trigger, int frames = 1)
    {
        // Unlike Press's edges, the trigger value stays set after this call, so later frames keep
        // seeing it until the next Pull.
        hand.Input.TriggerFloat = trigger;
        Frames(frames);
    }

    private static string Chambers(Arwen arwen)
    {
        // Chambers print in index order. Each shows empty when not full, spent when its round is
        // spent, and otherwise its round class.
        return string.Join(" ", Array.ConvertAll(arwen.Chambers, c => !c.IsFull ? "empty" : c.IsSpent ? "spent" : c.GetRound().RoundClass.ToString()));
    }

    public static void ArwenScene()
    {
        // The player body comes first, so GM.CurrentPlayerBody points at it for the whole scene.
        Layouts.Player();
        // Chamber 1 starts empty (-1), and the other four hold classes 1, 2, 1 and 1.
        Arwen arwen = Layouts.RevolvingLauncher(1, -1, 2, 1, 1);
        FVRViveHand right = NewHand("RightHand");
        FVRViveHand left = NewHand("LeftHand");
        Console.WriteLine("chambers: " + Chambers(arwen));
        Grab(right, arwen);
        // A half pull reads the trigger, hammer, bolt and chamber 0's proxy round part-way
        // through.
        Pull(right, 0.5f);
        Console.WriteLine("trigger 0.5: trigger " + Round(arwen.Trigger.localEulerAngles.x) + " deg, hammer " + Round(arwen.Hammer.localEulerAngles.x)
            + " deg, bolt at " + arwen.BoltTransform.localPosition.z.ToString("0.000") + ", shell nudged " + arwen.Chambers[0].ProxyRound.localPosition.z.ToString("0.0000"));
        // The trigger goes to 0.95, then 0.3, then 0.05 held for 20 frames: a full pull, then a
        // let-out in steps. After that the cylinder is reported in degrees and as its closest
        // chamber.
        Pull(right, 0.95f);
        Pull(right, 0.3f);
        Pull(right, 0.05f, 20);
        Console.WriteLine("after the shot and release: chambers " + Chambers(arwen) + ", cylinder at " + Round(arwen.Cylinder.transform.localEulerAngles.z) + " deg (chamber " + arwen.Cylinder.GetClosestChamberIndex() + ")");

        FVRFireArmRound round = new GameObject("HE round").AddComponent<FVRFireArmRound>();
        round.RoundClass = FireArmRoundClass.HE;
        // A round goes into chamber 1, the one the print calls current, while the trigger rests at
        // 0.05. Twenty frames pass before the read.
        arwen.Chambers[1].SetRound(round);
        Frames(20);
        Console.WriteLine("round put into the current chamber 1: chambers " + Chambers(arwen) + ", cylinder at chamber " + arwen.Cylinder.GetClosestChamberIndex());
        // Two full pulls follow, each let out to 0 for 20 frames.
        Pull(right, 1f);
        Console.WriteLine("chamber 0 pulled (empty)");
        Pull(right, 0f, 20);
        Pull(right, 1f);
        Pull(right, 0f, 20);
        Console.WriteLine("chambers " + Chambers(arwen) + ", cylinder at chamber " + arwen.Cylinder.GetClosestChamberIndex());
        // SetRound(null) takes the round back out of chamber 2.
        arwen.Chambers[2].SetRound(null);
        Frames(20);
        Console.WriteLine("round taken out of the current chamber 2: chambers " + Chambers(arwen) + ", cylinder at chamber " + arwen.Cylinder.GetClosestChamberIndex());

        // Press clears only the down and up edges, so TouchpadAxes stays at (-1, 0). The later
        // press with no axis change presses the same left side again.
        right.Input.TouchpadAxes = new Vector2(-1f, 0f);
        Press(right, i => i.TouchpadDown = true);
        Console.WriteLine("left touchpad: safety switches at " + Round(arwen.SafetySwitchLeft.localEulerAngles.x) + " deg");
        Pull(right, 1f);
        Console.WriteLine("safety on, trigger 1: hammer " + Round(arwen.Hammer.localEulerAngles.x) + " deg, chambers " + Chambers(arwen));
        Pull(right, 0f);
        Press(right, i => i.TouchpadDown = true);

        // Infinite ammo is on for one pull only, so that shot's chamber can be compared with the
        // next one.
        GM.CurrentSceneSettings.IsAmmoInfinite = true;
        Pull(right, 1f);
        Console.WriteLine("infinite ammo, fired chamber 3: chambers " + Chambers(arwen));
        GM.CurrentSceneSettings.IsAmmoInfinite = false;
        Pull(right, 0f, 20);
        Pull(right, 1f);
        Console.WriteLine("chamber 4 fired, then the launcher is let go mid-pull:");
        // Letting go while TriggerFloat is still 1 shows how the launcher handles a pull that ends
        // by release.
        Release(right);
        Frames(20);
        Console.WriteLine("chambers " + Chambers(arwen) + ", trigger " + Round(arwen.Trigger.localEulerAngles.x) + " deg, cylinder at chamber " + arwen.Cylinder.GetClosestChamberIndex());

        round = new GameObject("Smoke round").AddComponent<FVRFireArmRound>();
        round.RoundClass = FireArmRoundClass.Smoke;
        // Chamber 2, emptied earlier, takes a smoke round.
        arwen.Chambers[2].SetRound(round);
        Frames();
        Console.WriteLine("round put into chamber 2: chambers " + Chambers(arwen));
        // GetChamberRoundList is the saved form. It is cast to ints and fed through
        // RevolvingLauncher's loading path, the way a save restore would be.
        System.Collections.Generic.List<FireArmRoundClass> saved = arwen.GetChamberRoundList();
        Console.WriteLine("saved chambers: " + string.Join(", ", saved.ConvertAll(r => (int)r)));
        Arwen restored = Layouts.RevolvingLauncher(saved.ConvertAll(r => (int)r).ToArray());
        Frames(20);
        Console.WriteLine("restored on a new launcher: chambers " + Chambers(restored) + ", cylinder at chamber " + restored.Cylinder.GetClosestChamberIndex());

        Grab(left, arwen.Cylinder);
        // The held cylinder gets a downward hand velocity of 0.5 m/s for 10 frames, which is 1/6
        // s.
        left.Input.VelLinearWorld = new Vector3(0f, -0.5f, 0f);
        Frames(10);
        Console.WriteLine("cylinder spun by hand for 10 frames: at " + Round(arwen.Cylinder.transform.localEulerAngles.z) + " deg");
        Release(left);
        // 120 frames is 2 s of coasting after the cylinder is let go.
        Frames(120);
        Console.WriteLine("let go, coasted and snapped: at " + Round(arwen.Cylinder.transform.localEulerAngles.z) + " deg (chamber " + arwen.Cylinder.GetClosestChamberIndex() + ")");
        Grab(right, arwen);
        Pull(right, 1f);
        Console.WriteLine("trigger pulled: chambers " + Chambers(arwen));

    }

    private static void Poke(AdvanceCloseBoltRelease button, FVRViveHand hand, Vector3 velocity)
    {
        // Poke is called directly, outside a frame, so the printed lock state is the one right
        // after the call.
        hand.Input.VelLinearWorld = velocity;
        button.Poke(hand);
        Console.WriteLine(hand.name + " pokes at " + velocity + ": bolt locked " + button.Weapon.Bolt.IsBoltLocked());
    }

    /// <summary>The bolt pulled back to the lock point and caught there.</summary>
    public static void LockBack(ClosedBoltWeapon rifle)
    {
        // The bolt is moved to Locked before LockBolt, so it is caught at the lock point.
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Locked;
        rifle.Bolt.LockBolt();
    }

    public static void BoltReleaseScene()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        AdvanceCloseBoltRelease button = rifle.GetComponentInChildren<AdvanceCloseBoltRelease>();
        FVRViveHand right = NewHand("RightHand");
        FVRViveHand left = NewHand("LeftHand");
        Grab(right, rifle);
        LockBack(rifle);
        // The pokes come in order: first the right hand, which holds the rifle, at 2 m/s backward,
        // then the left hand at 0.3 m/s, then the left at 1 m/s.
        Poke(button, right, new Vector3(0f, 0f, -2f));
        Poke(button, left, new Vector3(0f, 0f, -0.3f));
        Poke(button, left, new Vector3(0f, 0f, -1f));
        LockBack(rifle);
        // Six frames is 0.1 s between relocking and the next poke. Seven more bring the gap to 13
        // frames, about 0.217 s.
        Frames(6);
        Poke(button, left, new Vector3(0f, 0f, -1f));
        Frames(7);
        Poke(button, left, new Vector3(0f, 0f, -1f));
        // With CheckSlapDirection on, two pokes are tried after 13 frames: one along +Z and one
        // with a 0.3 m/s sideways part.
        button.CheckSlapDirection = true;
        LockBack(rifle);
        Frames(13);
        Poke(button, left, new Vector3(0f, 0f, 1f));
        Poke(button, left, new Vector3(0.3f, 0f, -1f));
        LockBack(rifle);
        // One frame passes after the grab before the trigger edge is pressed on the button.
        Grab(left, button);
        Frames();
        Press(left, i => i.TriggerDown = true);
        Console.WriteLine("button grabbed, trigger pressed: bolt locked " + rifle.Bolt.IsBoltLocked() + ", button held " + button.IsHeld);
    }

    public static void BoltCatchScene()
    {
        ClosedBoltWeapon rifle = Layouts.ClosedBoltRifle();
        FVRViveHand right = NewHand("RightHand");
        // The left hand is in streamlined mode and holds the charging handle, while the right hand
        // holds the rifle.
        FVRViveHand left = NewHand("LeftHand", true);
        Grab(right, rifle);
        Grab(left, rifle.Handle);
        // Bolt positions are set directly instead of being reached by moving the handle.
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.ForwardToMid;
        Press(left, i => i.AXButtonDown = true);
        Console.WriteLine("bolt half back, AX: locked " + rifle.Bolt.IsBoltLocked() + ", chamber accessible " + rifle.Chamber.IsAccessible);
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Locked;
        Frames();
        Console.WriteLine("bolt at the lock point: chamber accessible " + rifle.Chamber.IsAccessible);
        Press(left, i => i.AXButtonDown = true);
        Console.WriteLine("AX: locked " + rifle.Bolt.IsBoltLocked() + ", handle held " + rifle.Handle.IsHeld);
        // An extracted round is set and later cleared between frames, so chamber access can be
        // compared with and without it.
        rifle.ExtractedRound = new GameObject("Extracted round").AddComponent<FVRFireArmRound>();
        Frames();
        Console.WriteLine("an extracted round in the way: chamber accessible " + rifle.Chamber.IsAccessible);
        rifle.ExtractedRound = null;
        rifle.Bolt.ReleaseBolt();
        Frames();
        Console.WriteLine("bolt released: chamber accessible " + rifle.Chamber.IsAccessible);

        // TouchpadPressed and the axes are held states, not edges, so the right side stays pressed
        // across every following frame.
        right.Input.TouchpadPressed = true;
        right.Input.TouchpadAxes = new Vector2(1f, 0f);
        Frames();
        Console.WriteLine("firing hand holds the touchpad right, bolt forward: locked " + rifle.Bolt.IsBoltLocked());
        rifle.Bolt.CurPos = ClosedBolt.BoltPos.Locked;
        Frames();
        Console.WriteLine("bolt racked to the lock point: locked " + rifle.Bolt.IsBoltLocked());
    }

    public static void BayonetScene()
    {
        AdvanceToggleableBayonet bayonet = Layouts.BayonetRifle();
        FVRFireArm rifle = bayonet.GetComponentInParent<FVRFireArm>();
        FVRViveHand hand = NewHand("LeftHand");
        // Each of the two toggles is followed by four 5-frame steps (20 frames, 1/3 s) that print
        // the blade's Z angle, then by the rifle's melee values.
        for (int click = 0; click < 2; click++)
        {
            bayonet.SimpleInteraction(hand);
            for (int i = 0; i < 4; i++)
            {
                Frames(5);
                Console.WriteLine("  blade at " + Round(bayonet.Bayonet.localEulerAngles.z) + " deg");
            }
            Console.WriteLine("melee: blade length " + rifle.MP.BladeLength + ", end point " + rifle.MP.EndPoint.name + ", stab damage " + rifle.MP.StabDamageBCP
                + ", stab colliders " + rifle.MP.StabColliders.Count + ", blade layer " + LayerMask.LayerToName(bayonet.BladeColliders[0].gameObject.layer));
        }
        // A third toggle runs with IsJointedToObject set and debug logging on.
        rifle.MP.IsJointedToObject = true;
        bayonet.EnableDebugLogging = true;
        bayonet.SimpleInteraction(hand);
        Frames(20);
        Console.WriteLine("blade at " + Round(bayonet.Bayonet.localEulerAngles.z) + " deg");
    }

    public static void HammerScene()
    {
        Layouts.Player();
        AttachableHammerFirearm gun = Layouts.UnderBarrelGun();
        FVRViveHand hand = NewHand("LeftHand");
        Grab(hand, gun);
        Pull(hand, 0.8f);
        Console.WriteLine("uncocked, trigger 0.8: trigger at " + Round(gun.Trigger.localEulerAngles.x) + " deg, round " + (gun.Chamber.IsFull ? "in" : "gone"));
        Pull(hand, 0f);
        // The two TouchpadUp edges land on separate frames because each Press steps its own frame.
        Press(hand, i => i.TouchpadUp = true);
        Press(hand, i => i.TouchpadUp = true);
        Console.WriteLine("touchpad up twice: hammer at " + Round(gun.Hammer.localEulerAngles.x) + " deg");
        Pull(hand, 0.8f);
        Console.WriteLine("trigger 0.8: hammer at " + Round(gun.Hammer.localEulerAngles.x) + " deg, round " + (gun.Chamber.IsFull ? "in" : "gone"));
        // The gun is cocked once more and the trigger goes from 0.8 straight to 0.9, never let out
        // in between.
        Press(hand, i => i.TouchpadUp = true);
        Pull(hand, 0.9f);
        Console.WriteLine("cocked again, trigger held past 0.7 without falling below 0.2: hammer at " + Round(gun.Hammer.localEulerAngles.x) + " deg");
        // The trigger is let out to 0.1 and then pulled to 0.9 again.
        Pull(hand, 0.1f);
        Pull(hand, 0.9f);
        Console.WriteLine("trigger let out and pulled, no round:");
    }

    /// <summary>The host delivers a collision with the collider, touching at point with that normal.</summary>
    public static void Hit(Component target, Collider other, Vector3 point, Vector3 normal)
    {
        // SendMessage calls OnCollisionEnter on every component of the target's object that has
        // it, passing a Collision built from the collider, point and normal.
        target.gameObject.SendMessage("OnCollisionEnter", new Collision(other, point, normal));
    }

    public static void BettyScene()
    {
        BoxCollider ground = Layouts.Ground();
        // The mine starts 0.3 m over the ground top, and one frame is stepped before the first
        // hit.
        BouncingBetty mine = Layouts.BouncingMine(new Vector3(0f, 0.3f, 0f));
        FVRViveHand hand = NewHand("RightHand");
        Frames();
        // This first hit lands on the ground's top face with the normal up while the pin is still
        // in.
        Hit(mine, ground, new Vector3(0.1f, 0f, 0f), Vector3.up);
        Console.WriteLine("pin in, hits the ground: kinematic " + mine.RootRigidbody.isKinematic + ", at " + mine.transform.position);
        // The ring is grabbed and let go before the second hit.
        Grab(hand, mine.GetComponentInChildren<PinnedGrenadeRing>());
        Release(hand);
        Frames();
        Hit(mine, ground, new Vector3(0.1f, 0f, 0f), Vector3.up);
        Console.WriteLine("pin out, hits the ground: kinematic " + mine.RootRigidbody.isKinematic + ", at " + mine.transform.position + ", bottom part shown " + mine.BottomPartToDisable.activeSelf);
        // This is 30 frames.
        Seconds(0.5f);
        // At y -1.1 the Sosig's torso is at world y 0 and its head at 0.5. It stands 4 m along X
        // from the mine and is then moved to 2.5 m.
        Sosig sosig = Layouts.Sosig(new Vector3(4f, -1.1f, 0f), 2);
        Frames();
        Console.WriteLine("armed, a Sosig 4 m away: velocity " + mine.RootRigidbody.velocity);
        sosig.transform.position = new Vector3(2.5f, -1.1f, 0f);
        Console.WriteLine("the Sosig steps to 2.5 m:");
        Frames();
        Console.WriteLine("launched at " + mine.RootRigidbody.velocity + " m/s");
        // This is 36 frames.
        Seconds(0.6f);
        Console.WriteLine("mine " + (mine != null ? "still there" : "destroyed"));

        // The second mine, 0.02 m over the ground top, gets no hit delivered; two frames are
        // stepped instead.
        BouncingBetty resting = Layouts.BouncingMine(new Vector3(2f, 0.02f, 0f));
        Grab(hand, resting.GetComponentInChildren<PinnedGrenadeRing>());
        Release(hand);
        Frames(2);
        Console.WriteLine("second mine, pin out, at rest over the ground: kinematic " + resting.RootRigidbody.isKinematic + ", at " + resting.transform.position);
        Grab(hand, resting);
        Frames();
        Console.WriteLine("picked up: kinematic " + resting.RootRigidbody.isKinematic);
    }

    public static string Led(Semtex_MW4 semtex)
    {
        // The colour is read from the LED renderer's property block, so it is whatever the grenade
        // last wrote there.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        semtex.LightRenderer.GetPropertyBlock(block);
        return block.GetColor(Shader.PropertyToID("_EmissionColor")).ToString();
    }

    public static void SemtexScene()
    {
        BoxCollider ground = Layouts.Ground();
        Semtex_MW4 semtex = Layouts.StickyGrenade();
        // The torso sphere (radius 0.2) sits at (0, 1.1, 4), so its front face is at z 3.8, where
        // the hit below lands.
        Sosig sosig = Layouts.Sosig(new Vector3(0f, 0f, 4f), 2);
        FVRViveHand hand = NewHand("RightHand");
        Grab(hand, semtex);
        Press(hand, i => i.TouchpadDown = true);
        Press(hand, i => i.TouchpadDown = true);
        Console.WriteLine("lever popped in the hand: real handle flies at " + semtex.RealHandle.GetComponent<Rigidbody>().velocity + ", fused " + semtex.IsFused());
        // The grenade is put into a new belt slot, then 60 frames pass.
        Belt(hand, semtex);
        Seconds(1f);
        Console.WriteLine("belted for 1 s: fused " + semtex.IsFused());
        Grab(hand, semtex);
        // The throw is 6 m/s forward and 1 m/s up, and six frames pass before the hit is
        // delivered.
        hand.Input.VelLinearWorld = new Vector3(0f, 1f, 6f);
        Release(hand);
        Frames(6);
        Console.WriteLine("taken out of the slot and thrown: fused " + semtex.IsFused());
        Collider torso = sosig.Links[1].GetComponent<Collider>();
        Hit(semtex, torso, new Vector3(0f, 1.1f, 3.8f), Vector3.back);
        // Besides kinematic state, the print checks whether collisions with the head link are
        // ignored.
        Console.WriteLine("thrown into a Sosig: kinematic " + semtex.RootRigidbody.isKinematic + ", ignores the head " + Physics.GetIgnoreCollision(semtex.GetComponent<Collider>(), sosig.Links[0].GetComponent<Collider>()));
        // Only the Sosig's root is moved, 1 m along X, and one frame follows.
        sosig.transform.position += new Vector3(1f, 0f, 0f);
        Frames();
        Console.WriteLine("the Sosig steps 1 m right: grenade at " + semtex.transform.position);
        Grab(hand, semtex);
        Console.WriteLine("picked up: kinematic " + semtex.RootRigidbody.isKinematic + ", ignores the head " + Physics.GetIgnoreCollision(semtex.GetComponent<Collider>(), sosig.Links[0].GetComponent<Collider>()));
        Release(hand);
        Frames();
        // The ground hit lands at (1, 0, 3) with the normal up.
        Hit(semtex, ground, new Vector3(1f, 0f, 3f), Vector3.up);
        // Five half-second steps (2.5 s) print the fuse, LED and particles, and 0.6 s more follow.
        for (int i = 0; i < 5; i++)
        {
            Seconds(0.5f);
            Console.WriteLine("fuse " + Round(semtex.FuseTime()) + " s left: LED " + Led(semtex) + ", particles playing " + semtex.WarningParticles.isPlaying);
        }
        Seconds(0.6f);
        Console.WriteLine("grenade " + (semtex != null ? "still there" : "gone"));
    }

    private static NammoScalableGrenade Spawn(NammoScalableGrenade prefab, float x)
    {
        // Copies are placed at (x, 1, 0) with no rotation. The stack is at x 0 and the singles at
        // x 0.5.
        return UnityEngine.Object.Instantiate(prefab, new Vector3(x, 1f, 0f), Quaternion.identity);
    }

    /// <summary>The host delivers incoming's top collar entering receiver's bottom collar.</summary>
    public static void Dock(NammoScalableGrenade incoming, NammoScalableGrenade receiver)
    {
        // The message goes to the receiver's bottom collar object, which carries
        // NammoDockTriggerListener, with the incoming top collar as its argument. One frame
        // follows.
        receiver.BottomTrigger.gameObject.SendMessage("OnTriggerEnter", incoming.TopTrigger);
        Frames();
    }

    private static string Stack(NammoScalableGrenade g)
    {
        return "stack " + g.StackCount + ", size " + g.Size + ", throw x" + g.ThrowVelMultiplier.ToString("0.###") + ", bottom collar at " + g.BottomTrigger.transform.localPosition
            + ", coupler " + (g.BottomCoupler.gameObject.activeSelf ? "on" : "off");
    }

    public static void NammoScene()
    {
        NammoScalableGrenade prefab = Layouts.StackableGrenadePrefab();
        FVRViveHand right = NewHand("RightHand");
        FVRViveHand left = NewHand("LeftHand");
        NammoScalableGrenade stack = Spawn(prefab, 0f);
        Grab(right, stack);
        // Three held grenades are docked in turn, and each print reports whether the left hand
        // still holds anything.
        for (int i = 1; i <= 3; i++)
        {
            NammoScalableGrenade single = Spawn(prefab, 0.5f);
            Grab(left, single);
            Dock(single, stack);
            Console.WriteLine("docked a held grenade: " + Stack(stack) + "; left hand holds " + (left.CurrentInteractable != null ? "something" : "nothing"));
        }
        NammoScalableGrenade armed = Spawn(prefab, 0.5f);
        // This grenade's lever is released before it is offered for docking.
        armed.ReleaseLever();
        Dock(armed, stack);
        Console.WriteLine("an armed grenade is refused: " + Stack(stack));
        UnityEngine.Object.Destroy(armed.gameObject);

        Grab(left, stack.BottomCoupler);
        Press(left, i => i.TouchpadDown = true);
        Console.WriteLine("coupler held, touchpad down: " + Stack(stack) + "; left hand holds " + left.CurrentInteractable.name);
        // What the left hand holds after the detach is cast back to a grenade and docked right
        // away, within one frame.
        Dock((NammoScalableGrenade)left.CurrentInteractable, stack);
        Console.WriteLine("docking at once after the detach is refused: " + Stack(stack));

        System.Collections.Generic.List<int> saved = stack.GetGenericInts();
        NammoScalableGrenade restored = Spawn(prefab, 2f);
        // The saved ints are applied to a fresh copy spawned at x 2.
        restored.SetGenericInts(saved);
        Console.WriteLine("saved [" + string.Join(", ", saved) + "], restored: " + Stack(restored));
        NammoScalableGrenade duplicate = stack.DuplicateFromSpawnLock(right).GetComponent<NammoScalableGrenade>();
        Console.WriteLine("spawn-lock duplicate: " + Stack(duplicate));

        // Release throws the stack with the hand's velocity (0, 2, 8).
        right.Input.VelLinearWorld = new Vector3(0f, 2f, 8f);
        Release(right);
        Console.WriteLine("thrown at " + right.Input.VelLinearWorld + ": leaves at " + stack.RootRigidbody.velocity);
        stack.ReleaseLever();
        // The lever is released on the thrown stack, then 186 frames (3.1 s) are stepped.
        Seconds(3.1f);
    }

    /// <summary>The host delivers other entering target's trigger.</summary>
    public static void Enter(Component target, Collider other)
    {
        // This works like Hit but for trigger entry, with the entering collider as the message
        // argument.
        target.gameObject.SendMessage("OnTriggerEnter", other);
    }

    public static Damage Kinetic(float amount)
    {
        // Only total kinetic damage and the Projectile class are set.
        return new Damage { Dam_TotalKinetic = amount, Class = Damage.DamageClass.Projectile };
    }

    /// <summary>Picks the mine up and lets go of it at the given height.</summary>
    public static void DropOnto(FVRViveHand hand, Landmine mine, float height)
    {
        Grab(hand, mine);
        // The z position is set to 0, x is kept, and height places the mine's centre.
        mine.transform.position = new Vector3(mine.transform.position.x, height, 0f);
        Release(hand);
    }

    public static void LandmineScene()
    {
        Layouts.Ground();
        Landmine mine = Layouts.LandMine(new Vector3(0f, 0.5f, 0f));
        FVRViveHand right = NewHand("RightHand");
        FVRViveHand left = NewHand("LeftHand");
        LandmineFuse wrong = Layouts.Fuse("M1", new Vector3(0.3f, 0.5f, 0f));
        LandmineFuse fuse = Layouts.Fuse("TM62", new Vector3(0.2f, 0.5f, 0f));
        Grab(left, wrong);
        // Each Enter hands the fuse's collider straight to the mine: first the held M1, then the
        // loose TM62, then the held TM62.
        Enter(mine, wrong.GetComponent<Collider>());
        Console.WriteLine("held M1 fuse enters the socket: inserted " + wrong.IsInserted);
        Release(left);
        Enter(mine, fuse.GetComponent<Collider>());
        Console.WriteLine("loose TM62 fuse enters the socket: inserted " + fuse.IsInserted);
        Grab(left, fuse);
        Enter(mine, fuse.GetComponent<Collider>());
        Console.WriteLine("held TM62 fuse enters the socket: inserted " + fuse.IsInserted + ", held " + fuse.IsHeld + ", rigidbody " + (fuse.RootRigidbody != null)
            + ", parent " + fuse.transform.parent.name + ", layer " + LayerMask.LayerToName(fuse.gameObject.layer) + ", fuse visual " + mine.FuseVisual.activeSelf);

        // The placement ray point, 0.03 m below the centre, ends up 0.07 m over the ground top.
        DropOnto(right, mine, 0.1f);
        Console.WriteLine("let go 0.07 m over the ground: at " + mine.transform.position + ", kinematic " + mine.RootRigidbody.isKinematic);
        // This is 96 frames.
        Seconds(1.6f);
        Grab(right, mine);
        // The mine is picked up and belted, then takes 1 point of kinetic damage after 2 s.
        Belt(right, mine);
        Seconds(2f);
        ((IFVRDamageable)mine).Damage(Kinetic(1f));
        Console.WriteLine("picked up and belted over the ground, 2 s, 1 damage: mine " + (mine != null ? "still there" : "gone") + ", kinematic " + mine.RootRigidbody.isKinematic);
        DropOnto(right, mine, 0.1f);
        Seconds(1.6f);
        // The Sosig stands 3 m along X. When moved to (1, -1, 0), its torso is at y 0.1 and its
        // head at y 0.6.
        Sosig sosig = Layouts.Sosig(new Vector3(3f, 0f, 0f), 2);
        Seconds(0.5f);
        Console.WriteLine("a Sosig 3 m away: mine " + (mine != null ? "still there" : "gone"));
        sosig.transform.position = new Vector3(1f, -1f, 0f);
        Console.WriteLine("the Sosig steps to 1 m:");
        Seconds(0.2f);
        Console.WriteLine("mine " + (mine != null ? "still there" : "gone"));

        Landmine second = Layouts.LandMine(new Vector3(2f, 0.5f, 0f));
        Console.WriteLine("second mine, no fuse, takes 100 damage:");
        ((IFVRDamageable)second).Damage(Kinetic(100f));
        LandmineFuse secondFuse = Layouts.Fuse("TM62", new Vector3(2f, 0.6f, 0f));
        Grab(left, secondFuse);
        Enter(second, secondFuse.GetComponent<Collider>());
        // Grabbing the inserted fuse again takes it out. It is re-entered at once, then again 30
        // frames later.
        Grab(left, secondFuse);
        Frames();
        Console.WriteLine("its fuse grabbed back out: at " + secondFuse.transform.position + ", rigidbody " + (secondFuse.RootRigidbody != null) + ", parent " + (secondFuse.transform.parent != null ? secondFuse.transform.parent.name : "none"));
        Enter(second, secondFuse.GetComponent<Collider>());
        Console.WriteLine("put straight back: inserted " + secondFuse.IsInserted);
        Seconds(0.5f);
        Enter(second, secondFuse.GetComponent<Collider>());
        Console.WriteLine("0.5 s later: inserted " + secondFuse.IsInserted);
        Console.WriteLine("unarmed with its fuse, takes 3 then 5 damage:");
        ((IFVRDamageable)second).Damage(Kinetic(3f));
        ((IFVRDamageable)second).Damage(Kinetic(5f));
        Frames();
    }

    public static void StickyMineScene()
    {
        // The player's IFF is 1, and the mine's IFF is printed before any grab.
        Layouts.Player(1);
        BoxCollider wall = Layouts.Wall();
        StickyMineProj mine = Layouts.StickyMine();
        FVRViveHand hand = NewHand("RightHand");
        Console.WriteLine("mine IFF from the player: " + mine.IFF);
        Grab(hand, mine);
        hand.Input.VelLinearWorld = new Vector3(0f, 0f, 8f);
        Release(hand);
        // The hit lands on the wall's front face at z 2 with the normal -Z.
        Scenes.Hit(mine, wall, new Vector3(0f, 1f, 2f), Vector3.back);
        Console.WriteLine("thrown into the wall: at " + mine.transform.position + ", kinematic " + mine.RootRigidbody.isKinematic);
        // The friendly Sosig's torso at (1, 1.1, 1) is about 1.42 m from the mine at (0, 1, 2),
        // and its head about 1.54 m.
        Layouts.Sosig(new Vector3(1f, 0f, 1f), 1);
        Seconds(0.5f);
        Console.WriteLine("a friendly Sosig 1.4 m away: mine " + (mine != null ? "still there" : "gone"));
        Console.WriteLine("an enemy Sosig walks up to 2.9 m:");
        // The enemy's head at (-2, 1.6, 0) is about 2.89 m from the mine and its torso about 2.83
        // m. Six frames pass, then 24 more.
        Layouts.Sosig(new Vector3(-2f, 0f, 0f), 2);
        Frames(6);
        Seconds(0.4f);
        Console.WriteLine("mine " + (mine != null ? "still there" : "gone"));
        Frames();

        StickyMineProj second = Layouts.StickyMine();
        Sosig target = Layouts.Sosig(new Vector3(0f, 0f, 10f), 1);
        // The hit lands on the head's front face at z 9.8 (centre z 10, radius 0.2).
        Scenes.Hit(second, target.Links[0].GetComponent<Collider>(), new Vector3(0f, 1.6f, 9.8f), Vector3.back);
        // Only the Sosig's root moves, 1 m along +Z.
        target.transform.position += new Vector3(0f, 0f, 1f);
        Frames();
        Console.WriteLine("second mine stuck to a friendly Sosig's head, the Sosig walks 1 m: mine at " + second.transform.position);
        Grab(hand, second);
        // Ignore state is checked against the torso link, not the head the mine stuck to.
        Console.WriteLine("picked up: kinematic " + second.RootRigidbody.isKinematic + ", ignores the Sosig " + Physics.GetIgnoreCollision(second.GetComponent<Collider>(), target.Links[1].GetComponent<Collider>()));
        Console.WriteLine("shot while in the hand:");
        // Damage is applied while the mine is still held.
        second.Damage(Kinetic(1f));
        Frames();
        Console.WriteLine("hand holds " + (hand.CurrentInteractable != null ? "the mine" : "nothing") + ", mine " + (second != null ? "still there" : "gone"));
    }

    /// <summary>The caltrops lying around the origin, found by their trigger spheres.</summary>
    public static CaltropHazard[] Caltrops()
    {
        // The sphere of radius 1 at the origin searches all layers and includes triggers. Only
        // colliders that carry CaltropHazard are kept, in the order the query returned them.
        Collider[] near = Physics.OverlapSphere(Vector3.zero, 1f, ~0, QueryTriggerInteraction.Collide);
        return Array.FindAll(Array.ConvertAll(near, c => c.GetComponent<CaltropHazard>()), c => c != null);
    }

    public static void CaltropScene()
    {
        // A fixed seed makes the scatter repeat from run to run.
        UnityEngine.Random.InitState(7);
        FVRPlayerBody player = Layouts.Player();
        CaltropDispenser prefab = Layouts.CaltropDispenserPrefab();
        UnityEngine.Object.Instantiate(prefab.gameObject, Vector3.zero, Quaternion.identity);
        Frames();
        CaltropHazard[] caltrops = Caltrops();
        foreach (CaltropHazard caltrop in caltrops)
        {
            Console.WriteLine("caltrop at " + caltrop.transform.position + ", velocity " + caltrop.GetComponent<Rigidbody>().velocity + " (" + caltrop.GetComponent<Rigidbody>().velocity.magnitude.ToString("0.00") + " m/s)");
        }
        // The second copy has its prefab cleared before its first frame.
        CaltropDispenser empty = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        empty.CaltropPrefab = null;
        Frames();
        Console.WriteLine("dispenser without a prefab: " + (empty != null ? "still there" : "gone"));

        Sosig sosig = Layouts.Sosig(new Vector3(0f, 0f, 0f), 2);
        // The torso link stands in for the foot. Indexing up to caltrops[2] below needs at least
        // three caltrops found.
        Collider foot = sosig.Links[1].GetComponent<Collider>();
        Enter(caltrops[0], foot);
        Console.WriteLine("a Sosig steps on a fresh caltrop: caltrop " + (caltrops[0] != null ? "still there" : "gone"));
        // 30 frames pass between the step on the fresh caltrop and the next one.
        Seconds(0.5f);
        Enter(caltrops[0], foot);
        Frames();
        Console.WriteLine("armed caltrop: " + (caltrops[0] != null ? "still there" : "gone"));
        // The Sosig is marked dead before it steps on a second caltrop.
        sosig.BodyState = Sosig.SosigBodyState.Dead;
        Enter(caltrops[1], foot);
        Console.WriteLine("a dead Sosig on another: " + (caltrops[1] != null ? "still there" : "gone"));
        caltrops[2].AffectsPlayer = true;
        Console.WriteLine("the player steps on one that affects the player:");
        // The torso sphere is the only collider under the player body, so GetComponentInChildren
        // finds it.
        Enter(caltrops[2], player.GetComponentInChildren<Collider>());
    }
}
