/*
 * Exercises the EvmeRen wrappers over the Dawn and Dusk libraries through the Host harness: save
 * collection, keyed save data, save sync between host and client, reading and binding another
 * mod's config, deferred resource lookup, item lookup by Dawn key, and bought unlockables. xUnit
 * builds a new instance for each fact, so Host.Load in the constructor runs before every test.
 * Keys made with Host.Key carry the tests namespace, as the expected texts show. Tests that add
 * event handlers, clear the current contract or switch the network singleton put them back in
 * finally blocks, so later tests see the default setup.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using Dawn;
using Dusk;
using EvmeRen.Tools;
using Newtonsoft.Json.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace EvmeRen.Tests;

public class DawnTests {
    public DawnTests() => Host.Load();

    [Fact]
    public void SaveItemsInShipRunsEveryCollectorInOneEditOnTheServerOnly() {
        // The contract is the container the collectors are expected to receive. It is captured so
        // the finally block can restore it after the test sets the current contract to null.
        PersistentDataContainer contract = DawnLib.GetCurrentContract()!;
        List<string> ran = [];
        // This collector is subscribed first, so the test shows that one throwing collector is
        // logged and does not keep the collectors after it from running.
        Action<PersistentDataContainer> failing = _ => {
            ran.Add("failing");
            throw new InvalidOperationException("broken collector");
        };
        Action<PersistentDataContainer> collector = container => {
            ran.Add(container == contract ? "collector" : "another container");
            container.Set(Host.Key("first"), 1);
            container.Set(Host.Key("second"), 2);
        };
        DawnSaveEvents.OnCollectData += failing;
        DawnSaveEvents.OnCollectData += collector;
        try {
            // The test expects Saves to rise by exactly one, so both Set calls of the collector
            // must land in a single save rather than one save each.
            int saves = contract.Saves;
            // Host.Logged runs the save and yields the text logged during it, so the failing
            // collector's error line can be matched along with its level and source prefix.
            Assert.Contains("[Error  :LordaVex.Lib] Dawn save collector failed: System.InvalidOperationException: broken collector", Host.Logged(Host.Game.SaveItemsInShip));
            Assert.Equal(["failing", "collector"], ran);
            Assert.Equal(saves + 1, contract.Saves);

            // Neither a save run as a client nor one with no current contract may call the
            // collectors, so ran must still hold only the two entries from the first save.
            Host.AsClient(_ => Host.Game.SaveItemsInShip());
            DawnLib.SetCurrentContract(null);
            Host.Game.SaveItemsInShip();
            Assert.Equal(2, ran.Count);
        } finally {
            // The contract is restored and both handlers removed even when an assertion fails;
            // otherwise the static event and contract would carry over into other tests.
            DawnLib.SetCurrentContract(contract);
            DawnSaveEvents.OnCollectData -= failing;
            DawnSaveEvents.OnCollectData -= collector;
        }
    }

    [Fact]
    public void SaveDataRoundTripsValuesAndOnlyTheServerWrites() {
        // The group key names a nested container, and json and count are keys inside it; the other
        // three keys are used at the top level.
        NamespacedKey text = Host.Key("text"), number = Host.Key("number"), group = Host.Key("group"), json = Host.Key("json"), count = Host.Key("count");
        Assert.True(DawnSaveData.SaveText(text, "hello"));
        Assert.True(DawnSaveData.ReadText(text, out string? read) && read == "hello");
        Assert.True(DawnSaveData.Save(number, 42));
        Assert.True(DawnSaveData.Read(number, out int readNumber) && readNumber == 42);
        // A value stored as an int does not read back as a string. The typed read fails rather
        // than converting.
        Assert.False(DawnSaveData.Read(number, out string? _));
        // The two-key overloads address a value inside the group, creating the group on the first
        // save.
        Assert.True(DawnSaveData.SaveJson(group, json, new JObject { ["a"] = 1 }));
        Assert.True(DawnSaveData.Save(group, count, 3));
        Assert.True(DawnSaveData.ReadJson(group, json, out JObject? readJson) && (int)readJson!["a"]! == 1);
        Assert.True(DawnSaveData.Read(group, count, out int readCount) && readCount == 3);

        // Inside AsClient, reads still succeed but every save and removal returns false. The reads
        // after the block confirm the stored values were left as they were.
        Host.AsClient(client => {
            Assert.True(DawnSaveData.ReadText(text, out _));
            Assert.False(DawnSaveData.SaveText(text, "client"));
            Assert.False(DawnSaveData.Save(group, count, 4));
            Assert.False(DawnSaveData.Remove(number));
            Assert.False(DawnSaveData.Remove(group, count, true));
        });
        Assert.True(DawnSaveData.ReadText(text, out read) && read == "hello");
        Assert.True(DawnSaveData.Read(group, count, out readCount) && readCount == 3);

        // Removing the group's last two children leaves the group present but empty. Only
        // removeGroupWhenEmpty: true also drops the group itself, after which reads and removals
        // through it fail.
        Assert.True(DawnSaveData.Remove(group, count));
        Assert.True(DawnSaveData.Remove(group, json));
        Assert.True(DawnSaveData.Read(group, out ChildPersistentDataContainer? emptied) && emptied!.Count == 0);
        Assert.True(DawnSaveData.Save(group, count, 5));
        Assert.True(DawnSaveData.Remove(group, count, removeGroupWhenEmpty: true));
        Assert.False(DawnSaveData.Read(group, out ChildPersistentDataContainer? _));
        Assert.False(DawnSaveData.Remove(group, count));
        Assert.False(DawnSaveData.Read(group, count, out int _));
        // Top-level values are removed the same way, and a removed text no longer reads.
        Assert.True(DawnSaveData.Remove(text));
        Assert.False(DawnSaveData.ReadText(text, out _));
    }

    [Fact]
    public void SaveSyncRestoresOnTheHostAndDelaysOrRequestsOnAClient() {
        NamespacedKey key = Host.Key("sync");
        string value = "";
        List<string> accepted = [], farPeer = [];
        // The getter supplies the value for saving and for answering requests. The setter records
        // each accepted value and also stores it in value, so later saves send back what was last
        // accepted.
        DawnSaveSync sync = DawnSaveSync.Bind(key, () => value, data => accepted.Add(value = data));
        // The second manager plays the far peer. Messages it receives are recorded into farPeer as
        // sender id, message name and payload, as the expected strings show.
        NetworkManager client = Host.Make<NetworkManager>("sync client");
        client.StartClient();
        try {
            Host.Round.Start();
            Host.Record(client, Host.ClientMessage, farPeer);
            // The text is stored before the ship items load, so loading is what restores it.
            DawnSaveData.SaveText(key, "saved");
            Host.Round.LoadShipGrabbableItems();
            // Saving before the restore has happened is refused with false.
            Assert.False(sync.Save("too early"));
            // The restore is delayed: nothing is accepted after four steps, and the stored text is
            // applied after six and then pushed to the client from the server, id 0.
            Host.Steps(4);
            Assert.Empty(accepted);
            Host.Steps(2);
            Assert.Equal(["saved"], accepted);
            Assert.Equal(["0 tests:sync saved"], farPeer);
            // Once restored, Save writes at once. A later ship save collects through the getter,
            // and a sync_request sent from the client is answered with that collected value.
            Assert.True(sync.Save("now") && DawnSaveData.ReadText(key, out string? saved) && saved == "now");
            value = "collected";
            Host.Game.SaveItemsInShip();
            Assert.True(DawnSaveData.ReadText(key, out saved) && saved == "collected");
            Host.SendRaw(client, Host.ServerMessage, NetworkManager.ServerClientId, "tests:sync_request", "");
            Assert.Equal($"0 tests:sync collected", farPeer[^1]);

            // The client manager becomes the singleton, so the same binding now behaves as on a
            // client, and messages arriving at the host are recorded into requests.
            client.SetSingleton();
            Host.Round.Start();
            List<string> requests = [];
            Host.Record(Host.Network, Host.ServerMessage, requests);
            // A value pushed by the host after the unlockables sync is held back like the host
            // restore. accepted still has one entry at four steps and gets the push at six; after
            // that, a later push is accepted at once.
            Host.Round.SyncShipUnlockablesClientRpc();
            Host.SendRaw(Host.Network, Host.ClientMessage, client.LocalClientId, "tests:sync", "pushed");
            Host.Steps(4);
            Assert.Single(accepted);
            Host.Steps(2);
            Assert.Equal("pushed", accepted[^1]);
            Host.SendRaw(Host.Network, Host.ClientMessage, client.LocalClientId, "tests:sync", "later");
            Assert.Equal("later", accepted[^1]);
            // In a fresh round where nothing is pushed, the client sends one sync_request to the
            // host after six steps, carrying its own id and an empty payload.
            Host.Round.OnLocalDisconnect();
            Host.Round.Start();
            Host.Round.SyncShipUnlockablesClientRpc();
            Host.Steps(6);
            Assert.Equal([$"{client.LocalClientId} tests:sync_request "], requests);

            // Once disabled, the binding sends no more requests on a client. Back on the host, it
            // neither collects on save nor restores on load, so the stored text stays collected
            // and accepted keeps its three values.
            sync.Disable();
            Host.Round.SyncShipUnlockablesClientRpc();
            Host.Steps(6);
            Assert.Single(requests);
            Host.Network.SetSingleton();
            Host.Round.Start();
            value = "disabled";
            Host.Game.SaveItemsInShip();
            Host.Round.LoadShipGrabbableItems();
            Host.Steps(6);
            Assert.True(DawnSaveData.ReadText(key, out saved) && saved == "collected");
            Assert.Equal(3, accepted.Count);
        } finally {
            // Disable is repeated here so a failed assertion cannot leave the binding active. The
            // singleton and round are put back and the client is shut down for later tests.
            sync.Disable();
            Host.Network.SetSingleton();
            client.Shutdown();
            Host.Round.Start();
        }
    }

    [Fact]
    public void DuskConfigInjectorReadsAndBindsAnotherDuskModsSettings() {
        ConfigFile file = new();
        file.Bind("General", "Speed", 2.5f, "speed");
        // The test relies on constructing the DuskMod with this file to make its settings findable
        // under the tests.other GUID.
        new DuskMod(new BepInPlugin("tests.other", "Other", "1.0"), file);
        // The two-argument form finds the setting by key alone; the three-argument form also names
        // the section.
        Assert.Equal(2.5f, DuskConfigInjector.Read<float>("tests.other", "Speed"));
        Assert.Equal(2.5f, DuskConfigInjector.Read<float>("tests.other", "General", "Speed"));
        // Each bad lookup returns the type's default value and logs a warning instead of throwing.
        // A float setting read as int counts as the wrong type, not a conversion. Bind returns
        // null for an empty or unknown GUID.
        string logged = Host.Logged(() => {
            Assert.Equal(0f, DuskConfigInjector.Read<float>(" ", "Speed"));
            Assert.Equal(0f, DuskConfigInjector.Read<float>("tests.other", "Nope"));
            Assert.Equal(0, DuskConfigInjector.Read<int>("tests.other", "Speed"));
            Assert.Equal(0f, DuskConfigInjector.Read<float>("tests.other", " ", "Speed"));
            Assert.Equal(0f, DuskConfigInjector.Read<float>("tests.missing", "General", "Speed"));
            Assert.Equal(0f, DuskConfigInjector.Read<float>("tests.other", "General", "Nope"));
            Assert.Equal(0, DuskConfigInjector.Read<int>("tests.other", "General", "Speed"));
            Assert.Null(new DuskConfigInjector(" ").Bind("Extra", "Count", 1, ""));
            Assert.Null(new DuskConfigInjector(" ").Bind("Extra", "Level", 1, "", 0, 10));
            Assert.Null(new DuskConfigInjector("tests.missing").Bind("Extra", "Count", 1, ""));
        });
        // Each expected phrase matches one of the failing calls above, so a case that stops
        // warning is caught.
        foreach (string warning in new[] {
            "the mod GUID is empty", "setting Nope is missing", "setting Speed has the wrong value type", "the section is empty",
            "tests.missing is missing", "General/Nope is missing", "General/Speed has the wrong value type", "could not be made because the mod GUID is empty",
        }) {
            Assert.Contains(warning, logged);
        }

        DuskConfigInjector injector = new("tests.other");
        ConfigEntry<int> count = injector.Bind("Extra", "Count", 3, "count")!;
        // A value written through the returned entry is visible to Read, so both go through the
        // same setting.
        count.Value = 4;
        Assert.Equal(4, DuskConfigInjector.Read<int>("tests.other", "Extra", "Count"));
        // The key Level[1] reads back as Level1, so the brackets are dropped. The default 50 is
        // clamped into the range 0 to 10, giving 10, and assigning -5 gives 0.
        ConfigEntry<int> level = injector.Bind("Extra", "Level[1]", 50, "level", 0, 10)!;
        Assert.Equal(10, DuskConfigInjector.Read<int>("tests.other", "Extra", "Level1"));
        level.Value = -5;
        Assert.Equal(0, level.Value);
    }

    [Fact]
    public void FindResourceResolvesNowOrOnFreezeAndWarnsOnWhatIsMissing() {
        Registry<DawnItemInfo> registry = new();
        Item apple = new() { spawnPrefab = new GameObject("apple prefab") };
        DawnItemInfo info = new(Host.Key("apple").AsTyped<DawnItemInfo>(), apple);
        registry.Register(info);
        List<string> ran = [];
        // Callbacks registered before Freeze wait, so ran stays empty until the registry freezes.
        DawnFindResource.OnFreeze(registry, () => ran.Add("on freeze"));
        DawnFindResource.Add(registry, info.TypedKey, found => ran.Add(found == info ? "add" : "add another"));
        // This overload maps the found info to a value, here the spawn prefab, and passes that
        // value on, so ran gets the prefab's name.
        DawnFindResource.Add<DawnItemInfo, GameObject>(registry, info.TypedKey, found => apple.spawnPrefab, prefab => ran.Add(prefab.name));
        Assert.Empty(ran);
        registry.Freeze();
        // After freezing, OnFreeze runs its callback at once, which is why at once comes last in
        // ran.
        DawnFindResource.OnFreeze(registry, () => ran.Add("at once"));
        Assert.Equal(["on freeze", "add", "apple prefab", "at once"], ran);
        Assert.True(DawnFindResource.Resolve(registry, info.TypedKey, out DawnItemInfo? resolved) && resolved == info);

        // A destroyed GameObject compares equal to null through the stub's == operator, so Resolve
        // treats it the same as a missing value.
        GameObject gone = new("gone");
        UnityEngine.Object.Destroy(gone);
        string logged = Host.Logged(() => {
            Assert.False(DawnFindResource.Resolve(registry, Host.Key("pear").AsTyped<DawnItemInfo>(), out _));
            Assert.False(DawnFindResource.Resolve<DawnItemInfo, GameObject>(registry, info.TypedKey, _ => null!, "empty prefab", out _));
            Assert.False(DawnFindResource.Resolve(registry, info.TypedKey, _ => gone, "gone prefab", out _));
            // With no registry, Add only logs and never runs its callback, so ran stays at four.
            DawnFindResource.Add(null, info.TypedKey, _ => ran.Add("no registry"));
        });
        Assert.Contains("Dawn resource tests:pear is missing", logged);
        Assert.Contains("Dawn resource value for empty prefab is missing", logged);
        Assert.Contains("Dawn resource value for gone prefab is missing", logged);
        Assert.Contains("its registry is missing", logged);
        Assert.Equal(4, ran.Count);
    }

    [Fact]
    public void FindItemsMatchesItemsByTheirDawnKey() {
        NamespacedKey<DawnItemInfo> appleKey = Host.Key("apple item").AsTyped<DawnItemInfo>();
        Item apple = new(), pear = new();
        // Constructing the info is expected to link apple to appleKey; the object itself is not
        // kept.
        _ = new DawnItemInfo(appleKey, apple);
        // Items sit at y -50 along z, so their distances from (0, -50, 0) are just their z values.
        GrabbableObject Item(Item? properties, float z) {
            GrabbableObject item = Host.Make<GrabbableObject>();
            item.itemProperties = properties!;
            item.transform.position = new Vector3(0, -50, z);
            return item;
        }

        // other has no Dawn info and bare has null properties. Both lie nearer than near, so the
        // closest-item checks show they are skipped, not out of range.
        GrabbableObject near = Item(apple, 1), far = Item(apple, 2), other = Item(pear, 0.5f), bare = Item(null, 0.2f);
        Assert.Equal(appleKey, FindItems.DawnKey(near));
        Assert.Null(FindItems.DawnKey(other));
        Assert.True(FindItems.MatchesDawnKey(near, appleKey));
        Assert.False(FindItems.MatchesDawnKey(other, appleKey));
        Assert.Contains("item properties are empty", Host.Logged(() => Assert.False(FindItems.MatchesDawnKey(bare, appleKey))));
        // Only items with the key are listed, near then far in creation order. The filter overload
        // drops near as well.
        Assert.Equal([near, far], FindItems.Active(appleKey));
        Assert.Equal([far], FindItems.Active(appleKey, item => item != near));
        Assert.Same(near, FindItems.ClosestTo(appleKey, new Vector3(0, -50, 0), 5f));
        // With an explicit candidate list, only those items are searched, so far is chosen
        // although near is closer.
        Assert.Same(far, FindItems.ClosestTo(appleKey, new Vector3(0, -50, 0), 5f, [other, bare, far]));
    }

    [Fact]
    public void BoughtTellsWhetherTheUnlockableWithTheKeyWasBought() {
        UnlockableItem suit = new() { hasBeenUnlockedByPlayer = true }, horn = new();
        _ = new DawnUnlockableItemInfo(Host.Key("suit").AsTyped<DawnUnlockableItemInfo>(), suit);
        _ = new DawnUnlockableItemInfo(Host.Key("horn").AsTyped<DawnUnlockableItemInfo>(), horn);
        // The list starts with a null entry and an unlockable with no key, which the lookup has to
        // pass over.
        Host.Round.unlockablesList = new UnlockablesList { unlockables = [null!, new UnlockableItem(), horn, suit] };
        Assert.True(UnlockableTools.Bought(Host.Key("suit").AsTyped<DawnUnlockableItemInfo>()));
        Assert.False(UnlockableTools.Bought(Host.Key("horn").AsTyped<DawnUnlockableItemInfo>()));
        // The text overload parses namespaced key text. A well-formed key with no unlockable gives
        // false; empty text and text that is not a key are logged as well.
        Assert.True(UnlockableTools.Bought("tests:suit"));
        Assert.False(UnlockableTools.Bought("tests:horn"));
        Assert.False(UnlockableTools.Bought("tests:none"));
        string logged = Host.Logged(() => {
            Assert.False(UnlockableTools.Bought(" "));
            Assert.False(UnlockableTools.Bought("no key"));
        });
        Assert.Contains("the key text is empty", logged);
        Assert.Contains("no key is not a valid key", logged);
    }
}
