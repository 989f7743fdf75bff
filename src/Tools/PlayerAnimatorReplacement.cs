/*
 * Base for grabbable items that swap the holding player's animator to a serialized replacement,
 * each instance keeping its own PlayerAnimatorTools so its restore undoes only its own swap.
 */
using UnityEngine;

namespace EvmeRen.Tools;

public abstract class PlayerAnimatorReplacement : GrabbableObject
{
    [Header("Player Animator")]
    [SerializeField]
    private PlayerAnimatorSwap playerAnimator = new();

    private readonly PlayerAnimatorTools playerAnimatorTools = new();

    protected bool SwapHeldPlayerAnimator()
    {
        return playerAnimatorTools.SwapHeld(playerHeldBy, playerAnimator);
    }

    protected void RestoreHeldPlayerAnimator()
    {
        playerAnimatorTools.Restore();
    }
}
