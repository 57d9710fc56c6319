/*
 * Each test builds a new scene and drives it with Host frames of simulated time. It holds keys,
 * sets axes, places the player and sends the messages an animation would send, then checks what
 * the game changed: the enemy's state, the agent's speed and destination, the player's health and
 * ragdoll, the camera's facing, which rooms render and the console text the audio writes. RunUntil
 * is always asserted true under a time limit, so a state that arrives late fails the test as
 * surely as one that never arrives.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;
using State = EnemyMovement.EnemyState;

// One test for each thing the game does; the camera wall check runs in the camera's frames.
public class JobTests : SceneTest
{
    [Fact]
    public void PatrolWaitsThenWalksToDestinationPointsInTurn()
    {
        // At 2.9 s the enemy must still be idle, and it must be patrolling within 7.3 s more, so
        // the idle wait ends between about 2.9 and 10.2 s.
        _scene.Run(2.9f);
        Assert.Equal(State.Idle, EnemyState);
        Assert.True(_scene.RunUntil(State.Patrol, 7.3f));
        Assert.Equal(2f, _scene.Agent.speed);
        // Single fails unless exactly one destination point lies within 0.01 of where the agent is
        // heading.
        GameObject first = _scene.DestinationPoints.Single(IsHeadedTo);

        // At the speed of 2 checked above, 4 s is room for up to 8 units of walking.
        Assert.True(_scene.RunUntil(() => Vector3.Distance(_scene.Enemy.transform.position, first.transform.position) < 0.5f, 4f));
        // The stub's Destroy takes effect at once, so one frame is enough for the patrol to pick
        // another point that is still alive.
        Object.Destroy(first);
        _scene.Frame();
        Assert.Contains(_scene.DestinationPoints, point => point != first && IsHeadedTo(point));
    }

    private bool IsHeadedTo(GameObject point) => Vector3.Distance(point.transform.position, _scene.Agent.destination) < 0.01f;

    [Fact]
    public void SightStartsChaseAndALostTargetIsFollowedToWhereItWasLastSeen()
    {
        _scene.Frame();
        PlacePlayer(new Vector3(4f, 0f, 4f));
        // Sight alone has to start the chase within 0.3 s, and the chase runs at 4, twice the
        // patrol speed.
        Assert.True(_scene.RunUntil(State.Chase, 0.3f));
        Assert.Equal(4f, _scene.Agent.speed);
        // The FMOD calls reach the console, which the test base class captures in _log.
        Assert.Contains("FMOD plays event:/Enemy/ChaseStarted", _log.ToString());

        PlacePlayer(new Vector3(8f, 0f, 8f));
        // Moving the player farther away loses the target. The enemy then walks to the last place
        // it saw the player, (8, 0, 8), even after the player has gone to (30, 0, 30).
        Assert.True(_scene.RunUntil(State.MoveToLastKnownPosition, 0.3f));
        PlacePlayer(new Vector3(30f, 0f, 30f));
        Assert.True(_scene.RunUntil(State.Patrol, 3f));
        Assert.InRange(Vector3.Distance(new Vector3(8f, 0f, 8f), _scene.Enemy.transform.position), 0f, 0.7f);
    }

    [Fact]
    public void AttackHitsRagdollsAndPushesThePlayerThenBacksOff()
    {
        _scene.Frame();
        PlacePlayer(new Vector3(0f, 0f, 5f));
        Assert.True(_scene.RunUntil(State.Attack, 2f));
        // This message plays the part of the attack animation's event. The frame after it lets
        // Host.Frame send OnTriggerEnter for the weapon's new contact.
        _scene.Model.SendMessage("EnableWeaponCollider");
        _scene.Frame();

        Rigidbody body = _scene.Body.GetComponent<Rigidbody>();
        // Health starts at 100 (see the rule tests), so one hit takes 40.
        Assert.Equal(60, _scene.Player.GetComponent<PlayerHealth>().CurrentHealth);
        Assert.Equal(PlayerMovement.PlayerState.Ragdoll, _scene.Player.GetComponent<PlayerMovement>().CurrentState);
        Assert.False(body.isKinematic || _scene.Player.GetComponent<Animator>().enabled || _scene.Weapon.GetComponent<Collider>().enabled);
        // The stub's AddForce adds an impulse straight to the velocity of a mass-1 body. A
        // velocity of (0, 0, 10) is therefore exactly the push the hit gave.
        AssertNear(new Vector3(0f, 0f, 10f), body.velocity);
        Assert.Contains("FMOD plays event:/Items/WeaponHit", _log.ToString());

        Vector3 attackedFrom = _scene.Enemy.transform.position;
        _scene.Model.SendMessage("AttackAnimationComplete");
        Assert.True(_scene.RunUntil(State.Idle, 2f));
        // After the attack ends, the enemy must back off between 2.5 and 3 units from where it
        // struck.
        Assert.InRange(Vector3.Distance(attackedFrom, _scene.Enemy.transform.position), 2.5f, 3f);
    }

    [Fact]
    public void NoiseIsWaitedOnThenInvestigated()
    {
        _scene.Frame();
        _scene.NoiseListener.DetectNoise(_scene.Noise.transform);
        Assert.Equal(State.WaitAfterNoise, EnemyState);
        // Hearing a noise must stop the agent where it stands.
        Assert.False(_scene.Agent.hasPath);
        Assert.Contains("FMOD plays event:/Enemy/NoiseHeard", _log.ToString());

        // Counting the first frame, the wait is still on at 1.9 s and must be over by 2.2 s, so it
        // lasts about 2 s.
        _scene.Run(1.9f);
        Assert.Equal(State.WaitAfterNoise, EnemyState);
        Assert.True(_scene.RunUntil(State.InvestigateNoise, 0.3f));
        AssertNear(_scene.Noise.transform.position, _scene.Agent.destination);
        Assert.True(_scene.RunUntil(State.Patrol, 3.5f));
    }

    [Fact]
    public void RagdollStopsTheEnemyAndStandingUpPutsItWhereItsHipsLie()
    {
        _scene.Frame();
        _scene.NoiseListener.DetectNoise(_scene.Noise.transform);
        _scene.Enemy.CmdTransitionToState(State.Ragdoll);
        Assert.False(_scene.Agent.enabled || _scene.Model.GetComponent<Animator>().enabled);

        Rigidbody hips = _scene.Hips.GetComponent<Rigidbody>();
        // Stub rigidbodies never move, so the test makes the hips non-kinematic and drops them at
        // (1.5, 0, 0) by hand, as a fall would.
        hips.isKinematic = false;
        _scene.Hips.transform.position = new Vector3(1.5f, 0f, 0f);
        _scene.Run(3f);
        // Three seconds in a ragdoll do not end it on their own. Only the StandUp transition below
        // does.
        Assert.Equal(State.Ragdoll, EnemyState);

        _scene.Enemy.CmdTransitionToState(State.StandUp);
        Assert.True(hips.isKinematic && _scene.Agent.enabled && _scene.Model.GetComponent<Animator>().enabled);
        // Both the root and the hips end at (1.5, 0, 0): the root takes the hips' x and z, and the
        // hips stay where they lay, not shifted by the root's move.
        AssertNear(new Vector3(1.5f, 0f, 0f), _scene.Enemy.transform.position);
        AssertNear(new Vector3(1.5f, 0f, 0f), _scene.Hips.transform.position);
        _scene.Model.SendMessage("GetUpAnimationFinished");
        Assert.Equal(State.Idle, EnemyState);
    }

    [Fact]
    public void CameraTurnsWithQAndEAndZoomsWithTheWheel()
    {
        _scene.Frame();
        Assert.True(_scene.VirtualCamera.enabled);
        Host.Hold(KeyCode.Q, true);
        _scene.Run(1f);
        Host.Hold(KeyCode.Q, false);
        // From a start facing +z, one second of Q turns the rig a quarter turn, to face +x.
        AssertNear(new Vector3(1f, 0f, 0f), _scene.Rig.transform.forward);
        Host.Hold(KeyCode.E, true);
        _scene.Run(0.5f);
        Host.Hold(KeyCode.E, false);
        // (0.7071, 0, 0.7071) is a yaw of 45 degrees, so half a second of E undoes half of the
        // quarter turn that Q made.
        AssertNear(new Vector3(0.7071f, 0f, 0.7071f), _scene.Orientation.transform.forward);

        Host.SetAxis("Mouse ScrollWheel", 1f);
        _scene.Frame();
        Host.SetAxis("Mouse ScrollWheel", 0f);
        // A single frame with the wheel at 1 must leave the framing distance at 8.
        Assert.Equal(8f, _scene.Transposer.m_CameraDistance);
    }

    [Fact]
    public void RoomsStartHiddenAndShowAndHideByList()
    {
        _scene.Frame();
        // Each room counts as shown when the first Renderer under it is enabled.
        IEnumerable<bool> Shown() => _scene.Rooms.Select(room => room.GetComponentInChildren<Renderer>().enabled).ToArray();
        Assert.Equal(new[] { false, false }, Shown());
        _scene.Dungeon.RevealCurrentRooms(new List<RoomHandler> { _scene.Rooms[0] });
        Assert.Equal(new[] { true, false }, Shown());
        _scene.Dungeon.RevealCurrentRooms(new List<RoomHandler> { _scene.Rooms[1] });
        // Revealing room 1 alone leaves room 0 shown. Only the hide call, given room 1 as current,
        // turns room 0 off.
        _scene.Dungeon.HideAllButCurrentRooms(new List<RoomHandler> { _scene.Rooms[1] });
        Assert.Equal(new[] { false, true }, Shown());
    }

    [Fact]
    public void AudioSetsBusVolumesPlaysOneShotsAndRunsAmbience()
    {
        _scene.Frame();
        _scene.Audio.sfxVolume = 0.5f;
        // The new SFX volume only reaches the bus on the next frame. The master bus stays at 1.
        _scene.Frame();
        RuntimeManager.GetBus("bus:/SFX").getVolume(out float sfxVolume);
        RuntimeManager.GetBus("bus:/").getVolume(out float masterVolume);
        Assert.Equal((0.5f, 1f), (sfxVolume, masterVolume));

        _scene.Model.SendMessage("PlayFootstepSound");
        _scene.Audio.InitializeAmbience(FMODEvents.Instance.dungeonAmbience);
        _scene.Audio.DestroyAmbience();
        // The whole log must match in this order: the footstep one-shot with its position, then
        // the ambience starting, stopping at once and being released.
        Assert.Equal("FMOD plays event:/Enemy/Footsteps at (0.00, 0.00, 0.00)\nFMOD starts event:/Ambience/Dungeon\n" +
            "FMOD stops event:/Ambience/Dungeon (IMMEDIATE)\nFMOD releases event:/Ambience/Dungeon\n", _log.ToString());
    }
}
