/*
 * Drives the basement's interactable scripts through simulated frames and key input, then checks
 * what they change in the scene. Every test starts from the floor, player, camera and hand that
 * the constructor builds. It adds the objects it needs with Spawn or the local helpers, then steps
 * time with Host.Frame, Host.Run and the Key, Teleport and Edges helpers. Items and targets sit at
 * eye height (y 1.5), straight ahead along +z, so distances along z decide what is in range.
 * Host.Log collects the logged messages that several tests search.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The basement: a floor, the player (PlayerScript on a CharacterController) with its camera at eye
// height looking along +z and a hand under the camera, as the scene holds them.
public class BasementTests : HostTest
{
    readonly PlayerScript player;
    /// <summary>
    /// Parent of held items: Item makes it every item's hnItemLocation, and H1 expects a held item
    /// to sit exactly at its position.
    /// </summary>
    readonly GameObject hand;

    public BasementTests()
    {
        // As the game starts: HN_PickupScript clears the held item and the pick-up cooldown.
        Host.Boot();
        // Emptied after Boot, so log assertions see only messages from this test's own setup and
        // steps.
        Host.Log.Clear();
        Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
        // Standing at y 1 with the camera 0.5 above, the eye is at y 1.5, which is the height
        // every item and target below is placed at.
        player = Spawn<PlayerScript>("Player", p => { p.tag = "Player"; p.transform.position = new Vector3(0f, 1f, 0f); }, typeof(CharacterController));
        var cam = Spawn<Camera>("Camera", c => { c.tag = "MainCamera"; c.transform.SetParent(player.transform); c.transform.localPosition = new Vector3(0f, 0.5f, 0f); });
        hand = new GameObject("Hand");
        hand.transform.SetParent(cam.transform);
        hand.transform.localPosition = new Vector3(0.4f, -0.3f, 0.6f);
    }

    /// <summary>
    /// Sets the BoxCollider's size rather than the transform's scale. LockFront's 0.2 box therefore
    /// has a half-height of 0.1, which H2's resting-height check relies on.
    /// </summary>
    static GameObject Box(string name, Vector3 at, Vector3 size, bool trigger = false) =>
        Spawn<BoxCollider>(name, b => { b.transform.position = at; b.size = size; b.isTrigger = trigger; }).gameObject;

    /// <summary>
    /// Every item is a 0.3-unit cube (a unit BoxCollider under a 0.3 scale), tied to the hand and a
    /// plain Object unless a type is passed, as H1 does for the crowbar.
    /// </summary>
    HN_PickupScript Item(string name, Vector3 at, HN_PickupScript.ObjectType type = HN_PickupScript.ObjectType.Object) =>
        Spawn<HN_PickupScript>(name, i => { i.transform.position = at; i.transform.localScale = Vector3.one * 0.3f; i.hnItemLocation = hand; i.objectType = type; }, typeof(BoxCollider));

    /// <summary>
    /// The clip has seconds × 1000 samples at 1000 Hz on one channel, so its length equals the
    /// argument: 0.3 gives 300 samples, or 0.3 s.
    /// </summary>
    static AudioSource Sound(GameObject on, float seconds)
    {
        var source = on.AddComponent<AudioSource>();
        source.clip = AudioClip.Create(on.name, (int)(seconds * 1000), 1, 1000, false);
        return source;
    }

    /// <summary>
    /// Taps, then runs one frame, so the press has been handled before the caller asserts.
    /// </summary>
    static void Key(KeyCode key) { Host.Tap(key); Host.Frame(); }
    /// <summary>
    /// The two frames after the move let the new position take effect before zone and range checks;
    /// Teleport(0) puts the player back at the start.
    /// </summary>
    void Teleport(float z) { player.transform.position = new Vector3(0f, 1f, z); Host.Frame(2); }

    // Rising edges of a flag over that many seconds of frames.
    static int Edges(Func<bool> on, float seconds)
    {
        int n = 0;
        // The starting state is the baseline: a flag already true when counting begins counts only
        // after it drops and rises again.
        bool was = on();
        // The window is seconds / Host.FrameTime rounded to whole frames.
        for (int i = 0; i < Mathf.RoundToInt(seconds / Host.FrameTime); i++)
        {
            Host.Frame();
            if (on() && !was) n++;
            was = on();
        }
        return n;
    }

    [Fact]
    public void H1_PickupScriptPicksUpThrowsByHoldTimeSettlesAndUses()
    {
        var crowbar = Item("Crowbar", new Vector3(0f, 1.5f, 3f), HN_PickupScript.ObjectType.Useable);
        crowbar.itemType = HN_PickupScript.TypeObject.Crowbar;
        Host.Frame();
        Key(KeyCode.Mouse0);
        Assert.True(crowbar.isItemHold);
        Assert.Same(crowbar, HN_PickupScript.currentlyHeldItem);
        Host.Frame();
        // One frame after the pick-up, the held crowbar sits exactly on the hand, not merely near
        // it.
        Assert.Equal(hand.transform.position, crowbar.transform.position);

        // The door stands at eye height 2.5 ahead, where the Mouse1 use looks. It is destroyed
        // afterwards so that it cannot block the throw.
        GameObject door = Box("Door", new Vector3(0f, 1.5f, 2.5f), Vector3.one);
        Key(KeyCode.Mouse1);
        Assert.Contains("Using item setup as: Crowbar | Attempting the behavior type.", Host.Log);
        Assert.Contains("Looking at: Door", Host.Log);
        Object.Destroy(door);

        // Held 3 s: a force of 21 on 1.2 kg along forward + 0.12 up.
        Host.Press(KeyCode.T);
        Host.Run(3f);
        Host.Release(KeyCode.T);
        Host.Frame(3);
        var rb = crowbar.GetComponent<Rigidbody>();
        Assert.Null(HN_PickupScript.currentlyHeldItem);
        Assert.False(rb.isKinematic || crowbar.GetComponent<Collider>().isTrigger);
        // 21 / 1.2 = 17.5, and the z part of the normalised (0, 0.12, 1) is about 0.993, so the z
        // speed is about 17.37, inside the range.
        Assert.InRange(rb.velocity.z, 17.2f, 17.4f);

        Host.Run(6f);
        // Once settled, the crowbar is kinematic and a trigger again.
        Assert.True(rb.isKinematic && crowbar.GetComponent<Collider>().isTrigger);
        // The floor's top is at y 0 (centre −0.5, height 1) and the 0.3 cube's half-height is
        // 0.15, so a resting crowbar has y near 0.15. A z of 20–60 shows it flew well past its
        // start.
        Assert.InRange(crowbar.transform.position.y, 0.14f, 0.3f);
        Assert.InRange(crowbar.transform.position.z, 20f, 60f);
    }

    [Fact]
    public void PickupHoldsOneItemDropsOnATapThrowsAtMostAfterFiveSecondsWithCooldown()
    {
        var first = Item("First", new Vector3(0f, 1.5f, 3f));
        var second = Item("Second", new Vector3(0f, 1.5f, 4f));
        Host.Frame();
        Key(KeyCode.Mouse0);
        Host.Frame();
        // First, the nearer item, is held now; a second Mouse0 while holding must not take Second
        // as well.
        Key(KeyCode.Mouse0);
        Assert.False(second.isItemHold);

        // A bare tap of T throws slowly, at 2.4–2.5 along z, against about 17.4 for H1's 3 s hold.
        Key(KeyCode.T);
        Host.Frame(3);
        Assert.InRange(first.GetComponent<Rigidbody>().velocity.z, 2.4f, 2.5f);
        // A Mouse0 straight after the throw is refused by the pick-up cooldown, while one 0.6 s
        // later succeeds, so the cooldown ends inside that window.
        Key(KeyCode.Mouse0);
        Assert.False(second.isItemHold);
        Host.Run(0.6f);
        Key(KeyCode.Mouse0);
        Assert.True(second.isItemHold);

        Host.Frame();
        Host.Press(KeyCode.T);
        // Per the test's name, charging stops after 5 s, so this 6 s hold gives the capped speed
        // of 24.6–24.9 along z.
        Host.Run(6f);
        Host.Release(KeyCode.T);
        Host.Frame(3);
        Assert.InRange(second.GetComponent<Rigidbody>().velocity.z, 24.6f, 24.9f);
    }

    [Fact]
    public void H2_LockMechanicOpensOnlyWithKeyHeldInRange()
    {
        var key = Item("Key", new Vector3(0f, 1.5f, 1.5f));
        GameObject blocker = Box("AntiPlayerDoorBlocker", new Vector3(0f, 1f, 3.5f), new Vector3(2f, 2f, 0.2f));
        GameObject front = Box("LockFront", new Vector3(0f, 1.5f, 2.5f), Vector3.one * 0.2f);
        var lockScript = Spawn<HN_LockMechanic>("Lock", l =>
        {
            l.transform.position = new Vector3(0f, 1f, 2.5f);
            front.transform.SetParent(l.transform);
            l.keyObject = key.gameObject;
            l.AntiPlayerDoorBlocker = blocker;
            l.LockFront = front;
            l.UnlockSound = Sound(l.gameObject, 1f);
        });
        Host.Frame();
        Key(KeyCode.E);
        Assert.False(lockScript.isUnlocked);

        Key(KeyCode.Mouse0);
        // From z −2 the lock at z 2.5 is 4.5 away and E fails. From z 0 it is 2.5 away and the
        // same E opens it, so the reach lies between those two distances.
        Teleport(-2f);
        Key(KeyCode.E);
        Assert.False(lockScript.isUnlocked);

        Teleport(0f);
        Key(KeyCode.E);
        Assert.True(lockScript.isUnlocked && lockScript.UnlockSound.isPlaying);
        // Unlocking destroys the blocker (a destroyed Unity object compares equal to null) and
        // unparents LockFront, which then falls.
        Assert.True(blocker == null);
        Assert.Null(front.transform.parent);
        Host.Run(2f);
        // LockFront's box is 0.2 high, so lying on the floor (top at y 0) its centre is near 0.1.
        Assert.InRange(front.transform.position.y, 0.09f, 0.2f);
        // 100 s after unlocking, the lock object itself is gone.
        Host.Run(98f);
        Assert.True(lockScript == null);
    }

    [Fact]
    public void H3_PlankMechanicRemovesBoardsOnlyWithCrowbarHeldInRange()
    {
        var crowbar = Item("Crowbar", new Vector3(0f, 1.5f, 1.5f));
        GameObject boards = Box("Boards", new Vector3(0f, 1f, 3f), new Vector3(2f, 2f, 0.2f));
        var plank = Spawn<HN_PlankMechanic>("Plank", p =>
        {
            p.transform.position = new Vector3(0f, 1f, 2.8f);
            p.keyObject = crowbar.gameObject;
            p.boardBlocker = boards;
        });
        Host.Frame();
        // E before the crowbar is picked up; Mouse0 then takes it.
        Key(KeyCode.E);
        Key(KeyCode.Mouse0);
        // At z −2 the plank at z 2.8 is 4.8 away and nothing changes. At z 0 it is 2.8 away and E
        // pulls the boards.
        Teleport(-2f);
        Key(KeyCode.E);
        Assert.False(plank.isUnlocked);
        Assert.True(boards != null);

        Teleport(0f);
        Key(KeyCode.E);
        Assert.True(plank.isUnlocked);
        Assert.True(boards == null);
    }

    [Fact]
    public void H4_BasementMechanicLoadsResultsOnlyWithAllConditions()
    {
        // Lock open, plank shut and counter at 7/7: the plank condition is missing at first, and
        // later the counter is set to 6/7.
        var lockScript = Spawn<HN_LockMechanic>("Lock", l => l.isUnlocked = true);
        var plank = Spawn<HN_PlankMechanic>("Plank");
        var counter = Spawn<TextMeshProUGUI>("Counter", t => t.text = "7/7");
        Spawn<HN_BasementMechanic>("Basement", b =>
        {
            b.transform.position = new Vector3(0f, 1f, 10f);
            var zone = b.GetComponent<BoxCollider>();
            // The trigger zone spans x −2..2 and z 8..12, so Teleport(10) is inside and
            // Teleport(0) is outside.
            zone.size = new Vector3(4f, 2f, 4f);
            zone.isTrigger = true;
            b.lockScript = lockScript;
            b.plankScript = plank;
            b.oldCounter = counter;
            b.playerGameObject = player.gameObject;
        }, typeof(BoxCollider));

        Teleport(10f);
        Host.Run(1f);
        Teleport(0f);
        plank.isUnlocked = true;
        counter.text = "6/7";
        Teleport(10f);
        Host.Run(1f);
        // Still no scene after both partial attempts: a load after either one would have changed
        // the active scene's name from the empty one it starts with.
        Assert.Equal("", SceneManager.GetActiveScene().name);

        Teleport(0f);
        counter.text = "7/7";
        Teleport(10f);
        // With all conditions met, the load comes after a delay: not yet 0.4 s after the two
        // teleport frames, but done by 0.6 s.
        Host.Run(0.4f);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Host.Run(0.2f);
        Assert.Equal("ResultsScreen", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void H5_BeartrapMechanicCatchesFreesAfterFiveSpacesThenCoolsDown()
    {
        var panel = new GameObject("SpaceSmash");
        var trap = Spawn<HN_BeartrapMechanic>("Beartrap", t =>
        {
            t.transform.position = new Vector3(0f, 0.25f, 3f);
            var box = t.GetComponent<BoxCollider>();
            box.size = new Vector3(1f, 0.5f, 1f);
            box.isTrigger = true;
            t.SpaceSmash = panel;
        }, typeof(BoxCollider));

        // Holding W walks the player from z 0 into the trap's trigger, which spans z 2.5–3.5 and y
        // 0–0.5.
        Host.Press(KeyCode.W);
        Host.Run(0.5f);
        Assert.True(trap.isTrapped && panel.activeSelf);
        Assert.Same(player, trap.trappedPlayer);
        // Once caught, both speeds are zeroed, and with W still held z stays fixed for a full
        // second.
        Assert.Equal(0f, Get<float>(player, "walkSpeed"));
        Assert.Equal(0f, Get<float>(player, "runSpeed"));
        float z = player.transform.position.z;
        Host.Run(1f);
        Assert.Equal(z, player.transform.position.z);

        // Four Space taps leave the player caught; the fifth frees them.
        for (int i = 0; i < 4; i++) Key(KeyCode.Space);
        Assert.True(trap.isTrapped);
        Key(KeyCode.Space);
        Assert.False(trap.isTrapped || panel.activeSelf);
        // Freeing restores the speeds to 16.5 walk and 27.68 run.
        Assert.Equal(16.5f, Get<float>(player, "walkSpeed"));
        Assert.Equal(27.68f, Get<float>(player, "runSpeed"));

        Host.Release(KeyCode.W);
        // Leaving and re-entering at once does not re-catch, because the trap is on cooldown;
        // after 3 s away it catches again.
        Teleport(0f);
        Teleport(3f);
        Assert.False(trap.isTrapped);
        Teleport(0f);
        Host.Run(3f);
        Teleport(3f);
        Assert.True(trap.isTrapped);
    }

    [Fact]
    public void H6_CameraMechanicBeepsAlertsPerCooldownAndPausesAfterTouch()
    {
        var baldi = Spawn<BaldiScript>("Baldi", b => b.transform.position = new Vector3(30f, 1f, 30f));
        // With maxDetectionRange 0 the neighbour cannot spot the player itself, so any destination
        // it gets here comes from the camera's alert.
        var neighbor = Spawn<Neighbor_AI>("Neighbor", n => { n.transform.position = new Vector3(-30f, 1f, 30f); n.maxDetectionRange = 0f; });
        var cam = Spawn<HN_CameraMechanic>("SecurityCamera", c =>
        {
            c.transform.position = new Vector3(0f, 3f, 5f);
            c.audDetectPlayer = Sound(c.gameObject, 0.3f);
            c.baldi = baldi;
            c.neighbor = neighbor;
            c.playerGameObject = player.gameObject;
        }, typeof(BoxCollider));
        // The beep clip is 0.3 s long, so each beep is a short isPlaying pulse that Edges counts
        // once.
        Func<bool> beeping = () => cam.audDetectPlayer.isPlaying;
        Vector3 Heard(Component npc) => npc.GetComponent<NavMeshAgent>().destination;

        // Three beeps in 3 s, and both NPCs are sent to where the player stood.
        Assert.Equal(3, Edges(beeping, 3f));
        Vector3 first = player.transform.position;
        Assert.Equal(first, Heard(baldi));
        Assert.Equal(first, Heard(neighbor));

        // The alert is on cooldown: right after the move to z −2, Baldi still has the old spot,
        // and 2.1 s later both NPCs have the new one.
        Teleport(-2f);
        Assert.Equal(first, Heard(baldi));
        Host.Run(2.1f);
        Assert.Equal(player.transform.position, Heard(baldi));
        Assert.Equal(player.transform.position, Heard(neighbor));

        // A box dropped onto the camera: no beeps and no alerts for 6.5 s, then beeps again.
        Vector3 second = player.transform.position;
        Teleport(2f);
        Box("Ball", new Vector3(0f, 3.8f, 5f), Vector3.one * 0.5f).AddComponent<Rigidbody>();
        // The box falls from y 3.8 onto the camera at y 3. No beep follows for 6.3 s, then one
        // comes within the next 1.2 s, so beeping resumes 6.3–7.5 s after the drop.
        Assert.Equal(0, Edges(beeping, 6.3f));
        // second was taken before the move to z 2, so Baldi still aiming there shows that no alert
        // followed the move.
        Assert.Equal(second, Heard(baldi));
        Assert.Equal(1, Edges(beeping, 1.2f));
    }

    [Fact]
    public void H7_HideMechanicsHideACrouchingPlayerInRangeAndLogTheZone()
    {
        var spot = Spawn<HN_Hide_Mechanic>("Closet", h => { h.transform.position = new Vector3(0f, 1f, 3f); h.playerTarget = player.gameObject; });
        Spawn<HN_HideMechanic>("ClosetZone", h =>
        {
            h.transform.position = new Vector3(0f, 1f, 3f);
            h.GetComponent<BoxCollider>().isTrigger = true;
            h.playerTarget = player.gameObject;
        }, typeof(BoxCollider));

        // Crouching at z −5, 8 away from the closet at z 3, does not hide the player.
        Teleport(-5f);
        Host.Press(KeyCode.LeftControl);
        Host.Frame(2);
        Assert.False(spot.playerHiding);
        // A 0.5 s crouched walk forward brings the player in range, and the hiding then holds.
        Host.Press(KeyCode.W);
        Host.Run(0.5f);
        Host.Release(KeyCode.W);
        Host.Frame(2);
        Assert.True(spot.playerHiding);
        Assert.Contains("Player is hidden", Host.Log);

        Host.Release(KeyCode.LeftControl);
        Host.Frame(2);
        Assert.False(spot.playerHiding);
        Assert.Contains("Player is unhidden", Host.Log);

        Teleport(3f);
        Assert.Contains("Player entered the zone.", Host.Log);
        Teleport(20f);
        // Counted over the log of the whole test, not only since the last teleport.
        Assert.Equal(2, Host.Log.FindAll(l => l == "Player left the zone.").Count);
    }

    [Fact]
    public void H8_RifleMechanicShootsSpendsAmmoReloadsAndSlowsTheNeighbor()
    {
        var neighbor = Spawn<Neighbor_AI>("Neighbor", n =>
        {
            // A 4 × 4 collider 20 ahead at eye height, so a shot along the camera's forward line
            // hits it.
            n.transform.position = new Vector3(0f, 1.5f, 20f);
            n.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 1f);
            n.maxDetectionRange = 0f;
        }, typeof(BoxCollider));
        var indicator = new GameObject("ReloadIndicator");
        var gun = new GameObject("GunArray");
        gun.transform.SetParent(hand.transform);
        var rifle = Spawn<HN_RifleMechanic>("Rifle", r =>
        {
            r.neighborAI = neighbor;
            r.GunArray = gun.transform;
            r.reloadIndicator = indicator;
            r.RifleSound = Sound(r.gameObject, 1f);
            r.Aud_Shoot = r.RifleSound.clip;
        });
        // pickupScript is set after Spawn. The first Mouse0 picks the item up without firing, as
        // Ammo is still 2 afterwards.
        rifle.pickupScript = Item("RifleItem", new Vector3(0f, 1.5f, 2f));
        Host.Frame();
        Key(KeyCode.Mouse0);
        Host.Frame();
        Assert.Equal(2, rifle.Ammo);

        Key(KeyCode.Mouse0);
        Assert.Equal(1, rifle.Ammo);
        Assert.Contains("Hit: Neighbor", Host.Log);
        Assert.True(rifle.RifleSound.isPlaying && gun.GetComponentInChildren<Light>() != null);
        // A hit scales all three speeds by 0.98: 20.75 → 20.335, 22.37 → 21.9226 and 25.6 →
        // 25.088, compared to 3 decimal places.
        Assert.Equal(20.75f * 0.98f, neighbor.patrolSpeed, 3);
        Assert.Equal(22.37f * 0.98f, neighbor.awarenessSpeed, 3);
        Assert.Equal(25.6f * 0.98f, neighbor.chaseSpeed, 3);

        // Two more clicks take Ammo from 1 to 0 and show the reload indicator, yet the patrol
        // speed keeps a single 0.98 factor, not 0.98 × 0.98.
        Key(KeyCode.Mouse0);
        Key(KeyCode.Mouse0);
        Assert.Equal(0, rifle.Ammo);
        Assert.True(indicator.activeSelf);
        Assert.Equal(20.75f * 0.98f, neighbor.patrolSpeed, 3);

        // By 0.6 s the reload is done: 2 rounds, indicator off, the Light removed, and all three
        // speeds back at their base values.
        Host.Run(0.6f);
        Assert.Equal(2, rifle.Ammo);
        Assert.False(indicator.activeSelf);
        Assert.Null(gun.GetComponentInChildren<Light>());
        Assert.Equal(20.75f, neighbor.patrolSpeed);
        Assert.Equal(22.37f, neighbor.awarenessSpeed);
        Assert.Equal(25.6f, neighbor.chaseSpeed);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), Camera.main.transform.localPosition); // back at rest after overlapping shakes
    }
}
