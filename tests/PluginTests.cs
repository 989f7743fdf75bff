/*
 * Checks the plug-in's start-up on the shared host: which game methods carry its Harmony prefixes
 * and postfixes, the Debug Logs setting, the logger's line format, and that each RoundEvents event
 * fires with the round when its patched game method runs. Log output is read from Host.Output,
 * which the Host static constructor set as the console writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using Xunit;

namespace EvmeRen.Tests;

public class PluginTests {
    public PluginTests() => Host.Load();

    [Fact]
    public void LoadAppliesThePatchClassesBindsDebugLogsAndSaysSo() {
        (Type type, string method, int prefixes, int postfixes)[] targets = [
            (typeof(GameNetworkManager), "SaveGame", 0, 1),
            (typeof(GameNetworkManager), "SaveItemsInShip", 0, 1),
            (typeof(ShipBuildModeManager), "Update", 1, 1),
            (typeof(StartOfRound), "Start", 0, 1),
            (typeof(StartOfRound), "LateUpdate", 1, 1),
            (typeof(StartOfRound), "TeleportPlayerInShipIfOutOfRoomBounds", 1, 0),
            (typeof(StartOfRound), "OnDestroy", 0, 1),
            (typeof(AudioReverbTrigger), "ChangeAudioReverbForPlayer", 1, 1),
            (typeof(SoccerBallProp), "BeginKickBall", 1, 1),
            (typeof(PlayerControllerB), "DropHeldItem", 1, 1),
            (typeof(ElevatorAnimationEvents), "SetBodiesKinematic", 1, 0),
        ];
        foreach ((Type type, string method, int prefixes, int postfixes) in targets) {
            HarmonyLib.Patches info = Harmony.GetPatchInfo(AccessTools.Method(type, method));
            // Only patches owned by Plugin.modGUID are counted, so other owners on the same
            // methods, such as the tests.spy prefixes from ShipBoundsTests, don't change the
            // result; StartOfRound.LateUpdate, for example, needs exactly one prefix and one
            // postfix.
            Assert.Equal((prefixes, postfixes), (info.Prefixes.Count(patch => patch.owner == Plugin.modGUID), info.Postfixes.Count(patch => patch.owner == Plugin.modGUID)));
        }

        Assert.Equal(("Internal", "Debug Logs"), (ConfigManager.DebugLogs.Definition.Section, ConfigManager.DebugLogs.Definition.Key));
        // Binding a section and key that are already bound returns the existing entry, so this
        // reads the stored value, false, not the default true given here.
        Assert.False(Plugin.instance.Config.Bind("Internal", "Debug Logs", true, "").Value);
        // Host.Output keeps everything written since the run began, so the line logged when the
        // plug-in was created is still there.
        Assert.Contains("[Info   :LordaVex.Lib] EvmeRen loaded", Host.Output.ToString());
    }

    [Fact]
    public void DebugFollowsTheSettingAndEachLevelGoesOutAtItsOwn() {
        // While DebugLogs is false, Debug writes nothing at all.
        Assert.Equal("", Host.Logged(() => Log.Debug("hidden")));
        ConfigManager.DebugLogs.Value = true;
        try {
            Assert.Contains("[Debug  :LordaVex.Lib] shown", Host.Logged(() => Log.Debug("shown")));
        } finally {
            // Reset in finally so a failed assertion can't leave debug output on for the other
            // tests.
            ConfigManager.DebugLogs.Value = false;
        }

        Assert.Equal("", Host.Logged(() => Log.Debug("hidden again")));
        string logged = Host.Logged(() => {
            Log.Info("i");
            Log.Warn("w");
            Log.Error("e");
            Log.Fatal("f");
        });
        // Each line holds the level padded to seven characters and the source name; Warn appears
        // as Warning.
        Assert.Equal(["[Info   :LordaVex.Lib] i", "[Warning:LordaVex.Lib] w", "[Error  :LordaVex.Lib] e", "[Fatal  :LordaVex.Lib] f"], logged.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void EachRoundEventIsRaisedWithTheRoundWhenItsGameMethodRuns() {
        List<string> heard = [];
        (Action<Action<StartOfRound>> add, Action<Action<StartOfRound>> remove, Action run, string name)[] events = [
            (h => RoundEvents.OnRoundStart += h, h => RoundEvents.OnRoundStart -= h, Host.Round.Start, "start"),
            (h => RoundEvents.OnRoundEnd += h, h => RoundEvents.OnRoundEnd -= h, Host.Round.EndOfGameClientRpc, "end"),
            (h => RoundEvents.OnShipLeft += h, h => RoundEvents.OnShipLeft -= h, Host.Round.ShipHasLeft, "left"),
            (h => RoundEvents.OnShipReadyToLand += h, h => RoundEvents.OnShipReadyToLand -= h, Host.Round.SetShipReadyToLand, "ready"),
            (h => RoundEvents.OnShipItemsLoaded += h, h => RoundEvents.OnShipItemsLoaded -= h, Host.Round.LoadShipGrabbableItems, "items"),
            (h => RoundEvents.OnShipUnlockablesSynced += h, h => RoundEvents.OnShipUnlockablesSynced -= h, Host.Round.SyncShipUnlockablesClientRpc, "unlockables"),
            (h => RoundEvents.OnPlayersLoadedReset += h, h => RoundEvents.OnPlayersLoadedReset -= h, Host.Round.ResetPlayersLoadedValueClientRpc, "reset"),
            (h => RoundEvents.OnLocalDisconnect += h, h => RoundEvents.OnLocalDisconnect -= h, Host.Round.OnLocalDisconnect, "disconnect"),
            (h => RoundEvents.OnDestroy += h, h => RoundEvents.OnDestroy -= h, Host.Round.OnDestroy, "destroy"),
        ];
        foreach ((var add, var remove, Action run, string name) in events) {
            // The handler records another round if the event passes any round but Host.Round.
            Action<StartOfRound> handler = round => heard.Add(round == Host.Round ? name : "another round");
            add(handler);
            run();
            // Removing each handler right after its run keeps it from firing when later game
            // methods run, such as the Start at the end.
            remove(handler);
        }

        Action saved = () => heard.Add("saved");
        RoundEvents.OnGameSaved += saved;
        Host.Game.SaveGame();
        RoundEvents.OnGameSaved -= saved;
        // This Start restores the round after the disconnect and destroy runs, and with every
        // handler removed it must add nothing to heard.
        Host.Round.Start();
        // An event that is missing, raised twice or raised with the wrong round breaks this
        // ordered comparison.
        Assert.Equal(events.Select(e => e.name).Append("saved"), heard);
    }
}
