// Each component's object layout as the item's prefab would hold it: built inactive, fields set,
// then activated. The scenes and the tests use the same layouts.
using System.Collections.Generic;
using FistVR;
using UnityEngine;
using static Host;

/// <summary>
/// Builds, for each component the example exercises, the object tree its item's prefab would hold.
/// Host.Part makes each root inactive, and parts made under a root stay active themselves but are
/// hidden along with it. The component's fields are wired to those parts, and then the root is
/// activated. The builders for prefabs that are spawned later (explosion, stackable grenade,
/// caltrop dispenser) leave their root inactive, and the scenes make the live copies with
/// Instantiate. Local positions are in metres with +Z forward and +Y up, and parts are placed so
/// that the scenes' hand positions and hit points land on them. Player also sets
/// GM.CurrentPlayerBody, so each call replaces the body set by earlier calls.
/// </summary>
public static class Layouts
{
    /// <summary>
    /// Each value in rots becomes one LadderRots entry in order, so Ladder(0f, 5f, 10f) gives
    /// indices 0, 1 and 2 the values 0, 5 and 10. The List constructor copies the array, so later
    /// changes to the caller's array do not reach the controller.
    /// </summary>
    public static PIPScopeControllerLadder Ladder(params float[] rots)
    {
        GameObject scope = Part("Scope");
        PIPScopeControllerLadder controller = scope.AddComponent<PIPScopeControllerLadder>();
        controller.Ladder = Part("Ladder", scope).transform;
        controller.LadderRots = new List<float>(rots);
        // The root is activated only after Ladder and LadderRots are set, matching a prefab whose
        // fields are filled before it goes live.
        scope.SetActive(true);
        return controller;
    }

    public static FVRFireArm StockedFirearm()
    {
        GameObject gun = Part("Rifle");
        FVRFireArm firearm = gun.AddComponent<FVRFireArm>();
        // The stock point sits 0.3 m behind the root. StockFixScene clears StockPos and
        // HasActiveShoulderStock afterwards and reads them back one frame later.
        firearm.StockPos = Part("StockPos", gun, new Vector3(0f, 0f, -0.3f)).transform;
        firearm.HasActiveShoulderStock = true;
        // The fix is added while the root is still inactive, so it comes up together with the
        // firearm when the root is activated.
        gun.AddComponent<AttachableStockFix>();
        gun.SetActive(true);
        return firearm;
    }

    /// <summary>An attachable stock on the firearm whose attachment sits on a mount.</summary>
    public static AttachableStock MountedStock(FVRFireArm firearm)
    {
        // The firearm is already active, so Part parents this object under it without deactivating
        // it. The stock is live as soon as it is built and needs no SetActive call.
        GameObject stockObject = Part("FoldingStock", firearm.gameObject);
        AttachableStock stock = stockObject.AddComponent<AttachableStock>();
        // The attachment shares the stock's object, but its mount is a separate child of the
        // firearm.
        stock.Attachment = stockObject.AddComponent<FVRFireArmAttachment>();
        stock.Attachment.curMount = Part("StockMount", firearm.gameObject).AddComponent<FVRFireArmAttachmentMount>();
        return stock;
    }

