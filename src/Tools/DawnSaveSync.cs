/*
 * Keeps one string payload in step between the host's Dawn save contract and every client. On the
 * host, ship items loading starts a 1.25-second wait. After it, the saved text (or empty) goes to
 * acceptData, the state is re-read through saveData and sent to clients, and only then are saves
 * allowed. On a client, unlockable sync starts the same wait; data received before it ends is held
 * and applied when it ends, otherwise the client sends a request under a derived key and the host
 * answers with fresh saveData output. Disconnect and destroy reset all of this.
 */
using System;
using System.Collections;
using Dawn;
using Unity.Netcode;
using UnityEngine;

namespace EvmeRen.Tools;

public class DawnSaveSync {
    private const float DelaySeconds = 1.25f;
    private readonly NamespacedKey dataKey;
    private readonly NamespacedKey requestKey;
    /// <summary>
    /// Shared by all instances; the same WaitForSeconds object can be yielded repeatedly.
    /// </summary>
    private static readonly WaitForSeconds DelayWait = new(DelaySeconds);
    private readonly Func<string> saveData;
    private readonly Action<string> acceptData;
    private readonly bool saveOnGameSaved;

    private Coroutine? hostCoroutine;
    private Coroutine? clientCoroutine;
    private MonoBehaviour? hostOwner;
    private MonoBehaviour? clientOwner;
    private bool dataReceived;
    private bool listening;
    private string rawData = string.Empty;
    /// <summary>
    /// Starts true so saves work before any restore; it is false only while the host restore
    /// coroutine is pending.
    /// </summary>
    private bool HostRestoreFinished { get; set; } = true;
    /// <summary>
    /// Until the client wait ends, received data is buffered in rawData instead of being passed to
    /// acceptData.
    /// </summary>
    private bool ClientDelayFinished { get; set; }

    public static DawnSaveSync Bind(
        NamespacedKey dataKey,
        Func<string> saveData,
        Action<string> acceptData,
        bool saveOnGameSaved = true
    ) {
        DawnSaveSync sync = new(dataKey, saveData, acceptData, saveOnGameSaved);
        sync.Enable();
        return sync;
    }

    public DawnSaveSync(
        NamespacedKey dataKey,
        Func<string> saveData,
        Action<string> acceptData,
        bool saveOnGameSaved = true
    ) {
        this.dataKey = dataKey ?? throw new ArgumentNullException(nameof(dataKey));
        this.requestKey = RequestKey(dataKey);
        this.saveData = saveData ?? throw new ArgumentNullException(nameof(saveData));
        this.acceptData = acceptData ?? throw new ArgumentNullException(nameof(acceptData));
        this.saveOnGameSaved = saveOnGameSaved;
    }

    public void Enable() {
        // Guards against double subscription, which would run every handler twice.
        if (listening) {
            return;
        }

        listening = true;

        SollaLia.Init();
        SollaLia.AddClientHandler(dataKey, DataReceived);
        SollaLia.AddServerHandler(requestKey, RequestReceived);

        RoundEvents.OnShipItemsLoaded += ShipItemsLoaded;
        RoundEvents.OnShipUnlockablesSynced += ShipUnlockablesSynced;
        RoundEvents.OnLocalDisconnect += Clear;
        RoundEvents.OnDestroy += Clear;

        if (saveOnGameSaved) {
            DawnSaveEvents.OnCollectData += SaveAutomatic;
        }
    }

    public void Disable() {
        if (!listening) {
            return;
        }

        listening = false;

        SollaLia.RemoveClientHandler(dataKey, DataReceived);
        SollaLia.RemoveServerHandler(requestKey, RequestReceived);

        RoundEvents.OnShipItemsLoaded -= ShipItemsLoaded;
        RoundEvents.OnShipUnlockablesSynced -= ShipUnlockablesSynced;
        RoundEvents.OnLocalDisconnect -= Clear;
        RoundEvents.OnDestroy -= Clear;
        DawnSaveEvents.OnCollectData -= SaveAutomatic;

        Clear();
    }

    public bool Save() {
        return Save(saveData() ?? string.Empty);
    }

    public bool Save(string data) {
        if (data == null) {
            throw new ArgumentNullException(nameof(data));
        }

        // Refused while the host restore is pending, so state produced before the restore cannot
        // overwrite the stored text.
        if (!HostRestoreFinished) {
            return false;
        }

        if (!DawnSaveData.SaveText(dataKey, data)) {
            return false;
        }

        rawData = data;
        dataReceived = true;
        return true;
    }

    public bool SaveAndPublish() {
        if (!Save()) {
            return false;
        }

        // The text stays saved even when sending fails; a false result here means only the send
        // failed.
        if (!PublishRaw(rawData)) {
            Log.Warn($"Dawn save sync saved {dataKey} but could not send it");
            return false;
        }

        return true;
    }

    public bool Remove() {
        if (!HostRestoreFinished) {
            return false;
        }

        if (!DawnSaveData.Remove(dataKey)) {
            return false;
        }

        rawData = string.Empty;
        dataReceived = true;
        return true;
    }

    public bool Publish() {
        NetworkManager? networkManager = NetworkManager.Singleton;
        if (!HostRestoreFinished || networkManager == null || !networkManager.IsServer) {
            return false;
        }

        // Sends freshly generated data without writing it to the save contract.
        rawData = saveData() ?? string.Empty;
        dataReceived = true;

        return PublishRaw(rawData);
    }

