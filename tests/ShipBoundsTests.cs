/*
 * Tests extra colliders registered through ShipBoundsRegistry that count as part of the ship for
 * the game's own checks. While a patched game method runs, the plug-in puts an extra collider into
 * StartOfRound's shipBounds, shipInnerRoomBounds or both when that extra holds the point being
 * checked, and the game's fields are back to the real colliders after the call. A spy prefix
 * records the pair each method sees, and AssertGameBounds checks the fields afterwards. Each test
 * builds fresh colliders, and Dispose ends and restarts the round and destroys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dawn.Internal;
using EvmeRen.Tools;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace EvmeRen.Tests;

public class ShipBoundsTests : IDisposable {
    /// <summary>
    /// Static because the Harmony patch method Record is static; the case loop clears it before
    /// each call.
    /// </summary>
    private static readonly List<(Collider ship, Collider inner)> seen = [];
    /// <summary>
    /// Points along z: InShip is the centre of ship (size 10, so -205 to -195) and inner, InExtra
    /// the centre of extra (size 4, so -152 to -148), and Outside, at -100, lies in none of them.
    /// </summary>
    private static readonly Vector3 InExtra = new(0, 0, -150), Outside = new(0, 0, -100), InShip = new(0, 0, -200);
    private readonly List<GameObject> made = [];
    private readonly BoxCollider ship, inner, extra;

    /// <summary>
    /// A spy that runs after the plug-in's prefixes records the bounds each game method sees.
    /// </summary>
    static ShipBoundsTests() {
        Harmony spy = new("tests.spy");
        HarmonyMethod record = new(AccessTools.Method(typeof(ShipBoundsTests), nameof(Record))) { priority = Priority.Last };
        (Type, string)[] targets = [
            (typeof(GrabbableObject), "DiscardItem"), (typeof(StormyWeather), "PlayThunderEffects"), (typeof(AudioReverbTrigger), "ChangeAudioReverbForPlayer"),
            (typeof(BeltBagItem), "RemoveObjectFromBag"), (typeof(SoccerBallProp), "BeginKickBall"), (typeof(DeadBodyInfo), "LateUpdate"),
            (typeof(BaboonBirdAI), "DropHeldItemAndSync"), (typeof(GiantKiwiAI), "DropEgg"), (typeof(PlayerControllerB), "DiscardHeldObject"),
            (typeof(PlayerControllerB), "DropHeldItem"), (typeof(FlowerSnakeEnemy), "StopClingingOnLocalClient"), (typeof(ShipBuildModeManager), "Update"),
        ];
        foreach ((Type type, string method) in targets) {
            // The static constructor runs once per run, so each method gets one spy prefix; its
            // own Harmony id keeps it out of the plug-in owner counts in PluginTests.
            spy.Patch(AccessTools.Method(type, method), record);
        }
    }

    public ShipBoundsTests() {
        Host.Load();
        ship = Make<BoxCollider>(InShip);
        ship.size = new Vector3(10, 10, 10);
        inner = Make<BoxCollider>(InShip);
        inner.size = new Vector3(6, 6, 6);
        extra = Make<BoxCollider>(InExtra);
        extra.size = new Vector3(4, 4, 4);
        Host.Round.shipBounds = ship;
        Host.Round.shipInnerRoomBounds = inner;
        Host.Round.shipSpawnPosition = InShip;
        Host.Round.Start();
        // Registered after Round.Start, the same order the round-end test uses.
        ShipBoundsRegistry.Add(extra);
    }

    public void Dispose() {
        // Disconnecting empties the registry, as the round-end test shows, before the round
        // restarts for the next test.
        Host.Round.OnLocalDisconnect();
        Host.Round.Start();
        Host.Player.transform.position = Vector3.zero;
        made.ForEach(UnityEngine.Object.Destroy);
    }

    /// <summary>
    /// Reads through StartOfRound.Instance, so it sees whatever the plug-in's prefixes have put in
    /// the fields at the moment the game method runs.
    /// </summary>
    private static void Record() => seen.Add((StartOfRound.Instance.shipBounds, StartOfRound.Instance.shipInnerRoomBounds));

    private T Make<T>(Vector3 position) where T : Component {
        T component = Host.Make<T>(typeof(T).Name);
        component.transform.position = position;
        made.Add(component.gameObject);
        return component;
    }

    /// <summary>
    /// Every swap must be undone once the game method returns.
    /// </summary>
    private void AssertGameBounds() => Assert.Equal((ship, inner), (Host.Round.shipBounds, Host.Round.shipInnerRoomBounds));

    [Fact]
    public void ExtraColliderCountsAsInsideTheShipForTheGamesChecks() {
        Host.Player.transform.position = InExtra;
        Host.Round.LateUpdate();
        Assert.True(Host.Player.isInHangarShipRoom);
        AssertGameBounds();
        Host.Round.TeleportPlayerInShipIfOutOfRoomBounds();
        // The extra counts as inside, so the teleport leaves the player where they are.
        Assert.True(Host.Player.transform.position == InExtra);
        AssertGameBounds();

        GrabbableObject inExtra = Make<GrabbableObject>(InExtra), outside = Make<GrabbableObject>(Outside), inShip = Make<GrabbableObject>(InShip);
        (inExtra.scrapValue, outside.scrapValue, inShip.scrapValue, inShip.isInShipRoom) = (30, 5, 7, true);
        // 30 from the item in the extra plus 7 from the flagged item in the ship gives 37; the 5
        // outside is left out.
        Assert.Equal(37, Host.Round.GetValueOfAllScrap());
        Assert.False(outside.isInShipRoom);
        AssertGameBounds();

        Host.Player.transform.position = Outside;
        Host.Round.LateUpdate();
        Assert.False(Host.Player.isInHangarShipRoom);
        Host.Round.TeleportPlayerInShipIfOutOfRoomBounds();
        // Outside every bounds, the player is moved to shipSpawnPosition.
        Assert.True(Host.Player.transform.position == InShip);
        Host.Round.LateUpdate();
        Assert.True(Host.Player.isInHangarShipRoom);
    }

    [Fact]
    public void RegistryKeepsLiveExtrasUntilTheRoundEnds() {
        // A second Add of the same collider must still leave one copy in
        // ItemSaveDataHandler.Colliders.
        ShipBoundsRegistry.Add(extra);
        Assert.Single(ItemSaveDataHandler.Colliders, collider => collider == extra);
        Assert.True(ShipBoundsRegistry.Contains(InExtra) && ShipBoundsRegistry.Contains(InShip));
        Assert.False(ShipBoundsRegistry.Contains(Outside));
        ShipBoundsRegistry.Remove(extra);
        Assert.False(ShipBoundsRegistry.Contains(InExtra));

        BoxCollider doomed = Make<BoxCollider>(Outside);
        ShipBoundsRegistry.Add(doomed);
        Assert.True(ShipBoundsRegistry.Contains(Outside));
        UnityEngine.Object.Destroy(doomed);
        // A destroyed collider stops counting even though it was never removed.
        Assert.False(ShipBoundsRegistry.Contains(Outside));

        // Both disconnect and destroy must clear extras added after a Start.
        foreach (Action end in new Action[] { Host.Round.OnLocalDisconnect, Host.Round.OnDestroy }) {
            Host.Round.Start();
            ShipBoundsRegistry.Add(extra);
            end();
            Assert.False(ShipBoundsRegistry.Contains(InExtra));
        }
    }

    [Fact]
    public void SetBodiesKinematicMarksTheBodiesInAnExtraArea() {
        DeadBodyInfo Body(Vector3 at) {
            DeadBodyInfo body = Make<DeadBodyInfo>(Vector3.zero);
            // Only the sixth part is placed at the tested point; the rest sit at the origin,
            // outside every bounds, so that part alone decides.
            body.bodyParts = Enumerable.Range(0, 6).Select(part => Make<Rigidbody>(part == 5 ? at : Vector3.zero)).ToArray();
            return body;
        }

        DeadBodyInfo inExtra = Body(InExtra), outside = Body(Outside);
        Make<ElevatorAnimationEvents>(Vector3.zero).SetBodiesKinematic();
        Assert.Equal((true, false), (inExtra.isInShip, outside.isInShip));
    }

    [Fact]
    public void EachPrefixSwapsOnlyTheFieldsItsFlagsNameAndOnlyWhereAnExtraHoldsThePoint() {
        GrabbableObject held = Make<GrabbableObject>(InExtra), away = Make<GrabbableObject>(Outside);
        PlayerControllerB player = Host.Player;
        player.transform.position = InExtra;
        // Baboon and kiwi stand outside, so their cases depend on the item they drop: with no
        // heldScrap, or with DropEgg(true), no swap is expected.
        BaboonBirdAI baboon = Make<BaboonBirdAI>(Outside);
        GiantKiwiAI kiwi = Make<GiantKiwiAI>(Outside);
        kiwi.takeEggBackToNest = held;
        FlowerSnakeEnemy snake = Make<FlowerSnakeEnemy>(InExtra);
        (Collider, Collider) both = (extra, extra), shipOnly = (extra, inner), innerOnly = (ship, extra), none = (ship, inner);
        (Action call, (Collider, Collider) expected)[] cases = [
            (held.DiscardItem, innerOnly),
            (away.DiscardItem, none),
            (() => Make<StormyWeather>(Outside).PlayThunderEffects(InExtra), shipOnly),
            (() => Make<AudioReverbTrigger>(Outside).ChangeAudioReverbForPlayer(player), both),
            (Make<BeltBagItem>(InExtra).RemoveObjectFromBag, both),
            (Make<SoccerBallProp>(InExtra).BeginKickBall, both),
            (Make<DeadBodyInfo>(InExtra).LateUpdate, shipOnly),
            (baboon.DropHeldItemAndSync, none),
            (() => { baboon.heldScrap = held; baboon.DropHeldItemAndSync(); }, shipOnly),
            (() => kiwi.DropEgg(false), shipOnly),
            (() => kiwi.DropEgg(true), none),
            (() => { player.currentlyHeldObjectServer = held; player.DiscardHeldObject(false); }, shipOnly),
            (() => player.DiscardHeldObject(true), none),
            (() => player.DropHeldItem(held), shipOnly),
            (() => player.DropHeldItem(away, InExtra), shipOnly),
            (snake.StopClingingOnLocalClient, innerOnly),
            (() => { snake.clingingToPlayer = player; snake.transform.position = Outside; snake.StopClingingOnLocalClient(); }, innerOnly),
            (Make<ShipBuildModeManager>(Outside).Update, innerOnly),
        ];
        // Pairs are (shipBounds, shipInnerRoomBounds); shipOnly puts the extra only in the first
        // and innerOnly only in the second. Each call must reach the spy exactly once, and the
        // index in the comparison names the failing case.
        for (int i = 0; i < cases.Length; i++) {
            seen.Clear();
            cases[i].call();
            Assert.Equal((i, cases[i].expected), (i, seen.Single()));
            AssertGameBounds();
        }

        // After all the drops, the item in the extra is flagged as in the ship room and the one
        // outside is not.
        Assert.True(held.isInShipRoom);
        Assert.False(away.isInShipRoom);
    }
}
