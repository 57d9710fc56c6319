/*
 * Shows and hides the rooms assigned in the inspector. Every room is hidden at start, and callers
 * pass lists of current rooms to hide all the others or to reveal those.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonHandler : MonoBehaviour
{
    [SerializeField] private RoomHandler[] rooms;

    private void Start()
    {
        if (rooms.Length > 0)
        {
            HideEachRoom();
        }
    }

    private void HideEachRoom()
    {
        foreach (var roomHandler in rooms)
        {
            roomHandler.HideRoom();
        }
    }

    public void HideAllButCurrentRooms(List<RoomHandler> currentRooms)
    {
        foreach (var roomHandler in rooms)
        {
            if (!currentRooms.Contains(roomHandler))
            {
                roomHandler.HideRoom();
            }
        }
    }
    
    public void RevealCurrentRooms(List<RoomHandler> roomsToReveal)
    {
        foreach (var roomHandler in rooms)
        {
            // Reveals only rooms found in both the configured array and the passed list; a listed
            // room missing from the array is skipped. Nothing is hidden here.
            if (roomsToReveal.Contains(roomHandler))
            {
                roomHandler.RevealRoom();
            }
        }
    }
}
