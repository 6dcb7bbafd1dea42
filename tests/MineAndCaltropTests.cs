/*
 * Covers a fused land mine, a sticky mine projectile, and a caltrop dispenser with its caltrops.
 * The tests use grabs, trigger entries through Scenes.Enter, drops onto ground, simulated hits and
 * timed steps. The land-mine tests follow fuse insertion, planting on level static ground, arming
 * about 1.5 s after planting, and the damage rules. The sticky-mine tests cover sticking,
 * IFF-based triggering and damage in hand. The caltrop tests scatter caltrops and check whom a
 * caltrop hurts and that it is then used up.
 */
using FistVR;
using UnityEngine;
using Xunit;
using static Host;

public class MineAndCaltropTests : WorldTest
{
    private readonly FVRViveHand m_hand;

    public MineAndCaltropTests()
    {
        m_hand = NewHand("RightHand");
    }

    /// <summary>
    /// The fuse is held when it enters the mine's trigger; a loose fuse that enters is refused.
    /// </summary>
    private void Insert(Landmine mine, LandmineFuse fuse)
    {
        Grab(m_hand, fuse);
        Scenes.Enter(mine, fuse.GetComponent<Collider>());
    }

    [Fact]
    public void FusedMinePlantsArmsAndIsSetOffByABodyNearby()
    {
        Layouts.Ground();
        Landmine mine = Layouts.LandMine(new Vector3(0f, 0.5f, 0f));
        LandmineFuse fuse = Layouts.Fuse("TM62", new Vector3(0.2f, 0.5f, 0f));
        Insert(mine, fuse);
        // Insertion takes the fuse out of the hand, removes its rigidbody and parents it to the
        // socket on the NoCol layer. It also shows the mine's fuse visual.
        Assert.True(fuse.IsInserted);
        Assert.False(fuse.IsHeld);
        Assert.Null(m_hand.CurrentInteractable);
        Assert.Null(fuse.RootRigidbody);
        Assert.Same(mine.FuseSocket, fuse.transform.parent);
        Assert.Equal("NoCol", LayerMask.LayerToName(fuse.gameObject.layer));
        Assert.True(mine.FuseVisual.activeSelf);
        Assert.Contains("sound FuseInserted", TakeLog());

        // Dropped 0.1 above the ground, the mine plants at y -0.02 and turns kinematic.
        Scenes.DropOnto(m_hand, mine, 0.1f);
        Near(new Vector3(0f, -0.02f, 0f), mine.transform.position);
        Assert.True(mine.RootRigidbody.isKinematic);
        Assert.Contains("sound Planted", TakeLog());
        Sosig sosig = Layouts.Sosig(new Vector3(1f, -1f, 0f), 2);
        // With a sosig nearby, the mine arms between 1.45 and 1.55 s after planting and goes off
        // within the next 0.1 s at the planted point.
        Seconds(1.45f);
        Assert.DoesNotContain("sound Armed", TakeLog());
        Seconds(0.1f);
        Assert.Contains("sound Armed", TakeLog());
        Assert.True(mine != null);
        Seconds(0.1f);
        Assert.True(mine == null);
        Frames();
        string log = TakeLog();
        Assert.Contains("sound Triggered", log);
        Assert.Contains("Explosion(Clone): grenade explosion at (0.00, -0.02, 0.00)", log);
    }

