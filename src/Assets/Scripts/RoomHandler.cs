/*
 * Shows or hides a room by switching every renderer on it and its children; nothing else in the
 * room changes.
 */
using UnityEngine;

public class RoomHandler : MonoBehaviour
{
    public void HideRoom()
    {
        SetRenderersEnabled(false);
    }

    public void RevealRoom()
    {
        SetRenderersEnabled(true);
    }

    private void SetRenderersEnabled(bool isEnabled)
    {
        foreach (var roomRenderer in GetComponentsInChildren<Renderer>())
        {
            roomRenderer.enabled = isEnabled;
        }
    }
}
