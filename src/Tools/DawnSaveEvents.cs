/*
 * On the server, gathers save data from subscribers into the current Dawn contract. It runs
 * ShipBoundsRegistry.MarkItemsInsideExtras, then calls each OnCollectData handler in turn within
 * one edit context.
 */
using System;
using Dawn;
using Unity.Netcode;

namespace EvmeRen.Tools;

public static class DawnSaveEvents {
    public static event Action<PersistentDataContainer>? OnCollectData;

    internal static void Collect() {
        NetworkManager? networkManager = NetworkManager.Singleton;
        if (networkManager == null || !networkManager.IsServer) {
            return;
        }

        PersistentDataContainer? container = DawnLib.GetCurrentContract();
        if (container == null) {
            return;
        }

        // Runs before the subscriber check, so it happens even when there are no collectors.
        ShipBoundsRegistry.MarkItemsInsideExtras();

        Action<PersistentDataContainer>? handlers = OnCollectData;
        if (handlers == null) {
            return;
        }

        using (container.CreateEditContext()) {
            Delegate[] collectors = handlers.GetInvocationList();

            for (int i = 0; i < collectors.Length; i++) {
                // Each collector is called separately, so one that throws is logged and the rest
                // still run.
                try {
                    ((Action<PersistentDataContainer>)collectors[i])(container);
                } catch (Exception e) {
                    Log.Error($"Dawn save collector failed: {e}");
                }
            }
        }
    }
}
