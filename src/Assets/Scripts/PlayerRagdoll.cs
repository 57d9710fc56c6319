/*
 * On a Mirror command that any client may send, turns off the player's animator and hands every
 * child rigidbody to physics, marking the player Ragdoll unless already dead. The animator and
 * PlayerMovement are fetched at wake, so the command needs Awake to have run.
 */
using Mirror;
using UnityEngine;

public class PlayerRagdoll : NetworkBehaviour
{
    #region Components

    private PlayerMovement _playerMovement;
    private Animator _anim;

    #endregion

    private void Awake()
    {
        _playerMovement = GetComponent<PlayerMovement>();
        _anim = GetComponentInChildren<Animator>();
    }

    [Command(requiresAuthority = false)]
    public void CmdEnableRagdoll()
    {
        _anim.enabled = false;
        foreach (Rigidbody ragdollRigidbody in GetComponentsInChildren<Rigidbody>())
        {
            ragdollRigidbody.isKinematic = false;
        }

        // A dead player stays dead.
        if (_playerMovement.CurrentState != PlayerMovement.PlayerState.Death)
        {
            _playerMovement.CurrentState = PlayerMovement.PlayerState.Ragdoll;
        }
    }
}
