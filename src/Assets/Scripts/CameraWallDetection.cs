/*
 * Each frame, while a player transform is assigned, casts a ray from the main camera toward the
 * player against the wall layer mask, limited to the camera-to-player distance.
 */
using UnityEngine;

public class CameraWallDetection : MonoBehaviour
{
    [Header("Wall Detection Settings")]
    [SerializeField] private Transform player;
    [SerializeField] private LayerMask wallLayer;
    
    private CameraMovement _cameraMovement;

    private void Awake()
    {
        _cameraMovement = GetComponent<CameraMovement>();
    }

    private void Update()
    {
        if (player) {

            Vector3 directionToPlayer = player.position - Camera.main.transform.position;
            // Limits the ray to the player's distance, so walls behind the player are not hit.
            float rayDistance = directionToPlayer.magnitude;

            Physics.Raycast(Camera.main.transform.position, directionToPlayer.normalized, out _, rayDistance, wallLayer);
        }
    }
}
