/*
 * Checks the EvmeRen.Tools helpers over Unity parts, run on the stub engine with the Host harness:
 * audio playback, coroutine handles and delays, placing and dropping grabbable items, a trigger
 * that reports only the local player, swapping a held item's player animator, spawning prefab
 * copies, and finding items by distance. Time in these tests moves only through Engine.Step and
 * Host.Steps, so the expected counts follow from how many frames each test steps. Objects made
 * here stay in the stub's static live list, so positions are spread apart to keep the searches of
 * different tests from meeting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EvmeRen.Tools;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace EvmeRen.Tests;

public class EngineToolsTests {
    public EngineToolsTests() => Host.Load();

    [Fact]
    public void AudioToolsPlayLoadSwapAndStop() {
        AudioSource source = Host.Make<AudioSource>();
        AudioClip clip = new();
        // A null clip is refused with false instead of throwing.
        Assert.False(AudioTools.PlayOneShot(source, null));
        Assert.True(AudioTools.PlayOneShot(source, clip));
        Assert.True(source.isPlaying);

        // Load and Unload report whether they changed the clip's load state. Unloading a fresh
        // clip and loading an already loaded one both give false.
        Assert.False(AudioTools.Unload(clip));
        Assert.True(AudioTools.Load(clip));
        Assert.False(AudioTools.Load(clip));
        Assert.True(AudioTools.Unload(clip));
        Assert.Equal(AudioDataLoadState.Unloaded, clip.loadState);

        source.Stop();
        AudioClip other = new();
        // With false, the new clip is set but left stopped; with true, it starts playing. A null
        // source gives false.
        Assert.True(AudioTools.SwapClip(source, other, false));
        Assert.Same(other, source.clip);
        Assert.False(source.isPlaying);
        Assert.True(AudioTools.SwapClip(source, clip, true));
        Assert.True(source.isPlaying);
        Assert.False(AudioTools.SwapClip(null, clip, true));

        // zeroVolume also sets the volume to 0 along with stopping.
        Assert.True(AudioTools.Stop(source, zeroVolume: true));
        Assert.Equal((false, 0f), (source.isPlaying, source.volume));
        AudioSource second = Host.Make<AudioSource>();
        AudioSource destroyed = Host.Make<AudioSource>();
        Object.Destroy(destroyed);
        // StopMany skips the null and destroyed sources and counts the two live ones, even though
        // source was already stopped. Without zeroVolume, second keeps its volume of 1.
        Assert.Equal(2, AudioTools.StopMany(false, source, null, destroyed, second));
        Assert.Equal(1f, second.volume);
    }

    [Fact]
    public void CoroutineToolsKeepOneJobPerHandleAndWaitFramesAndSeconds() {
        MonoBehaviour owner = Host.Make<MonoBehaviour>();
        int runs = 0;
        IEnumerator Job() {
            while (true) {
                runs++;
                yield return null;
            }
        }

        // The handle is passed by ref so the tool can keep the running coroutine in it and clear
        // it on stop. Start refuses while a handle is stored.
        Coroutine? handle = null;
        Assert.True(CoroutineTools.Start(owner, ref handle, Job()));
        Assert.False(CoroutineTools.Start(owner, ref handle, Job()));
        // runs is 2 after one step: the job ran up to its first yield when started, then once more
        // in the frame.
        Engine.Step();
        Assert.Equal(2, runs);
        // Stop clears the handle, a second Stop has nothing to stop, and the next step runs
        // nothing.
        Assert.True(CoroutineTools.Stop(owner, ref handle));
        Assert.Null(handle);
        Assert.False(CoroutineTools.Stop(owner, ref handle));
        Engine.Step();
        Assert.Equal(2, runs);
        // Restart stops any stored job before starting the new one. The count 5 is the 2 from
        // before, plus one immediate run per restart, plus one frame; a second live job would make
        // it 6.
        Assert.True(CoroutineTools.Restart(owner, ref handle, Job()));
        Assert.True(CoroutineTools.Restart(owner, ref handle, Job()));
        Engine.Step();
        Assert.Equal(5, runs);
        CoroutineTools.Stop(owner, ref handle);

        // NextFrame runs its action on the next step, not at once. The one-second delay has not
        // fired after the 0.25-second step and two more, but has after three further steps.
        bool nextFrame = false;
        bool delayed = false;
        CoroutineTools.NextFrame(owner, () => nextFrame = true);
        CoroutineTools.Delay(owner, 1f, () => delayed = true);
        Assert.False(nextFrame);
        Engine.Step(0.25f);
        Assert.True(nextFrame);
        Host.Steps(2);
        Assert.False(delayed);
        Host.Steps(3);
        Assert.True(delayed);
    }

    [Fact]
    public void PlaceLandsTheItemInItsParentAndDropFromStartsAFall() {
        GrabbableObject item = Host.Make<GrabbableObject>();
        Transform root = new GameObject("root").transform;
        // The root sits at x 10, so positions the item stores relative to it are world positions
        // minus (10, 0, 0).
        root.position = new Vector3(10, 0, 0);
        item.parentObject = root;
        item.originalScale = new Vector3(2, 2, 2);

        // Place clears parentObject, parents the item under root and restores originalScale. World
        // (11, 1, 0) becomes target (1, 1, 0), the fall starts 0.0001 higher, and the fall is
        // marked finished.
        Assert.True(GrabbablePlacement.Place(item, root, new Vector3(11, 1, 0), Quaternion.identity));
        Assert.True(item.parentObject == null);
        Assert.Same(root, item.transform.parent);
        Assert.Equal(new Vector3(2, 2, 2), item.transform.localScale);
        // These checks use Vector3 ==, which is approximate, because Assert.Equal would call the
        // exact Equals and fail on float rounding in the subtraction.
        Assert.True(item.targetFloorPosition == new Vector3(1, 1, 0));
        Assert.True(item.startFallingPosition == new Vector3(1, 1.0001f, 0));
        Assert.Equal((1f, true, true), (item.fallTime, item.hasHitGround, item.reachedFloorTarget));

        // DropFrom turns both points into root-relative ones, (10, 5, 0) to (0, 5, 0) and (10, 0,
        // 0) to zero, and resets the fall state so the drop plays out.
        Assert.True(GrabbablePlacement.DropFrom(item, new Vector3(10, 5, 0), new Vector3(10, 0, 0)));
        Assert.True(item.startFallingPosition == new Vector3(0, 5, 0));
        Assert.True(item.targetFloorPosition == Vector3.zero);
        Assert.Equal((0f, false, false), (item.fallTime, item.hasHitGround, item.reachedFloorTarget));
        Assert.False(GrabbablePlacement.Place(null, root, Vector3.zero, Quaternion.identity));
        Assert.False(GrabbablePlacement.DropFrom(null, Vector3.zero, Vector3.zero));
    }

    [Fact]
    public void ArmedTriggerReportsOnlyTheLocalPlayer() {
        BoxCollider area = Host.Make<BoxCollider>("area");
        area.transform.position = new Vector3(100, 0, 0);
        area.size = new Vector3(4, 4, 4);
        // Arm makes the collider a trigger and adds a rigidbody that is neither kinematic nor
        // affected by gravity and has position and rotation frozen. Arming the same collider again
        // returns the same trigger, and a null collider gives null.
        LocalPlayerTrigger trigger = LocalPlayerTrigger.Arm(area)!;
        Rigidbody body = area.GetComponent<Rigidbody>();
        Assert.True(area.isTrigger);
        Assert.Equal((false, false, RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation), (body.isKinematic, body.useGravity, body.constraints));
        Assert.Same(trigger, LocalPlayerTrigger.Arm(area));
        Assert.Null(LocalPlayerTrigger.Arm(null));

        List<string> heard = [];
        trigger.Entered += _ => heard.Add("entered");
        trigger.Stayed += _ => heard.Add("stayed");
        trigger.Exited += _ => heard.Add("exited");
        // A stranger collider overlapping the area raises no event, since only the local player's
        // collider counts.
        Host.Make<BoxCollider>("stranger").transform.position = new Vector3(100, 0, 0);
        Engine.Step();
        Assert.Empty(heard);

        Assert.True(LocalPlayerCollider.Matches(Host.Player.playerCollider));
        Assert.False(LocalPlayerCollider.Matches(null));
        // Moving the player into the area makes the trigger report it inside. Toggling enabled
        // makes the player count as entering again, and moving away ends with exited.
        Host.Player.transform.position = new Vector3(100, 0, 0);
        Host.Steps(2);
        Assert.True(trigger.PlayerInside);
        trigger.enabled = false;
        trigger.enabled = true;
        Engine.Step();
        Host.Player.transform.position = Vector3.zero;
        Engine.Step();
        Assert.Equal(["entered", "stayed", "entered", "stayed", "exited"], heard);
        // The area is destroyed so it leaves the stub's live list and cannot catch the player in
        // other tests.
        Object.Destroy(area.gameObject);
    }

    /// <summary>
    /// Wraps the base class's swap and restore calls so the test can invoke them directly.
    /// </summary>
    private class HeldItem : PlayerAnimatorReplacement {
        public bool Swap() => SwapHeldPlayerAnimator();

        public void Restore() => RestoreHeldPlayerAnimator();
    }

    /// <summary>
    /// Builds an item held by player, with the private playerAnimator field set by reflection to
    /// the given local and remote controllers.
    /// </summary>
    private static HeldItem Holding(PlayerControllerB player, RuntimeAnimatorController local, RuntimeAnimatorController remote) {
        HeldItem item = Host.Make<HeldItem>();
        PlayerAnimatorSwap swap = new() { localAnimator = local, remoteAnimator = remote };
        typeof(PlayerAnimatorReplacement).GetField("playerAnimator", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(item, swap);
        item.playerHeldBy = player;
        return item;
    }

    [Fact]
    public void HeldItemSwapsItsHoldersAnimatorKeepingTheStateAndRestoresIt() {
        // All the controllers carry these layer names; the broken case below lacks EmotesNoArms
        // and is refused.
        string[] layers = ["UpperBodyEmotes", "EmotesNoArms", "HoldingItemsRightHand", "HoldingItemsBothHands", "SpecialAnimations"];
        RuntimeAnimatorController local = new(layers), remote = new(layers), localGame = new(layers), otherGame = new(layers);
        Host.Round.localClientAnimatorController = localGame;
        Host.Round.otherClientsAnimatorController = otherGame;
        Animator animator = Host.Player.playerBodyAnimator;
        animator.runtimeAnimatorController = localGame;
        // The animator is put in the Walk state at 0.4 with two bools set, so the test can check
        // they survive the swap and a failed swap.
        animator.Play(Animator.StringToHash("Walk"), 0, 0.4f);
        animator.SetBool(Animator.StringToHash("Walking"), true);
        animator.SetBool(Animator.StringToHash("crouching"), true);

        // Held by the local player, the swap uses the local controller and keeps the state and
        // parameters. Restore puts back the game's local controller.
        HeldItem item = Holding(Host.Player, local, remote);
        Assert.True(item.Swap());
        Assert.Same(local, animator.runtimeAnimatorController);
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        Assert.Equal((Animator.StringToHash("Walk"), 0.4f), (state.fullPathHash, state.normalizedTime));
        Assert.True(animator.GetBool(Animator.StringToHash("Walking")) && animator.GetBool(Animator.StringToHash("crouching")));
        item.Restore();
        Assert.Same(localGame, animator.runtimeAnimatorController);
        Assert.True(animator.GetBool(Animator.StringToHash("Walking")));

        // Held by another player, the swap uses the remote controller. If something else changes
        // the controller meanwhile, Restore leaves that change in place.
        PlayerControllerB other = Host.Make<PlayerControllerB>("other player");
        other.playerBodyAnimator = other.gameObject.AddComponent<Animator>();
        other.playersManager = Host.Round;
        other.playerBodyAnimator.runtimeAnimatorController = otherGame;
        HeldItem otherItem = Holding(other, local, remote);
        Assert.True(otherItem.Swap());
        Assert.Same(remote, other.playerBodyAnimator.runtimeAnimatorController);
        RuntimeAnimatorController changedBySomeoneElse = new(layers);
        other.playerBodyAnimator.runtimeAnimatorController = changedBySomeoneElse;
        otherItem.Restore();
        Assert.Same(changedBySomeoneElse, other.playerBodyAnimator.runtimeAnimatorController);

        // A controller missing a needed layer is logged and refused, and the holder's controller,
        // state and bools stay as they were.
        HeldItem broken = Holding(Host.Player, new RuntimeAnimatorController("UpperBodyEmotes"), remote);
        Assert.Contains("layer EmotesNoArms is missing", Host.Logged(() => Assert.False(broken.Swap())));
        Assert.Same(localGame, animator.runtimeAnimatorController);
        state = animator.GetCurrentAnimatorStateInfo(0);
        Assert.Equal((Animator.StringToHash("Walk"), 0.4f), (state.fullPathHash, state.normalizedTime));
        Assert.True(animator.GetBool(Animator.StringToHash("Walking")) && animator.GetBool(Animator.StringToHash("crouching")));
    }

    [Fact]
    public void PrefabSpawnsCopyGrabbablesAndLeaveNothingBehindOnFailure() {
        GameObject prefab = new("prefab");
        prefab.AddComponent<GrabbableObject>();
        prefab.AddComponent<NetworkObject>();
        Transform parent = new GameObject("parent").transform;
        // The copy is a new object that holds both the grabbable and its NetworkObject at the
        // given position. The overload taking a parent places the copy under it.
        Assert.True(PrefabSpawns.Grabbable(new Item { spawnPrefab = prefab }, new Vector3(1, 2, 3), Quaternion.identity, out GrabbableObject grabbable, out NetworkObject networkObject));
        Assert.NotSame(prefab, grabbable.gameObject);
        Assert.Same(grabbable.gameObject, networkObject.gameObject);
        Assert.True(grabbable.transform.position == new Vector3(1, 2, 3));
        Assert.True(PrefabSpawns.Grabbable(prefab, Vector3.zero, Quaternion.identity, out grabbable, out _, parent));
        Assert.Same(parent, grabbable.transform.parent);

        // A prefab without a NetworkObject fails. The grabbable count afterwards equals the count
        // before, so the partial copy is destroyed, and both out values end up null.
        GameObject plain = new("plain");
        plain.AddComponent<GrabbableObject>();
        int before = Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None).Length;
        Assert.False(PrefabSpawns.Grabbable(plain, Vector3.zero, Quaternion.identity, out grabbable, out networkObject));
        Assert.Equal(before, Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None).Length);
        Assert.True(grabbable == null && networkObject == null);
        // A null item, or an item without a spawn prefab, also gives false.
        Assert.False(PrefabSpawns.Grabbable((Item)null!, Vector3.zero, Quaternion.identity, out _, out _));
        Assert.False(PrefabSpawns.Grabbable(new Item(), Vector3.zero, Quaternion.identity, out _, out _));

        AudioSource source = Host.Make<AudioSource>();
        source.volume = 0.3f;
        // Component copies the object that holds the source and returns the matching copied
        // component, with field values such as volume carried over.
        AudioSource copy = PrefabSpawns.Component(source, Vector3.zero, Quaternion.identity);
        Assert.NotSame(source, copy);
        Assert.Equal(0.3f, copy.volume);
        Assert.NotNull(PrefabSpawns.GameObject(prefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>());
        Assert.Null(PrefabSpawns.Component<AudioSource>(null!, Vector3.zero, Quaternion.identity));
        Assert.Null(PrefabSpawns.GameObject(null!, Vector3.zero, Quaternion.identity));
    }

    [Fact]
    public void FindItemsLeavesOutInactiveItemsAndPicksTheNearestInsideTheRadius() {
        GrabbableObject Item(float z) {
            GrabbableObject item = Host.Make<GrabbableObject>();
            item.transform.position = new Vector3(0, 50, z);
            return item;
        }

        // Items sit at y 50 along z, so distances from the center are their z values. destroyed
        // and inactive are the nearest but must be skipped.
        GrabbableObject near = Item(1), far = Item(2.5f), onEdge = Item(3), inactive = Item(0.5f), destroyed = Item(0.2f);
        inactive.gameObject.SetActive(false);
        // The unusual scrap value makes the filter match only near among all items alive in the
        // stub.
        near.scrapValue = 7331;
        List<GrabbableObject> active = FindItems.Active();
        Assert.Contains(near, active);
        Assert.DoesNotContain(inactive, active);
        Assert.Equal([near], FindItems.Active(item => item.scrapValue == 7331));

        Vector3 center = new(0, 50, 0);
        Object.Destroy(destroyed);
        // onEdge lies exactly at radius 3 and is not returned even as the only candidate, so an
        // item must be strictly inside the radius.
        Assert.Same(near, FindItems.ClosestTo(center, 3f));
        Assert.Same(far, FindItems.ClosestTo(center, 3f, item => item != near));
        Assert.Same(far, FindItems.ClosestTo(center, 3f, [destroyed, onEdge, far]));
        Assert.Null(FindItems.ClosestTo(center, 3f, [onEdge]));
    }
}
