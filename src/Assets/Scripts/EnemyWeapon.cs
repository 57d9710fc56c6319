/*
 * Passes every collider that enters this object's trigger to the EnemyAttack found on it or a
 * parent at Awake.
 */
using UnityEngine;

public class EnemyWeapon : MonoBehaviour
{
    #region Components

    private EnemyAttack _enemyAttack;

    #endregion

    private void Awake()
    {
        _enemyAttack = GetComponentInParent<EnemyAttack>();
    }

    private void OnTriggerEnter(Collider other)
    {
        _enemyAttack.HandleWeaponAttack(other);
    }
}
