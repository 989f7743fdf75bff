// Stand-in for Unity Netcode (an outside library no registry here serves): named messages and the
// buffers that carry them, delivered at once to the handler of each target in this process.
using System;
using System.Collections.Generic;
using System.IO;

namespace Unity.Collections {
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
}

namespace Unity.Netcode {
    using Unity.Collections;

    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    public class CustomMessagingManager {
        private readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new();
        private readonly NetworkManager owner;

        internal CustomMessagingManager(NetworkManager owner) {
            this.owner = owner;
        }

        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) {
            handlers[name] = callback;
        }

        public void UnregisterNamedMessageHandler(string name) {
            handlers.Remove(name);
        }

        /// <summary>
        /// An id that is not connected, or a target without the handler, drops the message.
        /// </summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced) {
            if (owner.IsListening) {
                NetworkManager.Peer(clientId)?.CustomMessagingManager.Receive(messageName, owner.LocalClientId, messageStream.ToArray());
            }
        }

        /// <summary>
        /// From the server to every connected peer, the host itself included.
        /// </summary>
        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced) {
            foreach (NetworkManager peer in NetworkManager.Peers()) {
                peer.CustomMessagingManager.Receive(messageName, owner.LocalClientId, messageStream.ToArray());
            }
        }

        private void Receive(string messageName, ulong senderClientId, byte[] payload) {
            if (handlers.TryGetValue(messageName, out HandleNamedMessageDelegate handler)) {
                handler(senderClientId, new FastBufferReader(payload));
            }
        }
    }

    public sealed class FastBufferWriter : IDisposable {
        private readonly MemoryStream stream = new();
        private readonly BinaryWriter writer;

        /// <summary>
        /// The size, allocator and maxSize are ignored in this stub, so the buffer grows without
        /// limit; in Unity Netcode the writer starts with size bytes and a safe write that would
        /// pass maxSize fails.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1) {
            writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// oneByteChars is ignored here, and the string goes out in BinaryWriter's length-prefixed
        /// form rather than Netcode's own string layout.
        /// </summary>
        public void WriteValueSafe(string s, bool oneByteChars = false) {
            writer.Write(s);
        }

        public void Dispose() {
            writer.Dispose();
        }

        internal byte[] ToArray() {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public sealed class FastBufferReader {
        private readonly BinaryReader reader;

        internal FastBufferReader(byte[] payload) {
            reader = new BinaryReader(new MemoryStream(payload));
        }

        public void ReadValueSafe(out string s, bool oneByteChars = false) {
            s = reader.ReadString();
        }
    }
}