    /// <summary>A loaded launcher with its arming lever (0.2 m of travel along Z) and sight cover.</summary>
    public static AT4 Launcher()
    {
        GameObject root = Part("AT4");
        AT4 launcher = root.AddComponent<AT4>();
        launcher.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.5f)).transform;
        launcher.Chamber = Part("Chamber", root).AddComponent<FVRFireArmChamber>();
        launcher.Trigger = Part("Trigger", root, new Vector3(0f, -0.05f, 0f)).transform;
        GameObject lever = Part("ArmingLever", root);
        launcher.ArmingLever = lever.AddComponent<AT4ArmingLever>();
        launcher.ArmingLever.Weapon = launcher;
        // LeverRoot starts on RearPoint at z -0.1, and ForwardPoint is 0.2 m ahead at z 0.1. A
        // hand at z 0 in AT4Scene is therefore halfway along the travel, and a hand at z 0.085 is
        // 0.185 / 0.2 = 92.5% of the way.
        launcher.ArmingLever.LeverRoot = Part("LeverRoot", root, new Vector3(0f, 0.05f, -0.1f)).transform;
        launcher.ArmingLever.RearPoint = Part("LeverRear", root, new Vector3(0f, 0.05f, -0.1f)).transform;
        launcher.ArmingLever.ForwardPoint = Part("LeverForward", root, new Vector3(0f, 0.05f, 0.1f)).transform;
        AT4SightCover cover = Part("SightCover", root).AddComponent<AT4SightCover>();
        cover.Sight = Part("Sight", root, new Vector3(0f, 0.06f, 0f)).transform;
        // The cap starts on CoverRearPos at z -0.2, and CoverForwardPos lies 0.2 m ahead at z 0.
        // AT4SightScene drags the cap between these two ends.
        cover.Cover = Part("Cap", root, new Vector3(0f, 0.08f, -0.2f)).transform;
        cover.CoverRearPos = Part("CoverRear", root, new Vector3(0f, 0.08f, -0.2f)).transform;
        cover.CoverForwardPos = Part("CoverForward", root, new Vector3(0f, 0.08f, 0f)).transform;
        // The raised pose is given as plain values, not as parts: a local position of y 0.04 and a
        // 60° turn about X. The sight itself starts at y 0.06.
        cover.SightUpLocalPos = new Vector3(0f, 0.04f, 0f);
        cover.SightUpRot = new Vector3(60f, 0f, 0f);
        root.SetActive(true);
        // The HE round is chambered only after the root has been activated.
        launcher.Chamber.Autochamber(FireArmRoundClass.HE);
        return launcher;
    }

    /// <summary>The player body as the game keeps it (GM.CurrentPlayerBody), with its head and a hitbox
    /// collider on AgentBody.</summary>
    public static FVRPlayerBody Player(int iff = 0)
    {
        GameObject body = Part("PlayerBody");
        FVRPlayerBody player = body.AddComponent<FVRPlayerBody>();
        player.PlayerIFF = iff;
        // The head is at 1.7 m. The torso sphere is centred at 1.2 m with radius 0.3, so it covers
        // heights 0.9 to 1.5 m.
        player.Head = Part("Head", body, new Vector3(0f, 1.7f, 0f)).transform;
        GameObject torso = Part("Torso", body, new Vector3(0f, 1.2f, 0f));
        // AgentBody is the layer named by BouncingMine's LM_Prox and LandMine's LM_Trigger masks,
        // so the player's torso falls inside both masks.
        torso.layer = LayerMask.NameToLayer("AgentBody");
        torso.AddComponent<SphereCollider>().radius = 0.3f;
        torso.AddComponent<FVRPlayerHitbox>();
        body.SetActive(true);
        // This is set after activation. Each call overwrites it, so GM points at the body from the
        // last Player call in a run.
        GM.CurrentPlayerBody = player;
        return player;
    }

    /// <summary>A revolving launcher with five chambers on its cylinder, loaded as a save restores it
    /// (-1 for an empty chamber).</summary>
    public static Arwen RevolvingLauncher(params int[] rounds)
    {
        GameObject root = Part("Arwen");
        Arwen arwen = root.AddComponent<Arwen>();
        arwen.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.4f)).transform;
        arwen.EjectionPos = Part("EjectionPort", root, new Vector3(0.04f, 0.03f, 0f)).transform;
        arwen.Trigger = Part("Trigger", root, new Vector3(0f, -0.05f, 0f)).transform;
        arwen.Hammer = Part("Hammer", root, new Vector3(0f, 0.04f, -0.1f)).transform;
        arwen.BoltTransform = Part("Bolt", root).transform;
        arwen.Point_Bolt_Forward = Part("BoltForward", root).transform;
        arwen.Point_Bolt_Rear = Part("BoltRear", root, new Vector3(0f, 0f, -0.03f)).transform;
        arwen.SafetySwitchLeft = Part("SafetyLeft", root).transform;
        arwen.SafetySwitchRight = Part("SafetyRight", root).transform;
        GameObject cylinder = Part("Cylinder", root, new Vector3(0f, 0f, 0.05f));
        arwen.Cylinder = cylinder.AddComponent<ArwenCylinder>();
        arwen.Cylinder.Arwen = arwen;
        // Five chambers are built, and every loop index below addresses one of them.
        arwen.Chambers = new FVRFireArmChamber[5];
        for (int i = 0; i < 5; i++)
        {
            // Chamber i sits 0.04 m from the cylinder axis, turned 72·i degrees about Z. Chamber 0
            // is at (0, 0.04, 0) and chamber 1 at about (-0.038, 0.012, 0), so the five are spaced
            // evenly over 360°.
            GameObject chamber = Part("Chamber" + i, cylinder, Quaternion.Euler(0f, 0f, 72f * i) * new Vector3(0f, 0.04f, 0f));
            arwen.Chambers[i] = chamber.AddComponent<FVRFireArmChamber>();
            arwen.Chambers[i].ProxyRound = Part("Proxy", chamber).transform;
            // Each chamber's proxy round starts hidden.
            arwen.Chambers[i].ProxyRound.gameObject.SetActive(false);
        }
        root.SetActive(true);
        // Rounds are loaded after activation, and each int is cast to FireArmRoundClass.
        // RevolvingLauncher(1, -1, 2, 1, 1) leaves chamber 1 with -1, the empty marker. ArwenScene
        // passes a saved round list back through this same cast to restore a launcher.
        arwen.SetLoadedChambers(new List<int>(rounds).ConvertAll(r => (FireArmRoundClass)r));
        return arwen;
    }

    /// <summary>A closed-bolt rifle with its bolt, charging handle, bolt release button and bolt catch.</summary>
    public static ClosedBoltWeapon ClosedBoltRifle()
    {
        GameObject root = Part("Rifle");
        ClosedBoltWeapon rifle = root.AddComponent<ClosedBoltWeapon>();
        rifle.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.6f)).transform;
        rifle.Bolt = Part("Bolt", root).AddComponent<ClosedBolt>();
        // Only the handle is given the rifle through Weapon. The release button and the catch
        // below get no reference to it here.
        rifle.Handle = Part("ChargingHandle", root, new Vector3(0f, 0.03f, -0.1f)).AddComponent<ClosedBoltHandle>();
        rifle.Handle.Weapon = rifle;
        rifle.Chamber = Part("Chamber", root).AddComponent<FVRFireArmChamber>();
        // The bolt release button sits 0.02 m to the left of the root, and the handle catch goes
        // on the root itself.
        Part("BoltRelease", root, new Vector3(-0.02f, 0f, 0f)).AddComponent<AdvanceCloseBoltRelease>();
        root.AddComponent<ClosedBoltHandleCatch>();
        root.SetActive(true);
        return rifle;
    }

    /// <summary>A rifle with a folding bayonet hinged about Z under its muzzle, with a blade collider.</summary>
    public static AdvanceToggleableBayonet BayonetRifle()
    {
        GameObject root = Part("Rifle");
        FVRFireArm rifle = root.AddComponent<FVRFireArm>();
        rifle.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.6f)).transform;
        rifle.StockPos = Part("StockPos", root, new Vector3(0f, 0f, -0.3f)).transform;
        // The stab damage vector is set before the bayonet exists, and BayonetScene prints it
        // after each toggle.
        rifle.MP.StabDamageBCP = new Vector3(20f, 0f, 0f);
        // The hinge sits 0.02 m below and 0.05 m behind the muzzle at z 0.6.
        GameObject hinge = Part("BayonetHinge", root, new Vector3(0f, -0.02f, 0.55f));
        AdvanceToggleableBayonet bayonet = hinge.AddComponent<AdvanceToggleableBayonet>();
        // The Z axis matches BayonetScene, which reads the blade angle from
        // Bayonet.localEulerAngles.z.
        bayonet.MotionAxis = AdvanceToggleableBayonet.BayonetAxis.Z;
        GameObject blade = Part("Blade", hinge, new Vector3(0f, 0f, 0.1f));
        // The blade starts on the NoCol layer. BayonetScene prints the layer name after each
        // toggle to show where it ends up.
        blade.layer = LayerMask.NameToLayer("NoCol");
        bayonet.BladeColliders = new Collider[] { blade.AddComponent<BoxCollider>() };
        // The tip is 0.25 m ahead of the hinge, at world z 0.8, which is 0.2 m past the muzzle.
        bayonet.BayonetTip = Part("BayonetTip", hinge, new Vector3(0f, 0f, 0.25f)).transform;
        root.SetActive(true);
        return bayonet;
    }

    /// <summary>A hammer-fired under-barrel gun with a live round in its chamber.</summary>
    public static AttachableHammerFirearm UnderBarrelGun()
    {
        GameObject root = Part("UnderBarrelGun");
        AttachableHammerFirearm gun = root.AddComponent<AttachableHammerFirearm>();
        gun.MuzzlePos = Part("Muzzle", root, new Vector3(0f, 0f, 0.3f)).transform;
        gun.Hammer = Part("Hammer", root, new Vector3(0f, 0.02f, -0.05f)).transform;
        gun.Trigger = Part("Trigger", root, new Vector3(0f, -0.03f, 0f)).transform;
        // The forward and back trigger rotations are given as the pair (0, 20).
        gun.TriggerForwardBackRots = new Vector2(0f, 20f);
        gun.Chamber = Part("Chamber", root).AddComponent<FVRFireArmChamber>();
        root.SetActive(true);
        // The buckshot round goes in after activation, so the gun starts with a live round.
        gun.Chamber.Autochamber(FireArmRoundClass.Buckshot);
        return gun;
    }

    public static AudioEvent Sound(string name)
    {
        // Only Name is set on the event.
        return new AudioEvent { Name = name };
    }

    /// <summary>Static ground on the Environment layer, its top at y = 0.</summary>
    public static BoxCollider Ground()
    {
        // The ground is made with new GameObject rather than Part, so it is active at once and has
        // no parent.
        GameObject ground = new GameObject("Ground");
        ground.layer = LayerMask.NameToLayer("Environment");
        // A box 1 m tall centred at y -0.5 has its top face at y 0. At 20 m wide it covers x and z
        // from -10 to 10.
        ground.transform.localPosition = new Vector3(0f, -0.5f, 0f);
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(20f, 1f, 20f);
        return box;
    }

    /// <summary>An explosion prefab (kept inactive) with its blast and sound.</summary>
    public static GameObject ExplosionPrefab()
    {
        // The root is never activated. Each call builds a separate prefab, so every explosive gets
        // its own.
        GameObject prefab = Part("Explosion");
        GrenadeExplosion blast = prefab.AddComponent<GrenadeExplosion>();
        // These are the blast values every explosive in the example shares.
        blast.MaxDam = 100f;
        blast.ExplosiveForce = 50f;
        blast.ExplosionRadius = 4f;
        blast.ForceRadius = 5f;
        blast.MaxStun = 2f;
        blast.MaxBlind = 1f;
        prefab.AddComponent<ExplosionSound>();
        return prefab;
    }

    /// <summary>A Sosig of the given IFF standing at position: two links with colliders on AgentBody.</summary>
    public static Sosig Sosig(Vector3 position, int iff)
    {
        GameObject root = Part("Sosig");
        // The root is placed before its links are parented, so each link's world height is
        // position.y plus its local height. A Sosig at y -1.1 has its torso at y 0.
        root.transform.position = position;
        Sosig sosig = root.AddComponent<Sosig>();
        sosig.E = root.AddComponent<AIEntity>();
        sosig.E.IFFCode = iff;
        // Links are built head first, so Links[0] is the head at local 1.6 and Links[1] is the
        // torso at 1.1. The scenes index the links in that order.
        foreach ((string name, float height) in new[] { ("Head", 1.6f), ("Torso", 1.1f) })
        {
            GameObject link = Part(name, root, new Vector3(0f, height, 0f));
            link.layer = LayerMask.NameToLayer("AgentBody");
            // Each link gets its own rigidbody and a sphere of radius 0.2.
            link.AddComponent<Rigidbody>();
            link.AddComponent<SphereCollider>().radius = 0.2f;
            SosigLink sosigLink = link.AddComponent<SosigLink>();
            sosigLink.S = sosig;
            sosig.Links.Add(sosigLink);
        }
        root.SetActive(true);
        return sosig;
    }

    /// <summary>A bouncing mine with its pin ring, bottom part and a raycast point looking down.</summary>
    public static BouncingBetty BouncingMine(Vector3 position)
    {
        GameObject root = Part("BouncingBetty");
        root.transform.position = position;
        root.AddComponent<Rigidbody>();
        root.AddComponent<SphereCollider>().radius = 0.05f;
        BouncingBetty mine = root.AddComponent<BouncingBetty>();
        Part("Ring", root, new Vector3(0f, 0.06f, 0f)).AddComponent<PinnedGrenadeRing>();
        mine.BottomPartToDisable = Part("BottomPart", root, new Vector3(0f, -0.03f, 0f));
        mine.RaycastDir = Part("RaycastDir", root).transform;
        // A 90° turn about X maps the transform's forward (+Z) onto -Y, so RaycastDir points
        // straight down.
        mine.RaycastDir.localRotation = Quaternion.Euler(90f, 0f, 0f);
        // Sticking is tested against Environment (Ground, Wall), and proximity against AgentBody
        // (Sosig links and the player's torso).
        mine.StickLayer = LayerMask.GetMask("Environment");
        mine.LM_Prox = LayerMask.GetMask("AgentBody");
        mine.ArmSound = Sound("BettyArm");
        mine.LaunchSound = Sound("BettyLaunch");
        mine.SpawnOnSplode.Add(ExplosionPrefab());
        // The mine's IFF is 1, while the Sosigs that BettyScene builds near it use IFF 2.
        mine.IFF = 1;
        root.SetActive(true);
        return mine;
    }

    /// <summary>A sticky grenade: lever (fake and real handle on a joint), LED, warning particles.</summary>
    public static Semtex_MW4 StickyGrenade()
    {
        GameObject root = Part("Semtex");
        root.AddComponent<Rigidbody>();
        root.AddComponent<SphereCollider>().radius = 0.04f;
        Semtex_MW4 semtex = root.AddComponent<Semtex_MW4>();
        semtex.FakeHandle = Part("FakeHandle", root, new Vector3(0.03f, 0f, 0f));
        // The fake and real handles share one spot. The real one starts hidden and kinematic, so
        // only the fake shows at first.
        semtex.RealHandle = Part("RealHandle", root, new Vector3(0.03f, 0f, 0f));
        semtex.RealHandle.AddComponent<Rigidbody>().isKinematic = true;
        semtex.RealHandle.SetActive(false);
        // The lever joint has its own hinge child.
        semtex.LeverJoint = Part("LeverHinge", root).AddComponent<Joint>();
        semtex.LightRenderer = Part("LED", root).AddComponent<Renderer>();
        semtex.WarningParticles = Part("Sparks", root).AddComponent<ParticleSystem>();
        semtex.AudEvent_SafetyLeverRelease = Sound("LeverRelease");
        semtex.AudEvent_Beep = Sound("Beep");
        semtex.AudEvent_Stick = Sound("Stick");
        semtex.SpawnOnSplode.Add(ExplosionPrefab());
        semtex.IFF = 1;
        root.SetActive(true);
        return semtex;
    }

    /// <summary>The stackable grenade's prefab (kept inactive): top and bottom collar triggers, the dock
    /// listener, the bottom coupler, a booster prefab, and its own catalogue entry.</summary>
    public static NammoScalableGrenade StackableGrenadePrefab()
    {
        // The root is never activated. NammoScene makes live grenades from this prefab with
        // Instantiate.
        GameObject root = Part("Nammo");
        root.AddComponent<Rigidbody>();
        root.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.1f, 0.05f);
        NammoScalableGrenade grenade = root.AddComponent<NammoScalableGrenade>();
        grenade.TopTrigger = Part("TopCollar", root, new Vector3(0f, 0.06f, 0f)).AddComponent<SphereCollider>();
        grenade.BottomTrigger = Part("BottomCollar", root, new Vector3(0f, -0.06f, 0f)).AddComponent<SphereCollider>();
        // Both collars, 0.06 m above and below the centre, are triggers. Scenes.Dock sends one
        // grenade's TopTrigger into another's BottomTrigger.
        grenade.TopTrigger.isTrigger = grenade.BottomTrigger.isTrigger = true;
        grenade.BottomTrigger.gameObject.AddComponent<NammoDockTriggerListener>().Grenade = grenade;
        // The coupler is 0.07 m below the centre, just under the bottom collar.
        grenade.BottomCoupler = Part("BottomCoupler", root, new Vector3(0f, -0.07f, 0f)).AddComponent<NammoBottomCoupler>();
        grenade.BottomCoupler.Grenade = grenade;
        // The booster is a root of its own, inactive, and not a child of the grenade.
        grenade.BoosterPrefab = Part("Booster");
        grenade.BoosterPrefab.AddComponent<BoxCollider>();
        grenade.BoosterPrefab.AddComponent<Rigidbody>();
        grenade.SpawnOnSplode.Add(ExplosionPrefab());
        grenade.AudEvent_Attach = Sound("Attach");
        grenade.AudEvent_Detach = Sound("Detach");
        // The catalogue entry wraps this prefab root itself.
        grenade.ObjectWrapper = new FVRObject(root);
        grenade.IFF = 1;
        return grenade;
    }

    /// <summary>A land mine whose fuse socket takes a TM62 fuse; it plants on Environment and is set
    /// off by bodies on AgentBody.</summary>
    public static Landmine LandMine(Vector3 position)
    {
        GameObject root = Part("Landmine");
        root.transform.position = position;
        root.AddComponent<Rigidbody>();
        root.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.08f, 0.3f);
        Landmine mine = root.AddComponent<Landmine>();
        // The socket is 0.05 m above the centre and carries the trigger sphere. The fuse visual
        // below is placed at the same point.
        GameObject socket = Part("FuseSocket", root, new Vector3(0f, 0.05f, 0f));
        mine.FuseSocket = socket.transform;
        mine.FuseSocketTrigger = socket.AddComponent<SphereCollider>();
        mine.FuseSocketTrigger.isTrigger = true;
        // The placement ray point is 0.03 m below the centre, so Scenes.DropOnto at height 0.1
        // leaves it 0.07 m over the ground top.
        mine.PlacementRayPoint = Part("PlacementRayPoint", root, new Vector3(0f, -0.03f, 0f)).transform;
        mine.LM_Placement = LayerMask.GetMask("Environment");
        mine.LM_Trigger = LayerMask.GetMask("AgentBody");
        mine.FuseVisual = Part("FuseVisual", root, new Vector3(0f, 0.05f, 0f));
        // This builder assigns a new list, whereas the other explosives Add to a list they already
        // have.
        mine.SpawnOnDetonate = new List<GameObject> { ExplosionPrefab() };
        mine.AudEvent_FuseInserted = Sound("FuseInserted");
        mine.AudEvent_FuseRemoved = Sound("FuseRemoved");
        mine.AudEvent_Armed = Sound("Armed");
        mine.AudEvent_Planted = Sound("Planted");
        mine.AudEvent_Triggered = Sound("Triggered");
        root.SetActive(true);
        return mine;
    }

    public static LandmineFuse Fuse(string fuseId, Vector3 position)
    {
        GameObject root = Part("Fuse " + fuseId);
        root.transform.position = position;
        root.AddComponent<Rigidbody>();
        root.AddComponent<SphereCollider>().radius = 0.02f;
        LandmineFuse fuse = root.AddComponent<LandmineFuse>();
        // The fuse ID also goes into the object's name. LandmineScene builds one "M1" fuse and two
        // "TM62" fuses.
        fuse.FuseID = fuseId;
        root.SetActive(true);
        return fuse;
    }

    /// <summary>A wall on the Environment layer: the plane z = 2, facing -Z.</summary>
    public static BoxCollider Wall()
    {
        GameObject wall = new GameObject("Wall");
        wall.layer = LayerMask.NameToLayer("Environment");
        // The box is centred at z 2.5 and is 1 m deep, so its front face is the plane z 2. It
        // spans x from -5 to 5 and y from -1 to 3.
        wall.transform.localPosition = new Vector3(0f, 1f, 2.5f);
        BoxCollider box = wall.AddComponent<BoxCollider>();
        box.size = new Vector3(10f, 4f, 1f);
        return box;
    }

    /// <summary>A sticky proximity mine with its LED; its IFF is left at 0, to come from the player.</summary>
    public static StickyMineProj StickyMine()
    {
        GameObject root = Part("StickyMine");
        root.AddComponent<Rigidbody>();
        root.AddComponent<SphereCollider>().radius = 0.04f;
        // IFF is not assigned here.
        StickyMineProj mine = root.AddComponent<StickyMineProj>();
        mine.LightRenderer = Part("LED", root).AddComponent<Renderer>();
        mine.AudEvent_Stick = Sound("MineStick");
        mine.AudEvent_Warning = Sound("MineWarning");
        mine.SpawnOnExplode.Add(ExplosionPrefab());
        root.SetActive(true);
        return mine;
    }

    /// <summary>A caltrop dispenser prefab (kept inactive) scattering five caltrop prefabs.</summary>
    public static CaltropDispenser CaltropDispenserPrefab()
    {
        // The caltrop and the dispenser are both inactive roots, and neither is activated in this
        // builder.
        GameObject caltrop = Part("Caltrop");
        caltrop.AddComponent<Rigidbody>();
        CaltropHazard hazard = caltrop.AddComponent<CaltropHazard>();
        hazard.StepAudio = Sound("CaltropStep");
        GameObject root = Part("CaltropDispenser");
        CaltropDispenser dispenser = root.AddComponent<CaltropDispenser>();
        dispenser.CaltropPrefab = caltrop;
        // Five caltrop prefab copies are asked for per dispenser.
        dispenser.CaltropCount = 5;
        return dispenser;
    }
}
