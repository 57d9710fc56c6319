// The scene the Unity editor would hold, built in code from the game's own classes with their
// inspector values, and the fixed-step frames the Unity player runs over it. The tests use it too.
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using FMODUnity;
using UnityEngine;
using UnityEngine.AI;
using State = EnemyMovement.EnemyState;

/// <summary>
/// Each new Scene clears the objects of the one before and rebuilds them; its fields hand out the
/// parts that the program and tests drive and read.
/// </summary>
public class Scene
{
    /// <summary>
    /// Seconds per frame; each Frame advances Time by this much, and time limits count whole frames
    /// of it.
    /// </summary>
    public const float FrameStep = 0.1f;
    /// <summary>
    /// Layer numbers; the masks below shift 1 by them, so PlayerLayer 7 gives mask 128.
    /// </summary>
    public const int PlayerLayer = 7, ObstacleLayer = 8, DestinationLayer = 9, WallLayer = 10;

    /// <summary>
    /// Static and built only while null, so every Scene after the first reuses one Audio object,
    /// which Host.NewScene spares.
    /// </summary>
    private static GameObject _audio;

    /// <summary>
    /// Empty by default so Frame can always call it.
    /// </summary>
    public Action AfterFrame = () => { };
    public RoomHandler[] Rooms;
    public DungeonHandler Dungeon;
    public GameObject[] DestinationPoints;
    public GameObject Player, Body, Orientation, Rig, Model, Weapon, Hips, Noise;
    public CameraMovement CameraMovement;
    public CinemachineVirtualCamera VirtualCamera;
    public CinemachineFramingTransposer Transposer;
    public EnemyMovement Enemy;
    public NavMeshAgent Agent;
    public EnemyNoiseListener NoiseListener;

    /// <summary>
    /// Looked up on every read instead of stored, because the object is shared by all scenes.
    /// </summary>
    public AudioManager Audio => _audio.GetComponent<AudioManager>();

    public Scene()
    {
        // Must come first: it destroys the earlier scene's objects, which Host would otherwise go
        // on updating beside the new ones.
        Host.NewScene();
        _audio ??= BuildAudio();

        Rooms = new[] { BuildRoom("Room A", new Vector3()), BuildRoom("Room B", new Vector3(20f, 0f, 0f)) };
        Dungeon = Create("Dungeon", null).AddComponent<DungeonHandler>();
        // Writes the private serialized field by reflection; a wrong name throws
        // MissingFieldException.
        Host.Set(Dungeon, "rooms", Rooms);

        // Three patrol points 6 m from the origin, where the enemy starts, all inside its 10 m
        // search radius.
        DestinationPoints = new[] { new Vector3(6f, 0f, 0f), new Vector3(-6f, 0f, 0f), new Vector3(0f, 0f, -6f) }
            .Select(position => Create("Destination Point", null, position, DestinationLayer).AddComponent<Collider>().gameObject).ToArray();
        // Sits on the obstacle layer that the enemy's sight raycast tests against.
        Create("Pillar", null, new Vector3(2f, 0f, 3f), ObstacleLayer).AddComponent<Collider>();
        Noise = Create("Noise", null, new Vector3(-4f, 0f, 4f));

        // Starts 30 m away, far outside the 10 m view radius.
        Player = Create("Player", null, new Vector3(0f, 0f, -30f));
        Player.AddComponent<PlayerMovement>();
        Host.Set(Player.AddComponent<PlayerHealth>(), "maxHealth", 100);
        Player.AddComponent<PlayerRagdoll>();
        Player.AddComponent<Animator>();
        // Body holds the player-layer collider, which both the sight target mask and the attack's
        // rigidbody mask select.
        Body = Create("Body", Player.transform, layer: PlayerLayer);
        Body.AddComponent<Collider>();
        Body.AddComponent<Rigidbody>().isKinematic = true;
        Orientation = Create("Orientation", Player.transform);

        Rig = Create("Camera Rig", Player.transform);
        CameraMovement = Rig.AddComponent<CameraMovement>();
        SetAll(CameraMovement, ("isLocalPlayer", true), ("playerOrientation", Orientation.transform), ("canRotate", true),
            ("canZoom", true), ("zoomSpeed", 2f), ("rotationSpeed", 90f));
        SetAll(Rig.AddComponent<CameraWallDetection>(), ("player", Body.transform), ("wallLayer", (LayerMask)(1 << WallLayer)));
        GameObject virtualCamera = Create("Virtual Camera", Rig.transform);
        VirtualCamera = virtualCamera.AddComponent<CinemachineVirtualCamera>();
        VirtualCamera.enabled = false;
        Transposer = virtualCamera.AddComponent<CinemachineFramingTransposer>();
        Transposer.m_CameraDistance = 10f;
        Create("Main Camera", Rig.transform, new Vector3(0f, 8f, -6f)).AddComponent<Camera>().transform.Rotate(new Vector3(45f, 0f, 0f));

        GameObject enemy = Create("Enemy", null);
        Agent = enemy.AddComponent<NavMeshAgent>();
        Enemy = enemy.AddComponent<EnemyMovement>();
        SetAll(Enemy, ("destinationPointSearchRadius", 10f), ("destinationPointLayerMask", (LayerMask)(1 << DestinationLayer)),
            ("patrolSpeed", 2f), ("chaseSpeed", 4f));
        SetAll(enemy.AddComponent<EnemyAttack>(), ("attackDamage", 40), ("attackForce", 10f), ("playerRigidbodiesLayerMask", (LayerMask)(1 << PlayerLayer)));
        SetAll(enemy.AddComponent<EnemyFOV>(), ("viewRadius", 10f), ("viewAngle", 120f), ("delay", 0.2f),
            ("targetMask", (LayerMask)(1 << PlayerLayer)), ("obstacleMask", (LayerMask)(1 << ObstacleLayer)));
        NoiseListener = enemy.AddComponent<EnemyNoiseListener>();
        SetAll(NoiseListener, ("waitBeforeInvestigatingSoundDelay", 2f),
            ("ignoreNoiseStates", new List<State> { State.Chase, State.Attack, State.WaitAfterAttack, State.Ragdoll, State.StandUp }),
            ("ignoreWaitStates", new List<State> { State.MoveToLastKnownPosition, State.InvestigateNoise }));
        Model = Create("Model", enemy.transform);
        Model.AddComponent<Animator>();
        Model.AddComponent<EnemyAnimationEvents>();
        // 0.8 m ahead of the enemy; its trigger stays off until something enables it.
        Weapon = Create("Weapon", enemy.transform, new Vector3(0f, 0f, 0.8f));
        Weapon.AddComponent<EnemyWeapon>();
        Collider weaponCollider = Weapon.AddComponent<Collider>();
        weaponCollider.isTrigger = true;
        weaponCollider.enabled = false;
        Hips = Create("Hips", enemy.transform);
        // Kinematic until a ragdoll turns physics on.
        Hips.AddComponent<Rigidbody>().isKinematic = true;
        Host.Set(enemy.AddComponent<EnemyRagdoll>(), "hips", Hips.transform);
    }

