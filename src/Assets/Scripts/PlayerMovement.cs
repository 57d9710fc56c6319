/*
 * Holds the player's synced state, which starts as Normal, the enum's zero value.
 */
using Mirror;

public class PlayerMovement : NetworkBehaviour
{
    [SyncVar] public PlayerState CurrentState;

    public enum PlayerState
    {
        Normal,
        Ragdoll,
        Death
    }
}
