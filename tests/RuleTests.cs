/*
 * These tests check the edges behind those jobs. Sight has to pick the nearest visible target.
 * Patrol needs a destination point in range. Noise is handled differently by state, and the weapon
 * only hurts in Attack and only through the player mask. Health at zero is death. A client's copy
 * leaves the camera off and the enemy still, and a second audio singleton is destroyed with an
 * error logged.
 */
using UnityEngine;
using Xunit;
using State = EnemyMovement.EnemyState;

// The rules, branches and error paths the jobs rest on.
public class RuleTests : SceneTest
{
    [Fact]
    public void FovSeesTheNearestTargetInRangeInViewAndInTheOpen()
    {
        _scene.Frame();
        EnemyFOV fov = _scene.Enemy.GetComponent<EnemyFOV>();
        // Each of these spots must fail one of the checks the test's name lists (range, view or
        // open line), so no target is seen after 0.3 s at any of them.
        foreach (Vector3 hidden in new[] { new Vector3(0f, 0f, 11f), new Vector3(-6f, 0f, -1f), new Vector3(4f, 0f, 6f) })
        {
            PlacePlayer(hidden);
            _scene.Run(0.3f);
            Assert.Null(fov.closestTarget);
        }

        PlacePlayer(new Vector3(-1f, 0f, 4f));
        // The second target is on the player layer and has the stub's default collider radius of
        // 0.5. Being farther away, it must lose to the player's body.
        var farther = new GameObject("Second Player") { layer = Scene.PlayerLayer };
        farther.transform.position = new Vector3(0f, 0f, 8f);
        farther.AddComponent<Collider>();
        _scene.Run(0.3f);
        Assert.Same(_scene.Body.transform, fov.closestTarget);
    }

    [Fact]
    public void PatrolWithNoDestinationPointInRangeLogsAnErrorAndIdles()
    {
        _scene.Frame();
        // At (50, 0, 50) no destination point is in range, so patrol falls back to Idle and logs
        // an error.
        _scene.Enemy.transform.position = new Vector3(50f, 0f, 50f);
        _scene.Enemy.CmdTransitionToState(State.Patrol);
        Assert.Equal(State.Idle, EnemyState);
        Assert.Contains("could not find any destination points", _errors.ToString());
    }

    [Fact]
    public void NoiseIsIgnoredOrInvestigatedAtOnceByStateAndSightCutsItShort()
    {
        _scene.Frame();
        _scene.Enemy.CmdTransitionToState(State.Ragdoll);
        _scene.NoiseListener.DetectNoise(_scene.Noise.transform);
        // While the enemy is a ragdoll, noise changes nothing.
        Assert.Equal(State.Ragdoll, EnemyState);

        _scene.Enemy.CmdTransitionToState(State.MoveToLastKnownPosition);
        _scene.NoiseListener.DetectNoise(_scene.Noise.transform);
        // From MoveToLastKnownPosition, noise skips the wait and sends the agent straight to the
        // noise.
        Assert.Equal(State.InvestigateNoise, EnemyState);
        AssertNear(_scene.Noise.transform.position, _scene.Agent.destination);

        _scene.Frame();
        // A player three units straight ahead must end the investigation with a chase.
        PlacePlayer(_scene.Enemy.transform.position + _scene.Enemy.transform.forward * 3f);
        Assert.True(_scene.RunUntil(State.Chase, 0.3f));
    }

    [Fact]
    public void WeaponHitsOnlyThePlayerMaskAndOnlyInAttack()
    {
        PlayerHealth health = _scene.Player.GetComponent<PlayerHealth>();
        _scene.Frame();
        PlacePlayer(_scene.Weapon.transform.position);
        // Outside Attack, a weapon touching the player still does no damage.
        _scene.Model.SendMessage("EnableWeaponCollider");
        _scene.Frame();
        Assert.Equal(100, health.CurrentHealth);

        // Layer 0 is bit 1 in the stub's mask test, which the weapon's mask must leave out, so
        // even an attack does no damage here.
        _scene.Body.layer = 0;
        _scene.Enemy.CmdTransitionToState(State.Attack);
        _scene.Frame();
        _scene.Model.SendMessage("EnableWeaponCollider");
        _scene.Frame();
        Assert.Equal(100, health.CurrentHealth);
    }

    [Fact]
    public void HealthAtZeroIsDeathAndTheRagdollKeepsIt()
    {
        _scene.Frame();
        PlayerMovement movement = _scene.Player.GetComponent<PlayerMovement>();
        // Damage equal to the full 100 health counts as death, and enabling the ragdoll afterwards
        // must not replace that state.
        _scene.Player.GetComponent<PlayerHealth>().TakeDamage(100);
        Assert.Equal(PlayerMovement.PlayerState.Death, movement.CurrentState);
        _scene.Player.GetComponent<PlayerRagdoll>().CmdEnableRagdoll();
        Assert.Equal(PlayerMovement.PlayerState.Death, movement.CurrentState);
    }

    [Fact]
    public void OnAClientTheCameraOfAnotherPlayerStaysOffAndTheEnemyIsLeftToTheServer()
    {
        // Host.Set writes these private setters the way the network would on a client's copy.
        Host.Set(_scene.CameraMovement, "isLocalPlayer", false);
        Host.Set(_scene.Enemy, "isServer", false);
        PlacePlayer(new Vector3(4f, 0f, 4f));
        // 10.5 s is longer than the idle wait in the patrol job, and the player stands in sight.
        // Even so, the client's enemy must stay idle with no path.
        _scene.Run(10.5f);
        Assert.False(_scene.VirtualCamera.enabled);
        Assert.Equal((State.Idle, false), (EnemyState, _scene.Agent.hasPath));
    }

    [Fact]
    public void SecondAudioSingletonsAreDestroyedAndDestroyingNoAmbienceDoesNothing()
    {
        _scene.Frame();
        AudioManager audioManager = AudioManager.Instance;
        FMODEvents fmodEvents = FMODEvents.Instance;
        var second = new GameObject("Second Audio");
        second.AddComponent<AudioManager>();
        second.AddComponent<FMODEvents>();
        // The second pair runs Awake on this frame and must destroy its own GameObject, leaving
        // the first instances in place and logging an error for each.
        _scene.Frame();
        Assert.False(second);
        Assert.Same(audioManager, AudioManager.Instance);
        Assert.Same(fmodEvents, FMODEvents.Instance);
        Assert.Contains("more than one audio manager", _errors.ToString());
        Assert.Contains("more than one FMOD Events instance", _errors.ToString());

        _scene.Audio.DestroyAmbience();
        // No ambience was started, so destroying it writes nothing.
        Assert.Equal("", _log.ToString());
    }
}