    public bool Request() {
        NetworkManager? networkManager = NetworkManager.Singleton;
        if (networkManager == null || !networkManager.IsListening) {
            return false;
        }

        // Needs only a listening NetworkManager, not a client role; the payload is empty because
        // RequestReceived ignores it.
        return SollaLia.SendToServer(requestKey, string.Empty);
    }

    internal void Clear() {
        StopHostCoroutine();
        StopClientCoroutine();

        // Resets to the idle defaults, so saves are allowed again and incoming data is buffered
        // until the next client wait finishes.
        HostRestoreFinished = true;
        ClientDelayFinished = false;
        rawData = string.Empty;
        dataReceived = false;
    }

    private static NamespacedKey RequestKey(NamespacedKey key) {
        // Derives the request channel from the data key, e.g. key "scores" becomes
        // "scores_request" in the same namespace.
        return NamespacedKey.From(key.Namespace, key.Key + "_request");
    }
    
    private void SaveAutomatic(PersistentDataContainer contract) {
        // Writes straight into the contract because DawnSaveEvents.Collect already holds an edit
        // context around this call.
        if (!HostRestoreFinished) {
            return;
        }

        rawData = saveData() ?? string.Empty;
        contract.Set(dataKey, rawData);
        dataReceived = true;
    }

    private void ShipItemsLoaded(StartOfRound startOfRound) {
        NetworkManager? networkManager = NetworkManager.Singleton;
        if (networkManager == null || !networkManager.IsServer) {
            return;
        }

        // A repeated load cancels the pending restore, so the 1.25-second wait starts over.
        StopHostCoroutine();

        HostRestoreFinished = false;
        // The owner is kept because a coroutine must be stopped on the MonoBehaviour that started
        // it.
        hostOwner = startOfRound;
        hostCoroutine = startOfRound.StartCoroutine(HostRestoreAfterDelay());
    }

    private void ShipUnlockablesSynced(StartOfRound startOfRound) {
        NetworkManager? networkManager = NetworkManager.Singleton;
        // The host restores through its own path, so only non-server peers start the client wait;
        // with no NetworkManager this also proceeds.
        if (networkManager != null && networkManager.IsServer) {
            return;
        }

        StopClientCoroutine();

        ClientDelayFinished = false;
        clientOwner = startOfRound;
        clientCoroutine = startOfRound.StartCoroutine(ClientRestoreAfterDelay());
    }

    private void Clear(StartOfRound _) {
        Clear();
    }

    private void RequestReceived(ulong senderClientId, string _) {
        NetworkManager? networkManager = NetworkManager.Singleton;
        // Answers with the host's current saveData output, sent only to the requesting client.
        if (!HostRestoreFinished || networkManager == null || !networkManager.IsServer) {
            return;
        }

        rawData = saveData() ?? string.Empty;
        dataReceived = true;
        SollaLia.SendToClient(dataKey, senderClientId, rawData);
    }

    private void DataReceived(ulong _, string data) {
        NetworkManager? networkManager = NetworkManager.Singleton;
        // The server's state comes from the restore path, so data under this key is ignored there.
        if (networkManager != null && networkManager.IsServer) {
            return;
        }

        ReceiveData(data);
    }

    private void ReceiveData(string data) {
        rawData = data ?? string.Empty;
        dataReceived = true;

        NetworkManager? networkManager = NetworkManager.Singleton;
        // For example, data arriving 0.5 seconds into the client wait is only stored and is
        // applied when the wait ends; data arriving after the wait is applied at once.
        if (ClientDelayFinished && (networkManager == null || !networkManager.IsServer)) {
            acceptData(rawData);
        }
    }

    private IEnumerator HostRestoreAfterDelay() {
        yield return DelayWait;

        // A missing entry and a null value both restore as the empty string.
        bool found = DawnSaveData.ReadText(dataKey, out var savedData) && savedData != null;
        string restoredData = found ? savedData! : string.Empty;
        rawData = restoredData;
        dataReceived = true;

        acceptData(restoredData);

        // acceptData runs first so the published text reflects the restored state; saves open only
        // after the send.
        rawData = saveData() ?? string.Empty;
        PublishRaw(rawData);
        HostRestoreFinished = true;

        hostCoroutine = null;
        hostOwner = null;
    }

    private IEnumerator ClientRestoreAfterDelay() {
        yield return DelayWait;

        // Set before the check, so any data arriving from now on is applied directly by
        // ReceiveData.
        ClientDelayFinished = true;
        clientCoroutine = null;
        clientOwner = null;

        if (dataReceived) {
            acceptData(rawData);
            yield break;
        }

        // Nothing arrived during the wait, so the host is asked; any reply under the data key is
        // handled by DataReceived.
        Request();
    }

    private bool PublishRaw(string data) {
        NetworkManager? networkManager = NetworkManager.Singleton;
        return networkManager != null &&
               networkManager.IsServer &&
               SollaLia.SendToClients(dataKey, data);
    }

    private void StopHostCoroutine() {
        // Both fields are checked because the owner is needed to stop the coroutine; after a
        // natural finish both are already null.
        if (hostCoroutine == null || hostOwner == null) {
            return;
        }

        hostOwner.StopCoroutine(hostCoroutine);
        hostCoroutine = null;
        hostOwner = null;
    }

    private void StopClientCoroutine() {
        if (clientCoroutine == null || clientOwner == null) {
            return;
        }

        clientOwner.StopCoroutine(clientCoroutine);
        clientCoroutine = null;
        clientOwner = null;
    }
}