    [Fact]
    public void WrongOrLooseFuseStaysOutAndAGrabbedFuseComesOutForHalfASecond()
    {
        Landmine mine = Layouts.LandMine(new Vector3(0f, 0.5f, 0f));
        LandmineFuse fuse = Layouts.Fuse("TM62", new Vector3(0.2f, 0.5f, 0f));
        // Both the held M1 fuse and the loose TM62 fuse are turned away; the assertion checks the
        // TM62.
        Insert(mine, Layouts.Fuse("M1", Vector3.zero));
        Scenes.Enter(mine, fuse.GetComponent<Collider>());
        Assert.False(fuse.IsInserted);
        Insert(mine, fuse);
        // Grabbing an inserted fuse pulls it out: its rigidbody comes back, it is unparented and
        // placed at (0, 0.65, 0), and the fuse visual hides.
        Grab(m_hand, fuse);
        Assert.False(fuse.IsInserted);
        Assert.NotNull(fuse.RootRigidbody);
        Assert.Null(fuse.transform.parent);
        Near(new Vector3(0f, 0.65f, 0f), fuse.transform.position);
        Assert.False(mine.FuseVisual.activeSelf);
        // Re-entry is refused 0.45 s after removal and accepted at 0.55 s.
        Seconds(0.45f);
        Scenes.Enter(mine, fuse.GetComponent<Collider>());
        Assert.False(fuse.IsInserted);
        Seconds(0.1f);
        Scenes.Enter(mine, fuse.GetComponent<Collider>());
        Assert.True(fuse.IsInserted);
    }

    [Fact]
    public void MinePlantsOnlyOnLevelStaticGroundOrOnImpactAndIsDisarmedWhenPickedUp()
    {
        BoxCollider ground = Layouts.Ground();
        Landmine mine = Layouts.LandMine(new Vector3(0f, 0.5f, 0f));
        mine.RequiresFuse = false;
        // With no fuse required, a 0.3 drop does not plant the mine, and neither does a drop onto
        // ground that carries a rigidbody.
        Scenes.DropOnto(m_hand, mine, 0.3f);
        Assert.False(mine.RootRigidbody.isKinematic);
        ground.gameObject.AddComponent<Rigidbody>();
        Scenes.DropOnto(m_hand, mine, 0.1f);
        Assert.False(mine.RootRigidbody.isKinematic);
        Object.DestroyImmediate(ground.GetComponent<Rigidbody>());
        // A hit whose normal tilts off vertical does not plant the mine. An upward-normal hit
        // does, at the hit point lowered to y -0.02.
        Scenes.Hit(mine, ground, new Vector3(0f, 0f, 0f), new Vector3(1f, 0.2f, 0f));
        Assert.False(mine.RootRigidbody.isKinematic);
        Scenes.Hit(mine, ground, new Vector3(0.5f, 0f, 0f), Vector3.up);
        Assert.True(mine.RootRigidbody.isKinematic);
        Near(new Vector3(0.5f, -0.02f, 0f), mine.transform.position);
        // Picking the mine up unplants it, and no arming follows over 2 s.
        Grab(m_hand, mine);
        Assert.False(mine.RootRigidbody.isKinematic);
        Seconds(2f);
        Assert.DoesNotContain("sound Armed", TakeLog());
    }

    [Fact]
    public void DamageSetsOffAnArmedMineAtTheThresholdAndAnUnarmedFusedOneAtFiveTimesButNotABeltedOne()
    {
        // An unfused, unplanted mine survives 100 kinetic damage.
        Landmine bare = Layouts.LandMine(new Vector3(5f, 0.5f, 0f));
        ((IFVRDamageable)bare).Damage(Scenes.Kinetic(100f));
        // A fused but unarmed mine survives 4.9 kinetic damage.
        Landmine fused = Layouts.LandMine(new Vector3(0f, 0.5f, 0f));
        Insert(fused, Layouts.Fuse("TM62", Vector3.zero));
        ((IFVRDamageable)fused).Damage(Scenes.Kinetic(4.9f));
        Frames();
        Assert.True(fused != null);
        Layouts.Ground();
        // After planting and 1.6 s the mine is armed. Then 2 s on the belt leaves 1 damage without
        // effect, but once it is replanted and armed again the same 1 destroys it.
        Scenes.DropOnto(m_hand, fused, 0.1f);
        Seconds(1.6f);
        Grab(m_hand, fused);
        Belt(m_hand, fused);
        Seconds(2f);
        ((IFVRDamageable)fused).Damage(Scenes.Kinetic(1f));
        Frames();
        Assert.True(fused != null);
        Scenes.DropOnto(m_hand, fused, 2f);
        Seconds(1.6f);
        ((IFVRDamageable)fused).Damage(Scenes.Kinetic(1f));
        Frames();
        Assert.True(fused == null);
        Assert.True(bare != null);
    }

