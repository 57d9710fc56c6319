// Stand-in for Cinemachine (camera rigs; no registry serves it): a virtual camera finds its body
// component, which keeps its camera distance. Nothing is rendered.
using UnityEngine;

namespace Cinemachine;

public static class CinemachineCore
{
    public enum Stage { Body }
}

public abstract class CinemachineComponentBase : MonoBehaviour { }

public class CinemachineFramingTransposer : CinemachineComponentBase
{
    public float m_CameraDistance;
}

public class CinemachineVirtualCamera : MonoBehaviour
{
    // Body is the only stage here, so the component under the camera is that stage's.
    public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage) => GetComponentInChildren<CinemachineComponentBase>();
}
