/*
 * Sits on an enemy's animated child and forwards parameterless calls to components on its parents.
 * Finishing the get-up or attack clip moves the enemy state machine to Idle or WaitAfterAttack
 * through its network command. The collider calls switch the weapon hitbox through EnemyAttack,
 * and the footstep call plays a sound at this position.
 */
using UnityEngine;

public class EnemyAnimationEvents : MonoBehaviour
{
    #region Components
    
    private EnemyWeapon _enemyWeapon;
    private EnemyRagdoll _enemyRagdoll;
    private EnemyMovement _enemyMovement;
    private EnemyAttack _enemyAttack;
    private Animator _anim;
    
    #endregion
    
    private void Awake()
    {
        _enemyRagdoll = GetComponentInParent<EnemyRagdoll>();
        _enemyMovement = GetComponentInParent<EnemyMovement>();
        _enemyAttack = GetComponentInParent<EnemyAttack>();
        _anim = GetComponent<Animator>();
    }

    private void GetUpAnimationFinished()
    {
        // Goes through the command, so a call made on a client is sent to the server.
        _enemyMovement.CmdTransitionToState(EnemyMovement.EnemyState.Idle);
    }

    private void AttackAnimationComplete()
    {
        _enemyMovement.CmdTransitionToState(EnemyMovement.EnemyState.WaitAfterAttack);
    }

    public void DisableWeaponCollider()
    {
        _enemyAttack.DisableWeaponCollider();
    }

    public void EnableWeaponCollider()
    {
        _enemyAttack.EnableWeaponCollider();
    }

    private void PlayFootstepSound()
    {
        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.enemyFootsteps, transform.position);
    }
}
