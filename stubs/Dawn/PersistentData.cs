// Stand-in for DawnLib (an outside library no registry here serves): the open save's data, kept
// in memory, with groups stored under a key of their parent.
using System;
using System.Collections.Generic;

namespace Dawn {
    public static class DawnLib {
        private static PersistentDataContainer currentContract;

        public static PersistentDataContainer GetCurrentContract() => currentContract;

        /// <summary>
        /// The host's part: opens a save, or closes it with null.
        /// </summary>
        public static void SetCurrentContract(PersistentDataContainer contract) {
            currentContract = contract;
        }
    }

    /// <summary>
    /// Each change is written out at once, or, inside edit contexts, once when the outermost closes;
    /// Saves counts the writes.
    /// </summary>
    public class PersistentDataContainer {
        private readonly Dictionary<NamespacedKey, object> values = new();
        private int openEdits;
        private bool changed;

        public int Count => values.Count;

        public int Saves { get; private set; }

        public bool TryGet<T>(NamespacedKey key, out T value) {
            bool found = values.TryGetValue(key, out object stored) && stored is T;
            value = found ? (T)stored : default;
            return found;
        }

        public void Set<T>(NamespacedKey key, T value) {
            values[key] = value;
            Changed();
        }

        public void Remove(NamespacedKey key) {
            if (values.Remove(key)) {
                Changed();
            }
        }

        public virtual IDisposable CreateEditContext() {
            openEdits++;
            return new EditContext(this);
        }

        internal virtual void Changed() {
            changed = true;
            if (openEdits == 0) {
                Write();
            }
        }

        private void Write() {
            if (changed) {
                changed = false;
                Saves++;
            }
        }

        private sealed class EditContext(PersistentDataContainer container) : IDisposable {
            private bool closed;

            public void Dispose() {
                if (!closed && --container.openEdits == 0) {
                    container.Write();
                }

                closed = true;
            }
        }
    }

    /// <summary>
    /// A group of values stored under a key of its parent; its changes are its parent's.
    /// </summary>
    public class ChildPersistentDataContainer(PersistentDataContainer parent) : PersistentDataContainer {
        public override IDisposable CreateEditContext() => parent.CreateEditContext();

        internal override void Changed() {
            parent.Changed();
        }
    }
}
