/*
 * Drives a networked player's Cinemachine camera. For the local player it enables the child
 * virtual camera. Each frame, when the matching inspector flags are set, Q and E turn this
 * transform and the scroll wheel changes the framing transposer's distance. Turning also copies
 * the camera's horizontal facing onto the player orientation transform.
 */
using Mirror;
using UnityEngine;
using Cinemachine;

public class CameraMovement : NetworkBehaviour
{
    
    [SerializeField] private Transform playerOrientation;
    
    [Header("Camera Settings")]
    [SerializeField] private bool canRotate;
    [SerializeField] private bool canZoom;
    [SerializeField] private float zoomSpeed;
    [SerializeField] private float rotationSpeed;
    
    private CinemachineVirtualCamera _virtualCamera;
    private CinemachineComponentBase _componentBase;

    
    private void Awake()
    {
        _virtualCamera = GetComponentInChildren<CinemachineVirtualCamera>();
        // A framing transposer sits in the Body stage, so zooming only has an effect when that is
        // the component found here.
        _componentBase = _virtualCamera.GetCinemachineComponent(CinemachineCore.Stage.Body);
    }
    
    private void Start()
    {
        // Only the local player's instance enables its virtual camera; other players' cameras keep
        // their scene state.
        if (!isLocalPlayer)
        {
            return;
        }
        
        
        if (_virtualCamera != null)
        {
            _virtualCamera.enabled = true;
        }
    }

    private void Update()
    {
        if (canZoom)
        {
            HandleCameraZoom();
        }
        
        if (canRotate)
        {
            HandleCameraRotation();
        }
    }

    private void HandleCameraRotation()
    {
        // Q wins when both keys are held. The turn is rotationSpeed degrees per second, so 90 at a
        // 0.02 s frame turns 1.8 degrees.
        if (Input.GetKey(KeyCode.Q))
        {
            RotateCamera(Vector3.up);
        }
        else if (Input.GetKey(KeyCode.E))
        {
            RotateCamera(Vector3.down);
        }
    }

    private void RotateCamera(Vector3 direction)
    {
        transform.Rotate(direction * (rotationSpeed * Time.deltaTime));
        // Keeps the orientation's own y and takes only x and z from the camera, so the player
        // faces along the camera's heading.
        playerOrientation.forward = new Vector3(transform.forward.x, playerOrientation.forward.y, transform.forward.z);
    }

    private void HandleCameraZoom()
    {
        // Dolly zoom with framing transposer
        if (_componentBase is CinemachineFramingTransposer framingTransposer)
        {
            // Scrolling forward gives a positive axis, and the negated speed then shortens the
            // distance: axis 0.1 with zoomSpeed 5 moves the camera 0.5 units closer. The distance
            // is not clamped here.
            framingTransposer.m_CameraDistance += Input.GetAxis("Mouse ScrollWheel") * -zoomSpeed;
        }
    }
}
