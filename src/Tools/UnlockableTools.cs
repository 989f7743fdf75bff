/*
 * Reports whether a Dawn-registered unlockable has been bought by scanning StartOfRound's
 * unlockables for the entry whose Dawn info key matches. The string overload parses the text into
 * a typed key and, on blank or unparseable text, logs a warning and returns false. Both overloads
 * throw on null and return false when there is no round, no list or no match.
 */
using System;
using Dawn;

namespace EvmeRen.Tools;

public static class UnlockableTools
{
    public static bool Bought(NamespacedKey<DawnUnlockableItemInfo> key)
    {
        if (key == null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        var instance = StartOfRound.Instance;
        if (instance == null)
        {
            return false;
        }

        var list = instance.unlockablesList;
        if (list == null)
        {
            return false;
        }

        var unlockables = list.unlockables;
        for (var i = 0; i < unlockables.Count; i++)
        {
            var unlockable = unlockables[i];
            if (unlockable == null)
            {
                continue;
            }

            var info = unlockable.GetDawnInfo();
            // The first entry whose key matches decides the result; later entries are never
            // checked.
            if (info != null && key.Equals(info.TypedKey))
            {
                return unlockable.hasBeenUnlockedByPlayer;
            }
        }

        return false;
    }

    public static bool Bought(string namespacedKey)
    {
        if (namespacedKey == null)
        {
            throw new ArgumentNullException(nameof(namespacedKey));
        }

        if (string.IsNullOrWhiteSpace(namespacedKey))
        {
            Log.Warn("Dawn unlockable could not be checked because the key text is empty");
            return false;
        }

        if (!NamespacedKey.TryParse(namespacedKey, out var key))
        {
            Log.Warn($"Dawn unlockable could not be checked because {namespacedKey} is not a valid key");
            return false;
        }

        return Bought(key.AsTyped<DawnUnlockableItemInfo>());
    }
}
