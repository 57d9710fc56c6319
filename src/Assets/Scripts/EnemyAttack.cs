/*
 * Applies an enemy's melee hit to players. A hit counts only while the enemy is in the Attack
 * state and the other collider's layer is in the player rigidbody mask. It then needs a
 * PlayerRagdoll and a PlayerHealth above that collider. The hit deals damage, ragdolls the player,
 * pushes the struck rigidbody away from the enemy and switches the weapon collider off, so one
 * swing lands at most once. EnemyAnimationEvents and EnemyMovement also call the collider toggles.
 */
using Mirror;
using UnityEngine;

public class EnemyAttack : NetworkBehaviour
{
    #region Components. Private

    private EnemyMovement _enemyMovement;
    private EnemyWeapon _enemyWeapon;

    #endregion
    
    [Header("Enemy Attack Settings")]
    [SerializeField] private int attackDamage;
    [SerializeField] private float attackForce;
    [SerializeField] private LayerMask playerRigidbodiesLayerMask;

    private void Awake()
    {
        _enemyMovement = GetComponent<EnemyMovement>();
        _enemyWeapon = GetComponentInChildren<EnemyWeapon>();
    } 
    
    
    public void HandleWeaponAttack(Collider other)
    {
        // Contacts outside the Attack state are ignored, even while the weapon collider is on.
        if (_enemyMovement.CurrentState != EnemyMovement.EnemyState.Attack)
        {
            return;
        }
        
        Debug.Log("Handle weapon attack");
        
        // Tests the layer's bit in the mask: layer 9 gives 1 << 9 = 512, and that bit must be set
        // in the mask value.
        if ((playerRigidbodiesLayerMask.value & (1 << other.gameObject.layer)) != 0)
        {
            PlayerRagdoll playerRagdoll = other.gameObject.GetComponentInParent<PlayerRagdoll>();
            PlayerHealth playerHealth = other.gameObject.GetComponentInParent<PlayerHealth>();

            if (playerRagdoll && playerHealth)
            {
                AudioManager.Instance.PlayOneShot(FMODEvents.Instance.weaponHit, other.transform.position);
                playerHealth.TakeDamage(attackDamage);
                playerRagdoll.CmdEnableRagdoll();
                
                // The direction runs from the enemy's pivot to the nearest point on the hit
                // collider. With the enemy at the origin and the closest point at (0, 0, 2), it is
                // (0, 0, 1), then scaled by attackForce as an impulse.
                Vector3 direction = (other.ClosestPoint(transform.position) - transform.position).normalized;
                other.gameObject.GetComponent<Rigidbody>().AddForce(direction * attackForce, ForceMode.Impulse);
                
                // With the collider off, this swing can trigger no more hits until the collider is
                // enabled again.
                DisableWeaponCollider();
            }
        }
    }

    public void DisableWeaponCollider()
    {
        // Does nothing when Awake found no EnemyWeapon child.
        if (_enemyWeapon)
        {
            Debug.Log("Disabling weapon collider");
            _enemyWeapon.GetComponent<Collider>().enabled = false;
        }
    }
    
    public void EnableWeaponCollider()
    {
        if (_enemyWeapon)
        {
            Debug.Log("Enabling weapon collider");
            _enemyWeapon.GetComponent<Collider>().enabled = true;
        }
    }
}