    [Fact]
    public void StuckMineTriggersOnAnEnemyButNotAFriendAndExplodesAfterItsDelay()
    {
        // The player's IFF 1 is passed on to the new mine.
        Layouts.Player(1);
        StickyMineProj mine = Layouts.StickyMine();
        Assert.Equal(1, mine.IFF);
        // A hit on a wall sticks the mine at the hit point and logs the stick sound.
        Scenes.Hit(mine, Layouts.Wall(), new Vector3(0f, 1f, 2f), Vector3.back);
        Assert.True(mine.RootRigidbody.isKinematic);
        Near(new Vector3(0f, 1f, 2f), mine.transform.position);
        Assert.Contains("sound MineStick", TakeLog());
        // A sosig of the same IFF does not trigger it over 0.5 s, but one of IFF 2 does within 0.1
        // s. The mine then survives 0.25 s more and is gone by 0.35 s, exploding under IFF 1.
        Layouts.Sosig(new Vector3(1f, 0f, 1f), 1);
        Seconds(0.5f);
        Assert.DoesNotContain("MineWarning", TakeLog());
        Layouts.Sosig(new Vector3(-2f, 0f, 0f), 2);
        Seconds(0.1f);
        Assert.Contains("sound MineWarning", TakeLog());
        Seconds(0.25f);
        Assert.True(mine != null);
        Seconds(0.1f);
        Assert.True(mine == null);
        Frames();
        Assert.Contains("Explosion(Clone): grenade explosion at (0.00, 1.00, 2.00), IFF 1", TakeLog());
    }

    [Fact]
    public void AnAIEntityOrPlayerOfAnotherIFFTriggersTheMine()
    {
        Layouts.Player(3);
        StickyMineProj mine = Layouts.StickyMine();
        // The mine's IFF 1 differs from the player's 3, so the player alone sets it off.
        mine.IFF = 1;
        Scenes.Hit(mine, Layouts.Wall(), new Vector3(0f, 1f, 2f), Vector3.back);
        Frames();
        Assert.Contains("sound MineWarning", TakeLog());

        StickyMineProj second = Layouts.StickyMine();
        Scenes.Hit(second, Layouts.Wall(), new Vector3(20f, 1f, 2f), Vector3.back);
        // A bare AIEntity with a collider on the AIEntity layer can trigger the second mine. It
        // does not at IFF 3, but does within 0.2 s at IFF 4.
        GameObject turret = new GameObject("Turret");
        turret.layer = LayerMask.NameToLayer("AIEntity");
        turret.transform.position = new Vector3(20f, 1f, 0f);
        turret.AddComponent<SphereCollider>();
        AIEntity entity = turret.AddComponent<AIEntity>();
        entity.IFFCode = 3;
        Frames(10);
        Assert.DoesNotContain("MineWarning", TakeLog());
        entity.IFFCode = 4;
        Seconds(0.2f);
        Assert.Contains("sound MineWarning", TakeLog());
    }

    [Fact]
    public void MineStuckToASosigFollowsItComesLooseWhenPickedUpAndDamageExplodesItInTheHand()
    {
        Layouts.Player(1);
        StickyMineProj mine = Layouts.StickyMine();
        Sosig sosig = Layouts.Sosig(new Vector3(0f, 0f, 10f), 1);
        Collider own = mine.GetComponent<Collider>();
        // Sticking to one link ignores collisions with another link, and the mine follows the
        // sosig as it moves.
        Scenes.Hit(mine, sosig.Links[0].GetComponent<Collider>(), new Vector3(0f, 1.6f, 9.8f), Vector3.back);
        Assert.True(Physics.GetIgnoreCollision(own, sosig.Links[1].GetComponent<Collider>()));
        sosig.transform.position += new Vector3(0f, 0f, 1f);
        Frames();
        Near(new Vector3(0f, 1.6f, 10.8f), mine.transform.position);
        // A grab unsticks the mine and restores the collision.
        Grab(m_hand, mine);
        Assert.False(mine.RootRigidbody.isKinematic);
        Assert.False(Physics.GetIgnoreCollision(own, sosig.Links[1].GetComponent<Collider>()));
        // Even 0.1 damage to the held mine drops it from the hand, and it explodes the next frame
        // where it was.
        mine.Damage(Scenes.Kinetic(0.1f));
        Assert.Null(m_hand.CurrentInteractable);
        Assert.False(mine.IsHeld);
        Frames();
        Assert.True(mine == null);
        Assert.Contains("grenade explosion at (0.00, 1.60, 10.80), IFF 1", TakeLog());
    }

