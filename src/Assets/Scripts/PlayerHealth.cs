/*
 * Starts health at the inspector's maximum on wake and subtracts each hit, switching
 * PlayerMovement to Death once health reaches zero or less.
 */
using Mirror;
using UnityEngine;

public class PlayerHealth : NetworkBehaviour
{
    #region Components

    private PlayerMovement _playerMovement;

    #endregion

    [Header("Health Settings")]
    [SerializeField] private int maxHealth;

    [SyncVar] public int CurrentHealth;

    private void Awake()
    {
        _playerMovement = GetComponent<PlayerMovement>();
        CurrentHealth = maxHealth;
    }

    public void TakeDamage(int damage)
    {
        CurrentHealth -= damage;
        Debug.Log("Player health: " + CurrentHealth);

        // Health can go below zero: 30 minus 40 gives -10, and every later hit sets Death again.
        if (CurrentHealth <= 0)
        {
            _playerMovement.CurrentState = PlayerMovement.PlayerState.Death;
        }
    }
}
