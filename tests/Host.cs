using System;
using System.Collections.Generic;
using System.IO;
using Dawn;
using GameNetcodeStuff;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvmeRen.Tests;

/// <summary>
/// The host's part, once for the whole run, as the example does it: the mod loader adds the
/// plug-in, then the game starts a Netcode host, opens a save and starts a round with a local player.
/// </summary>
internal static class Host {
    internal static readonly StringWriter Output = new();
    internal static readonly NetworkManager Network;
    internal static readonly GameNetworkManager Game;
    internal static readonly StartOfRound Round;
    internal static readonly PlayerControllerB Player;

    static Host() {
        Console.SetOut(Output);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        Network.SetSingleton();
        Network.StartHost();
        DawnLib.SetCurrentContract(new PersistentDataContainer());
        GameObject game = new("Game");
        Game = game.AddComponent<GameNetworkManager>();
        Round = game.AddComponent<StartOfRound>();
        Player = new GameObject("Player").AddComponent<PlayerControllerB>();
        Player.playerCollider = Player.gameObject.AddComponent<BoxCollider>();
        Player.playerBodyAnimator = Player.gameObject.AddComponent<Animator>();
        Player.playersManager = Round;
        Game.localPlayerController = Player;
        Round.Start();
    }

    internal static void Load() {
    }

    /// <summary>
    /// What the plug-in wrote to the console while the action ran.
    /// </summary>
    internal static string Logged(Action action) {
        int start = Output.GetStringBuilder().Length;
        action();
        return Output.GetStringBuilder().ToString(start, Output.GetStringBuilder().Length - start);
    }

    internal static void Steps(int count, float deltaTime = 0.25f) {
        for (int i = 0; i < count; i++) {
            Engine.Step(deltaTime);
        }
    }

    /// <summary>
    /// Runs the action with a client of the host as the current NetworkManager.
    /// </summary>
    internal static void AsClient(Action<NetworkManager> action) {
        NetworkManager client = Make<NetworkManager>("client");
        client.StartClient();
        client.SetSingleton();
        try {
            action(client);
        } finally {
            Network.SetSingleton();
            client.Shutdown();
        }
    }

    internal const string ServerMessage = "LordaVex.Lib.SollaLia.Server";
    internal const string ClientMessage = "LordaVex.Lib.SollaLia.Client";

    /// <summary>
    /// Plays the far peer: sends a SollaLia message as the plug-in on another peer would.
    /// </summary>
    internal static void SendRaw(NetworkManager from, string message, ulong to, string key, string data) {
        using FastBufferWriter writer = new(64, Allocator.Temp);
        writer.WriteValueSafe(key);
        writer.WriteValueSafe(data);
        from.CustomMessagingManager.SendNamedMessage(message, to, writer);
    }

    /// <summary>
    /// Plays the far peer: records the SollaLia messages that reach it.
    /// </summary>
    internal static void Record(NetworkManager peer, string message, List<string> heard) {
        peer.CustomMessagingManager.RegisterNamedMessageHandler(message, (sender, reader) => {
            reader.ReadValueSafe(out string key);
            reader.ReadValueSafe(out string data);
            heard.Add($"{sender} {key} {data}");
        });
    }

    internal static NamespacedKey Key(string key) => NamespacedKey.From("tests", key);

    internal static T Make<T>(string name = "object") where T : Component => new GameObject(name).AddComponent<T>();
}
