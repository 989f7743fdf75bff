using System;
using System.Collections.Generic;
using Dawn;
using Unity.Collections;
using Unity.Netcode;

namespace EvmeRen.Tools;

public static class SollaLia
{
    /// <summary>
    /// These names must be the same on every peer, or messages sent under them find no receiver.
    /// </summary>
    private const string ServerMessageName = "LordaVex.Lib.SollaLia.Server";
    private const string ClientMessageName = "LordaVex.Lib.SollaLia.Client";
    /// <summary>
    /// Handlers are looked up by the key's string form with ordinal comparison, so the key text
    /// sent must match exactly.
    /// </summary>
    private static readonly Dictionary<string, List<SollaLiaMessageHandler>> ServerHandlers = new(StringComparer.Ordinal);
    private static readonly Dictionary<string, List<SollaLiaMessageHandler>> ClientHandlers = new(StringComparer.Ordinal);
    private static NetworkManager? messageManager;
    private static bool messagesReady;

    internal static void Init()
    {
        NetworkManager? manager = NetworkManager.Singleton;
        if (manager == null || manager.CustomMessagingManager == null)
        {
            return;
        }

        // Registering again with the same manager would be redundant, but a new NetworkManager
        // instance makes the old registration stale.
        if (messagesReady && messageManager == manager)
        {
            return;
        }

        // Shutdown runs before the new registration so handlers are removed from the previous
        // manager first.
        Shutdown();
        messageManager = manager;
        messagesReady = true;
        manager.CustomMessagingManager.RegisterNamedMessageHandler(ServerMessageName, ServerMessageReceived);
        manager.CustomMessagingManager.RegisterNamedMessageHandler(ClientMessageName, ClientMessageReceived);
        Log.Info("SollaLia messages ready");
    }

    internal static void Shutdown()
    {
        // Even when there is nothing to unregister, the state is reset so the next Init registers
        // again.
        if (!messagesReady || messageManager == null || messageManager.CustomMessagingManager == null)
        {
            messageManager = null;
            messagesReady = false;
            return;
        }

        messageManager.CustomMessagingManager.UnregisterNamedMessageHandler(ServerMessageName);
        messageManager.CustomMessagingManager.UnregisterNamedMessageHandler(ClientMessageName);
        messageManager = null;
        messagesReady = false;
        Log.Info("SollaLia messages stopped");
    }

    /// <summary>
    /// Registers a server-side handler for messages received from clients.
    /// Handlers for the same key are kept in registration order.
    /// Registering the same delegate for the same key again is ignored.
    /// </summary>
    public static void AddServerHandler(NamespacedKey key, SollaLiaMessageHandler handler)
    {
        Add(ServerHandlers, key, handler);
    }

    /// <summary>
    /// Registers a client-side handler for messages received from the server.
    /// Handlers for the same key are kept in registration order.
    /// Registering the same delegate for the same key again is ignored.
    /// </summary>
    public static void AddClientHandler(NamespacedKey key, SollaLiaMessageHandler handler)
    {
        Add(ClientHandlers, key, handler);
    }

    /// <summary>
    /// Removes one previously registered server-side handler.
    /// </summary>
    public static void RemoveServerHandler(NamespacedKey key, SollaLiaMessageHandler handler)
    {
        Remove(ServerHandlers, key, handler);
    }

    /// <summary>
    /// Removes one previously registered client-side handler.
    /// </summary>
    public static void RemoveClientHandler(NamespacedKey key, SollaLiaMessageHandler handler)
    {
        Remove(ClientHandlers, key, handler);
    }

    /// <summary>
    /// Sends a routed message from a connected client to the host/server.
    /// This never sends directly to another client. All client-to-client
    /// communication goes through the host.
    ///
    /// Routing format:
    ///     NamespacedKey key, string data
    ///
    /// Keep one NamespacedKey for one purpose. If two messages need different
    /// shapes, use different keys instead of overloading the same key.
    /// </summary>
    public static bool SendToServer(NamespacedKey key, string data)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        Init();
        // Init may have returned without setting messageManager, so the current singleton is used
        // as a fallback.
        NetworkManager? manager = messageManager != null ? messageManager : NetworkManager.Singleton;
        if (manager == null || !manager.IsListening || manager.CustomMessagingManager == null)
        {
            return false;
        }

