// The host's part and no more: loads the plug-in as the mod loader does, then plays one round
// through the patched game methods as the game does, printing what the plug-in raises.
using System;
using Dawn;
using EvmeRen;
using EvmeRen.Tools;
using Unity.Netcode;
using UnityEngine;

// The plug-in is added before anything else, so whatever it does on being added is in place before
// the round methods below are called.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// As the singleton started as host, this manager becomes client 0 with IsServer set. A second
// StartHost in the same process would return false.
NetworkManager network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
network.SetSingleton();
network.StartHost();
// Opens an empty save, so the OnCollectData handler below counts 0 values until something sets
// one.
DawnLib.SetCurrentContract(new PersistentDataContainer());
GameObject game = new("Game");
GameNetworkManager gameNetworkManager = game.AddComponent<GameNetworkManager>();
StartOfRound round = game.AddComponent<StartOfRound>();

// Each call attaches one printing handler to the event its lambda names, and the printed line
// gives the event and the round object's GameObject name.
void Heard(string name, Action<Action<StartOfRound>> subscribe) {
    subscribe(startOfRound => Console.WriteLine($"heard {name} from {startOfRound.gameObject.name}"));
}

Heard("OnRoundStart", handler => RoundEvents.OnRoundStart += handler);
Heard("OnRoundEnd", handler => RoundEvents.OnRoundEnd += handler);
Heard("OnShipLeft", handler => RoundEvents.OnShipLeft += handler);
Heard("OnShipReadyToLand", handler => RoundEvents.OnShipReadyToLand += handler);
Heard("OnShipItemsLoaded", handler => RoundEvents.OnShipItemsLoaded += handler);
Heard("OnShipUnlockablesSynced", handler => RoundEvents.OnShipUnlockablesSynced += handler);
Heard("OnPlayersLoadedReset", handler => RoundEvents.OnPlayersLoadedReset += handler);
Heard("OnLocalDisconnect", handler => RoundEvents.OnLocalDisconnect += handler);
Heard("OnDestroy", handler => RoundEvents.OnDestroy += handler);
#pragma warning disable CS0618
// CS0618 is the warning for using an obsolete member. It is silenced only around this
// subscription.
RoundEvents.OnGameSaved += () => Console.WriteLine("heard OnGameSaved");
#pragma warning restore CS0618
DawnSaveEvents.OnCollectData += contract => Console.WriteLine($"collecting save data into a save of {contract.Count} values");

round.Start();
round.LoadShipGrabbableItems();
round.SyncShipUnlockablesClientRpc();
round.ResetPlayersLoadedValueClientRpc();
// One frame runs between loading and the ship leaving, sending Update and then LateUpdate to
// active components.
Engine.Step();
round.ShipHasLeft();
round.SetShipReadyToLand();
round.EndOfGameClientRpc();
gameNetworkManager.SaveGame();
gameNetworkManager.SaveItemsInShip();
round.OnLocalDisconnect();
// Shutting down as host removes every peer from the in-process network, and only then is the game
// object destroyed.
network.Shutdown();
UnityEngine.Object.Destroy(game);
