/*
 * Swaps a player's Animator to a replacement controller and later back to the original. Across
 * each change it carries over the current base-layer state, its normalized time and the four
 * movement bools. One instance holds at most one active swap: the animator, the original and the
 * replacement are stored together, IsActive is set only after a successful swap, and Restore
 * clears them all. SwapHeld chooses local or remote controllers by whether the player is the local
 * one, and both public routes share the private Swap overload that checks the replacement's
 * layers.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace EvmeRen.Tools;

public class PlayerAnimatorTools
{
    private static readonly int SprintingHash = Animator.StringToHash("Sprinting");
    private static readonly int JumpingHash = Animator.StringToHash("Jumping");
    private static readonly int WalkingHash = Animator.StringToHash("Walking");
    private static readonly int CrouchingHash = Animator.StringToHash("crouching");
    /// <summary>
    /// Each name must resolve to a layer in the replacement controller, or the swap is undone.
    /// </summary>
    private static readonly string[] RequiredPlayerLayers =
    {
        "UpperBodyEmotes",
        "EmotesNoArms",
        "HoldingItemsRightHand",
        "HoldingItemsBothHands",
        "SpecialAnimations",
    };

    private Animator animator;
    private RuntimeAnimatorController originalAnimator;
    private RuntimeAnimatorController replacementAnimator;

    public bool IsActive { get; private set; }

    /// <summary>
    /// Returns true with no change while a swap is active, so a repeated call cannot overwrite the
    /// stored original. The original comes from the players manager's shared local or other-client
    /// controller, not from the animator's current one, so Restore returns that stock controller.
    /// </summary>
    public bool SwapHeld(PlayerControllerB player, PlayerAnimatorSwap replacement)
    {
        if (IsActive)
        {
            return true;
        }

        if (player == null || replacement == null)
        {
            return false;
        }

        var instance = GameNetworkManager.Instance;
        if (instance == null)
        {
            return false;
        }

        var isLocalPlayer = player == instance.localPlayerController;
        var replacementAnimator = isLocalPlayer ? replacement.localAnimator : replacement.remoteAnimator;
        var originalAnimator = isLocalPlayer
            ? player.playersManager.localClientAnimatorController
            : player.playersManager.otherClientsAnimatorController;
        return Swap(player.playerBodyAnimator, replacementAnimator, originalAnimator);
    }

    public bool Swap(Animator playerAnimator, RuntimeAnimatorController replacementAnimator)
    {
        // Takes the animator's current controller as the original. With a null animator the
        // original stays null, so the private overload returns false.
        RuntimeAnimatorController originalAnimator = null;
        if (playerAnimator != null)
        {
            originalAnimator = playerAnimator.runtimeAnimatorController;
        }

        return Swap(playerAnimator, replacementAnimator, originalAnimator);
    }

    private bool Swap(
        Animator playerAnimator,
        RuntimeAnimatorController replacementAnimator,
        RuntimeAnimatorController originalAnimator)
    {
        if (IsActive)
        {
            return true;
        }

        if (
            playerAnimator == null
            || replacementAnimator == null
            || originalAnimator == null
        )
        {
            return false;
        }

        this.animator = playerAnimator;
        this.originalAnimator = originalAnimator;
        this.replacementAnimator = replacementAnimator;

        // Rebind resets the animator's state and parameters, so the base-layer state and the bools
        // are read from the old controller before it is replaced.
        var state = playerAnimator.GetCurrentAnimatorStateInfo(0);
        var normalizedTime = state.normalizedTime;
        var crouching = playerAnimator.GetBool(CrouchingHash);
        var walking = playerAnimator.GetBool(WalkingHash);
        var jumping = playerAnimator.GetBool(JumpingHash);
        var sprinting = playerAnimator.GetBool(SprintingHash);

        playerAnimator.runtimeAnimatorController = replacementAnimator;
        // The replacement must carry every named layer the game drives; if one is missing the
        // original controller goes back with the saved state and bools, and all fields are
        // cleared so IsActive stays false.
        for (var i = 0; i < RequiredPlayerLayers.Length; i++)
        {
            if (playerAnimator.GetLayerIndex(RequiredPlayerLayers[i]) >= 0)
            {
                continue;
            }

            playerAnimator.runtimeAnimatorController = originalAnimator;
            playerAnimator.Rebind();
            playerAnimator.Play(state.fullPathHash, 0, normalizedTime);
            playerAnimator.SetBool(CrouchingHash, crouching);
            playerAnimator.SetBool(WalkingHash, walking);
            playerAnimator.SetBool(JumpingHash, jumping);
            playerAnimator.SetBool(SprintingHash, sprinting);
            playerAnimator.Update(0f);
            Log.Warn($"Player animator could not be changed because layer {RequiredPlayerLayers[i]} is missing");
            this.animator = null;
            this.originalAnimator = null;
            this.replacementAnimator = null;
            return false;
        }

        playerAnimator.Rebind();
        // Resumes the saved state by its full path hash on layer 0 at the same normalized time.
        // For example, a walk cycle 0.4 of the way through continues from 0.4, and Update(0f)
        // applies the pose and the bools at once.
        playerAnimator.Play(state.fullPathHash, 0, normalizedTime);
        playerAnimator.SetBool(CrouchingHash, crouching);
        playerAnimator.SetBool(WalkingHash, walking);
        playerAnimator.SetBool(JumpingHash, jumping);
        playerAnimator.SetBool(SprintingHash, sprinting);
        playerAnimator.Update(0f);
        IsActive = true;
        return true;
    }

    public void Restore()
    {
        // A second Restore, or one with no prior swap, does nothing.
        if (!IsActive)
        {
            return;
        }

        // The original goes back only while the animator still runs this replacement. If the
        // animator was destroyed or its controller was changed elsewhere, it is left untouched,
        // but the stored references are still cleared and IsActive becomes false.
        if (animator != null && animator.runtimeAnimatorController == replacementAnimator)
        {
            var state = animator.GetCurrentAnimatorStateInfo(0);
            var normalizedTime = state.normalizedTime;
            var crouching = animator.GetBool(CrouchingHash);
            var walking = animator.GetBool(WalkingHash);
            var jumping = animator.GetBool(JumpingHash);
            var sprinting = animator.GetBool(SprintingHash);

            animator.runtimeAnimatorController = originalAnimator;
            animator.Rebind();
            animator.Play(state.fullPathHash, 0, normalizedTime);
            animator.SetBool(CrouchingHash, crouching);
            animator.SetBool(WalkingHash, walking);
            animator.SetBool(JumpingHash, jumping);
            animator.SetBool(SprintingHash, sprinting);
            animator.Update(0f);
        }

        animator = null;
        originalAnimator = null;
        replacementAnimator = null;
        IsActive = false;
    }
}