        using FastBufferWriter writer = CreateWriter(key, data);
        // Fragmented, sequenced, reliable delivery lets a payload larger than one packet arrive
        // whole and in order.
        manager.CustomMessagingManager.SendNamedMessage(ServerMessageName, NetworkManager.ServerClientId, writer, NetworkDelivery.ReliableFragmentedSequenced);
        return true;
    }

    /// <summary>
    /// Sends a routed message from the host/server to every connected client.
    ///
    /// Routing format:
    ///     NamespacedKey key, string data
    ///
    /// Only the server can use this. A client calling it gets false.
    /// </summary>
    public static bool SendToClients(NamespacedKey key, string data)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        Init();
        NetworkManager? manager = messageManager != null ? messageManager : NetworkManager.Singleton;
        if (manager == null || !manager.IsListening || !manager.IsServer || manager.CustomMessagingManager == null)
        {
            return false;
        }

        using FastBufferWriter writer = CreateWriter(key, data);
        manager.CustomMessagingManager.SendNamedMessageToAll(ClientMessageName, writer, NetworkDelivery.ReliableFragmentedSequenced);
        return true;
    }

    /// <summary>
    /// Sends a routed message from the host/server to one connected client.
    /// This is server-to-client only; client-to-client traffic still goes
    /// through the host receiving it first.
    ///
    /// Routing format:
    ///     NamespacedKey key, string data
    ///
    /// Only the server can use this. A client calling it gets false.
    /// </summary>
    public static bool SendToClient(NamespacedKey key, ulong clientId, string data)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        Init();
        NetworkManager? manager = messageManager != null ? messageManager : NetworkManager.Singleton;
        if (manager == null || !manager.IsListening || !manager.IsServer || manager.CustomMessagingManager == null)
        {
            return false;
        }

        using FastBufferWriter writer = CreateWriter(key, data);
        manager.CustomMessagingManager.SendNamedMessage(ClientMessageName, clientId, writer, NetworkDelivery.ReliableFragmentedSequenced);
        return true;
    }

    private static bool Add(Dictionary<string, List<SollaLiaMessageHandler>> handlers, NamespacedKey key, SollaLiaMessageHandler handler)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        if (handler is null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        string keyText = key.ToString();
        if (!handlers.TryGetValue(keyText, out List<SollaLiaMessageHandler>? messageHandlers))
        {
            messageHandlers = [];
            handlers[keyText] = messageHandlers;
        }

        if (messageHandlers.Contains(handler))
        {
            return false;
        }

        messageHandlers.Add(handler);
        return true;
    }

    private static bool Remove(Dictionary<string, List<SollaLiaMessageHandler>> handlers, NamespacedKey key, SollaLiaMessageHandler handler)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        if (handler is null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        string keyText = key.ToString();
        if (!handlers.TryGetValue(keyText, out List<SollaLiaMessageHandler>? messageHandlers))
        {
            return false;
        }

        if (!messageHandlers.Remove(handler))
        {
            return false;
        }

        if (messageHandlers.Count == 0)
        {
            handlers.Remove(keyText);
        }

        return true;
    }

    private static FastBufferWriter CreateWriter(NamespacedKey key, string data)
    {
        string keyText = key.ToString();
        // Roughly 4 bytes per char plus 64 of headroom for the length prefixes. For a 20-char key
        // and 100-char data the size is 544. A maxSize of -1 lets the writer grow past that.
        int size = Math.Max(64, keyText.Length * 4 + data.Length * 4 + 64);
        // Temp allocation is only valid within the frame; callers dispose the writer after sending
        // with a using declaration.
        FastBufferWriter writer = new(size, Allocator.Temp, -1);
        writer.WriteValueSafe(keyText);
        writer.WriteValueSafe(data);
        return writer;
    }

    private static void ServerMessageReceived(ulong senderClientId, FastBufferReader reader)
    {
        MessageReceived(senderClientId, reader, ServerHandlers);
    }

    private static void ClientMessageReceived(ulong senderClientId, FastBufferReader reader)
    {
        MessageReceived(senderClientId, reader, ClientHandlers);
    }

    private static void MessageReceived(ulong senderClientId, FastBufferReader reader, Dictionary<string, List<SollaLiaMessageHandler>> handlers)
    {
        // The read order must match CreateWriter's write order: key text first, then data.
        reader.ReadValueSafe(out string keyText);
        reader.ReadValueSafe(out string data);

        if (!handlers.TryGetValue(keyText, out List<SollaLiaMessageHandler>? messageHandlers))
        {
            Log.Debug($"SollaLia ignored the message for {keyText} because no handler exists");
            return;
        }

        // Handlers are copied first so a handler may add or remove handlers during dispatch
        // without breaking the loop.
        SollaLiaMessageHandler[] handlersCopy = messageHandlers.ToArray();
        foreach (SollaLiaMessageHandler messageHandler in handlersCopy)
        {
            messageHandler(senderClientId, data);
        }
    }
}