    [Fact]
    public void DispenserScattersItsCaltropsUpwardAndDestroysItselfOrLogsWithoutAPrefab()
    {
        CaltropDispenser prefab = Layouts.CaltropDispenserPrefab();
        // Within its first frame the dispenser releases five caltrops at (0, 0.1, 0), each moving
        // upward at a speed between 3 and 7, and destroys itself.
        CaltropDispenser dispenser = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        Frames();
        Assert.True(dispenser == null);
        CaltropHazard[] caltrops = Scenes.Caltrops();
        Assert.Equal(5, caltrops.Length);
        foreach (CaltropHazard caltrop in caltrops)
        {
            Vector3 velocity = caltrop.GetComponent<Rigidbody>().velocity;
            Assert.InRange(velocity.magnitude, 3f, 7f);
            Assert.True(velocity.y > 0f);
            Near(new Vector3(0f, 0.1f, 0f), caltrop.transform.position);
        }
        CaltropDispenser empty = Object.Instantiate(prefab, new Vector3(5f, 0f, 0f), Quaternion.identity);
        // Without a prefab it still destroys itself, logs the error and adds no caltrops.
        empty.CaltropPrefab = null;
        Frames();
        Assert.True(empty == null);
        Assert.Contains("ERROR: [CaltropDispenser] CaltropPrefab is not assigned", TakeLog());
        Assert.Equal(5, Scenes.Caltrops().Length);
    }

    [Fact]
    public void ArmedCaltropHurtsTheFirstLivingSosigOrThePlayerAndIsUsedUp()
    {
        FVRPlayerBody player = Layouts.Player();
        Object.Instantiate(Layouts.CaltropDispenserPrefab(), Vector3.zero, Quaternion.identity);
        Frames();
        CaltropHazard[] caltrops = Scenes.Caltrops();
        Sosig sosig = Layouts.Sosig(new Vector3(0f, 0f, 0f), 2);
        Collider foot = sosig.Links[1].GetComponent<Collider>();
        // The first entry, right after scattering, does no damage even after 0.5 s. The next two
        // entries produce one damage report, so a caltrop hurts once and is gone the next frame.
        Scenes.Enter(caltrops[0], foot);
        Seconds(0.5f);
        Assert.DoesNotContain("Sosig:", TakeLog());
        Scenes.Enter(caltrops[0], foot);
        Scenes.Enter(caltrops[0], foot);
        string log = TakeLog();
        Assert.Single(log.Split('\n'), l => l.Contains("Sosig: damage 30 kinetic, 30 piercing on Torso"));
        foreach (string line in new[] { "Sosig: hobbled", "Sosig: bleeding 15 on Torso", "sound CaltropStep" }) Assert.Contains(line, log);
        Frames();
        Assert.True(caltrops[0] == null);

        // By default a dead sosig and the player are both ignored. Setting AffectsPlayer lets the
        // player be hit for 30 kinetic.
        sosig.BodyState = Sosig.SosigBodyState.Dead;
        Scenes.Enter(caltrops[1], foot);
        Scenes.Enter(caltrops[1], player.GetComponentInChildren<Collider>());
        Frames();
        Assert.True(caltrops[1] != null);
        caltrops[1].AffectsPlayer = true;
        Scenes.Enter(caltrops[1], player.GetComponentInChildren<Collider>());
        Assert.Contains("player hit: 30 kinetic (Environment)", TakeLog());
    }
}
