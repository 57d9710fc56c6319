using Mirror;
using UnityEngine;

public class EnemyRagdoll : NetworkBehaviour
{
    [Header("Ragdoll Settings")]
    [SerializeField] private Transform hips;

    [Command(requiresAuthority = false)]
    public void CmdDisableRagdoll()
    {
        foreach (Rigidbody ragdollRigidbody in GetComponentsInChildren<Rigidbody>())
        {
            ragdollRigidbody.isKinematic = true;
        }
    }

    public void StartGetUpSequence()
    {
        // Move the root to where the hips came to rest; the hips stay where they lie.
        Vector3 hipsPosition = hips.position;
        transform.position = new Vector3(hipsPosition.x, transform.position.y, hipsPosition.z);
        hips.position = hipsPosition;
    }
}
