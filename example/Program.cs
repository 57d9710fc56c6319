// The start: does the Unity player's part, and a person's at the keyboard, over the scene of
// Scene.cs, and prints what the game's own code makes of it. Ends by itself.
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using State = EnemyMovement.EnemyState;

var scene = new Scene();
// What Watch printed last; it prints only when the enemy's state or the agent's destination
// differs from these, and null makes the first check print.
State? lastState = null;
Vector3? lastDestination = null;
Transform player = scene.Player.transform, enemy = scene.Enemy.transform;
List<RoomHandler> roomA = new() { scene.Rooms[0] }, roomB = new() { scene.Rooms[1] };
// Every Scene.Frame calls Watch afterwards, so changes made during frames are printed as they
// happen.
scene.AfterFrame = Watch;

// The first frame runs Awake and Start on every behaviour, so the rooms are read only after it.
scene.Frame();
ShowRooms();
scene.Audio.InitializeAmbience(FMODEvents.Instance.dungeonAmbience);

Hold(KeyCode.Q, 1f);
Hold(KeyCode.E, 0.5f);
Say("Turn the mouse wheel one notch");
// The axis stays at 1 for exactly one frame and is then set back to 0, so the zoom comes from a
// single notch.
Host.SetAxis("Mouse ScrollWheel", 1f);
scene.Frame();
Host.SetAxis("Mouse ScrollWheel", 0f);
Say($"Camera distance {scene.Transposer.m_CameraDistance}, virtual camera on: {scene.VirtualCamera.enabled}");

Say("Wait for the enemy to patrol");
// RunUntil's true or false is dropped; the script carries on either way after at most the given
// seconds.
scene.RunUntil(State.Patrol, 11f);
scene.Model.SendMessage("PlayFootstepSound");
scene.Run(4f);
MakeNoise();
scene.RunUntil(State.Patrol, 12f);

Say("The player steps into the enemy's sight");
// Six metres straight ahead is inside the 10 m view radius set in Scene and at the centre of the
// 120° cone.
player.position = enemy.position + enemy.forward * 6f;
scene.RunUntil(State.Chase, 1f);
Say("The player steps back out of sight, then runs off");
Vector3 away = (player.position - enemy.position).normalized;
// Eleven metres along the same line is past the 10 m view radius.
player.position = enemy.position + away * 11f;
scene.RunUntil(State.MoveToLastKnownPosition, 1f);
player.position += away * 20f;
scene.RunUntil(State.Patrol, 5f);
Say("The player steps into the enemy's sight again");
player.position = enemy.position + enemy.forward * 5f;
scene.RunUntil(State.Attack, 3f);
// Host's trigger check runs inside a frame, so one frame passes before health, state and velocity
// are read.
AnimationEvent("EnableWeaponCollider");
scene.Frame();
Say($"Player health {scene.Player.GetComponent<PlayerHealth>().CurrentHealth}, state {scene.Player.GetComponent<PlayerMovement>().CurrentState}, body velocity {scene.Body.GetComponent<Rigidbody>().velocity}");
AnimationEvent("AttackAnimationComplete");
scene.RunUntil(State.Idle, 3f);

MakeNoise();
Say("The enemy is knocked down; its hips come to rest 1.5 m aside");
// The call happens outside a frame, so Watch is called by hand to print the change.
scene.Enemy.CmdTransitionToState(State.Ragdoll);
Watch();
Rigidbody hips = scene.Hips.GetComponent<Rigidbody>();
hips.isKinematic = false;
// StartGetUpSequence moves the root to the hips' x and z and keeps its own y: a root at (0,0,0)
// with hips at (1.5,0,0) ends at (1.5,0,0).
scene.Hips.transform.position += new Vector3(1.5f, 0f, 0f);
scene.Run(3f);
Say("The enemy stands up");
scene.Enemy.CmdTransitionToState(State.StandUp);
Watch();
Say($"Enemy root {enemy.position}, hips {scene.Hips.transform.position}, hips kinematic {hips.isKinematic}");
scene.Run(1f);
AnimationEvent("GetUpAnimationFinished");

Say("Reveal Room A, reveal Room B, hide all but Room B");
scene.Dungeon.RevealCurrentRooms(roomA);
ShowRooms();
scene.Dungeon.RevealCurrentRooms(roomB);
ShowRooms();
scene.Dungeon.HideAllButCurrentRooms(roomB);
ShowRooms();

Say("SFX volume to 0.5");
scene.Audio.sfxVolume = 0.5f;
scene.Frame();
RuntimeManager.GetBus("bus:/SFX").getVolume(out float sfxVolume);
Say($"bus:/SFX volume {sfxVolume}");
Say("Leave the dungeon: DestroyAmbience, twice");
scene.Audio.DestroyAmbience();
scene.Audio.DestroyAmbience();
Say("Done");

void Say(string text) => Console.WriteLine($"[{Time.time:F1}s] > {text}");

void Watch()
{
    if (scene.Enemy.CurrentState != lastState)
    {
        lastState = scene.Enemy.CurrentState;
        Console.WriteLine($"[{Time.time:F1}s] Enemy {lastState} at {enemy.position}");
    }
    // Only a destination that moves by more than 0.01 m prints again, so setting the same point on
    // each frame stays quiet.
    if (scene.Agent.hasPath && (lastDestination == null || Vector3.Distance(lastDestination.Value, scene.Agent.destination) > 0.01f))
    {
        lastDestination = scene.Agent.destination;
        Console.WriteLine($"[{Time.time:F1}s] Enemy heads to {lastDestination} at speed {scene.Agent.speed}");
    }
}

void Hold(KeyCode key, float seconds)
{
    Say($"Hold {key} for {seconds} s");
    Host.Hold(key, true);
    scene.Run(seconds);
    Host.Hold(key, false);
    Say($"Rig facing {scene.Rig.transform.forward}, player orientation facing {scene.Orientation.transform.forward}");
}

void MakeNoise()
{
    Say($"A noise at {scene.Noise.transform.position}");
    scene.NoiseListener.DetectNoise(scene.Noise.transform);
    Watch();
}

void AnimationEvent(string methodName)
{
    Say($"Animation event {methodName}");
    scene.Model.SendMessage(methodName);
    Watch();
}

void ShowRooms()
{
    // A room counts as shown when its first renderer is on; Scene gives each room exactly one, its
    // Floor.
    Say($"Rooms shown: [{string.Join(", ", scene.Rooms.Where(room => room.GetComponentInChildren<Renderer>().enabled).Select(room => room.gameObject.name))}]");
}
