/*
 * Static event hub where each internal method raises one public event with the current
 * StartOfRound, or with no argument for the save event. Subscribers attach to the public events,
 * and the internal raisers are the only way to fire them from outside the class.
 */
using System;

namespace EvmeRen;

public class RoundEvents {
    /// <summary>
    /// Private constructor so the class is used only through its static members.
    /// </summary>
    private RoundEvents() { }
    
    public static event Action<StartOfRound>? OnRoundStart;
    public static event Action<StartOfRound>? OnRoundEnd;
    public static event Action<StartOfRound>? OnShipLeft;
    public static event Action<StartOfRound>? OnShipReadyToLand;
    public static event Action<StartOfRound>? OnShipItemsLoaded;
    public static event Action<StartOfRound>? OnShipUnlockablesSynced;
    public static event Action<StartOfRound>? OnPlayersLoadedReset;
    public static event Action<StartOfRound>? OnLocalDisconnect;
    public static event Action<StartOfRound>? OnDestroy;
    private static event Action? gameSaved;

    /// <summary>
    /// Subscriptions are forwarded to the private gameSaved event, so existing handlers still fire
    /// through GameSaved while callers get an obsolescence warning.
    /// </summary>
    [Obsolete("Save persistent data when it changes instead")]
    public static event Action? OnGameSaved {
        add => gameSaved += value;
        remove => gameSaved -= value;
    }

    internal static void RoundStart(StartOfRound startOfRound) {
        // The null-conditional invoke makes raising with no subscribers a no-op; a handler that
        // throws stops later handlers and propagates to the caller.
        OnRoundStart?.Invoke(startOfRound);
    }

    internal static void RoundEnd(StartOfRound startOfRound) {
        OnRoundEnd?.Invoke(startOfRound);
    }

    internal static void ShipLeft(StartOfRound startOfRound) {
        OnShipLeft?.Invoke(startOfRound);
    }

    internal static void ShipReadyToLand(StartOfRound startOfRound) {
        OnShipReadyToLand?.Invoke(startOfRound);
    }

    internal static void ShipItemsLoaded(StartOfRound startOfRound) {
        OnShipItemsLoaded?.Invoke(startOfRound);
    }

    internal static void ShipUnlockablesSynced(StartOfRound startOfRound) {
        OnShipUnlockablesSynced?.Invoke(startOfRound);
    }

    internal static void PlayersLoadedReset(StartOfRound startOfRound) {
        OnPlayersLoadedReset?.Invoke(startOfRound);
    }

    internal static void Disconnect(StartOfRound startOfRound) {
        OnLocalDisconnect?.Invoke(startOfRound);
    }

    internal static void Destroy(StartOfRound startOfRound) {
        OnDestroy?.Invoke(startOfRound);
    }

    internal static void GameSaved() {
        gameSaved?.Invoke();
    }
}