    #region Frames

    public void Frame()
    {
        // Advances time and runs one frame of every live behaviour, then the watcher.
        Host.Frame(FrameStep);
        AfterFrame();
    }

    /// <summary>
    /// The condition never holds, so every frame of the span runs.
    /// </summary>
    public void Run(float seconds) => RunUntil(() => false, seconds);

    public bool RunUntil(State state, float maxSeconds) => RunUntil(() => Enemy.CurrentState == state, maxSeconds);

    public bool RunUntil(Func<bool> condition, float maxSeconds)
    {
        // The half-step margin keeps the frame count whole: 1 s runs frames at times 0 to 0.9, ten
        // in all, even if the float sum of 0.1 steps lands just under 1. A limit of 0.05 s or less
        // runs none and returns false.
        for (float time = 0f; time < maxSeconds - FrameStep / 2; time += FrameStep)
        {
            Frame();
            // Checked after each frame, so a condition that is already true still costs one frame.
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Building

    // Kept across scenes by AudioManager's DontDestroyOnLoad, as in the game.
    private static GameObject BuildAudio()
    {
        GameObject audio = Create("Audio", null);
        audio.AddComponent<AudioManager>();
        SetAll(audio.AddComponent<FMODEvents>(), ("dungeonAmbience", Event("event:/Ambience/Dungeon")), ("enemyFootsteps", Event("event:/Enemy/Footsteps")),
            ("enemyNoiseHeard", Event("event:/Enemy/NoiseHeard")), ("enemyChaseStarted", Event("event:/Enemy/ChaseStarted")), ("weaponHit", Event("event:/Items/WeaponHit")));
        return audio;
    }

    private static RoomHandler BuildRoom(string name, Vector3 position)
    {
        GameObject room = Create(name, null, position);
        // The floor is the room's only renderer, the one that RoomHandler switches and that
        // ShowRooms reads.
        Create("Floor", room.transform).AddComponent<Renderer>();
        return room.AddComponent<RoomHandler>();
    }

    private static GameObject Create(string name, Transform parent, Vector3 offset = default, int layer = 0)
    {
        var gameObject = new GameObject(name) { layer = layer };
        // The offset is added to the parent's position before parenting, so it is a world offset
        // that ignores the parent's rotation: a weapon at (0,0,0.8) on an enemy at the origin
        // lands at (0,0,0.8).
        gameObject.transform.position = parent ? parent.position + offset : offset;
        gameObject.transform.parent = parent;
        return gameObject;
    }

    private static void SetAll(object target, params (string fieldName, object value)[] values)
    {
        foreach ((string fieldName, object value) in values)
        {
            // Fields are set in the listed order, each by name through Host.Set.
            Host.Set(target, fieldName, value);
        }
    }

    private static EventReference Event(string path) => new EventReference { Path = path };

    #endregion
}
