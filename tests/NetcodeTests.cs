/*
 * Exercises the plug-in's networking helpers on the shared host from Host. SollaLia sends keyed
 * messages over two named Netcode messages, and NetworkRefs.WhenReady runs callbacks once a
 * network object spawns. The first test plays the far peer with a raw client NetworkManager,
 * sending and recording on the server and client message names, and checks which registered
 * handlers run. At the end it hands the singleton back to the host and restarts the round, since
 * later tests share that state.
 */
using System.Collections.Generic;
using Dawn;
using EvmeRen.Tools;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace EvmeRen.Tests;

public class NetcodeTests {
    /// <summary>
    /// Host.Load has an empty body; calling it makes the Host static constructor run, so the
    /// plug-in, host and round exist before any test body.
    /// </summary>
    public NetcodeTests() => Host.Load();

    [Fact]
    public void SollaLiaCarriesKeyedMessagesBetweenServerAndClients() {
        Host.Round.Start();
        Host.Round.OnLocalDisconnect();
        // The round was just disconnected, so this Start must set SollaLia up again and log that
        // it is ready.
        Assert.Contains("SollaLia messages ready", Host.Logged(Host.Round.Start));
        NetworkManager client = Host.Make<NetworkManager>("client");
        Assert.True(client.StartClient());
        List<string> farPeer = [];
        Host.Record(client, Host.ClientMessage, farPeer);

        List<string> heard = [];
        NamespacedKey key = Host.Key("chat");
        SollaLiaMessageHandler first = (sender, data) => heard.Add($"first {sender} {data}");
        SollaLiaMessageHandler second = (sender, data) => heard.Add($"second {sender} {data}");
        SollaLiaMessageHandler onClient = (sender, data) => heard.Add($"client {sender} {data}");
        SollaLia.AddServerHandler(key, first);
        SollaLia.AddServerHandler(key, second);
        // The repeat registration of first is ignored: the message below runs first and second
        // once each, and the later RemoveServerHandler drops first entirely.
        SollaLia.AddServerHandler(key, first);
        SollaLia.AddClientHandler(key, onClient);
        try {
            // The client sends to the server id with the key's text form, tests:chat, and server
            // handlers get the client's LocalClientId as sender.
            Host.SendRaw(client, Host.ServerMessage, NetworkManager.ServerClientId, key.ToString(), "hi");
            Assert.Equal([$"first {client.LocalClientId} hi", $"second {client.LocalClientId} hi"], heard);
            SollaLia.RemoveServerHandler(key, first);
            Assert.True(SollaLia.SendToServer(key, "self"));
            // A key with no handler still sends and returns true, and adds nothing to heard.
            Assert.True(SollaLia.SendToServer(Host.Key("nobody"), "lost"));
            Assert.True(SollaLia.SendToClients(key, "all"));
            // The host's own client handler hears the broadcast with sender 0, while farPeer hears
            // both the broadcast and this direct message.
            Assert.True(SollaLia.SendToClient(key, client.LocalClientId, "you"));
            Assert.Equal(["second 0 self", "client 0 all"], heard[2..]);
            Assert.Equal(["0 tests:chat all", "0 tests:chat you"], farPeer);

            client.SetSingleton();
            // With the client as the current NetworkManager, sends to clients return false.
            Assert.False(SollaLia.SendToClients(key, "no"));
            Assert.False(SollaLia.SendToClient(key, NetworkManager.ServerClientId, "no"));
            Host.Network.SetSingleton();
            Host.Round.Start();
            Host.Round.OnLocalDisconnect();
            Host.SendRaw(client, Host.ServerMessage, NetworkManager.ServerClientId, key.ToString(), "after disconnect");
            // Disconnecting removed the server handlers, so the late message adds nothing to the
            // four entries already heard.
            Assert.Equal(4, heard.Count);
        } finally {
            SollaLia.RemoveServerHandler(key, second);
            SollaLia.RemoveClientHandler(key, onClient);
            Host.Network.SetSingleton();
            client.Shutdown();
            Host.Round.Start();
        }
    }

    [Fact]
    public void WhenReadyRunsOnceTheObjectIsSpawnedAfterTheFramesAsked() {
        // doomed is destroyed before the target spawns, so its wait must never call back.
        MonoBehaviour owner = Host.Make<MonoBehaviour>(), doomed = Host.Make<MonoBehaviour>();
        NetworkObject target = Host.Make<NetworkObject>("target"), late = Host.Make<NetworkObject>("late");
        target.gameObject.AddComponent<AudioSource>();
        List<string> calls = [];
        NetworkRefs.WhenReady(owner, target.NetworkObjectId, _ => calls.Add("id after 2 frames"), frames: 2);
        NetworkRefs.WhenReady<AudioSource>(owner, target.NetworkObjectId, _ => calls.Add("id component"));
        NetworkRefs.WhenReady(owner, new NetworkObjectReference(target), _ => calls.Add("reference"));
        NetworkRefs.WhenReady<AudioSource>(owner, target, _ => calls.Add("reference component"));
        NetworkRefs.WhenReady<Rigidbody>(owner, target.NetworkObjectId, _ => calls.Add("missing component"));
        NetworkRefs.WhenReady<Rigidbody>(owner, target, _ => calls.Add("missing component"));
        NetworkRefs.WhenReady(doomed, target.NetworkObjectId, _ => calls.Add("destroyed owner"));
        // Five steps of 0.25 seconds pass 1.25 seconds, beyond the one-second limit, so both waits
        // on late expire before it spawns.
        NetworkRefs.WhenReady(owner, late.NetworkObjectId, _ => calls.Add("timed out"), seconds: 1f);
        NetworkRefs.WhenReady(owner, new NetworkObjectReference(late), _ => calls.Add("timed out"), seconds: 1f);
        Host.Steps(5);
        Assert.Empty(calls);

        Object.Destroy(doomed);
        target.Spawn();
        late.Spawn();
        Engine.Step();
        // One step after spawning, the waits with no frame count run in the order they were added;
        // the Rigidbody waits never run because the target has none.
        Assert.Equal(["id component", "reference", "reference component"], calls);
        Host.Steps(2);
        Assert.Equal(["id component", "reference", "reference component", "id after 2 frames"], calls);
        Host.Steps(2);
        // No callback runs a second time.
        Assert.Equal(4, calls.Count);
    }
}
