/*
 * A server-side state machine for an enemy's NavMesh movement. On the server, Start sets patrol
 * speed and enters Idle, and Update calls the current state's update method each frame. These
 * updates, the noise listener and the animation events all change state through
 * CmdTransitionToState, which runs TransitionToState to store the state and then call its
 * initializer. Initializers set the agent, animator, speed and destination once. Updates watch the
 * FOV's closest target and the distance to the destination. CurrentState is a SyncVar, so clients
 * see the state while only the server decides it.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class EnemyMovement : NetworkBehaviour
{
    #region Components
    
    private NavMeshAgent _agent;
    private Animator _anim;
    private EnemyRagdoll _enemyRagdoll;
    private EnemyFOV _enemyFOV;
    private EnemyAttack _enemyAttack;
    private EnemyNoiseListener _noiseListener;

    #endregion
    
    #region Destination Settings

    [Header("Destination Settings")]
    [SerializeField] private float destinationPointSearchRadius;
    [SerializeField] private LayerMask destinationPointLayerMask;
    [SerializeField] private Transform target;

    #endregion
    
    #region Speed Settings
    
    [Header("Speed Settings")]
    [SerializeField] private float patrolSpeed;
    [SerializeField] private float chaseSpeed;

    #endregion
    
    // Enemy State Machine --------
    [SyncVar] public EnemyState CurrentState;
    /// <summary>
    /// Refreshed while chasing or attacking; MoveToLastKnownPosition walks here once the target is
    /// lost.
    /// </summary>
    private Vector3 _lastKnownTargetPosition;
    /// <summary>
    /// Handle of the coroutine that moves WaitAfterNoise on to InvestigateNoise. It is started on
    /// this component, so StopCoroutine here can cancel it.
    /// </summary>
    private Coroutine _waitBeforeInvestigatingCoroutine;

    public enum EnemyState
    {
        Idle,
        Patrol,
        Chase,
        MoveToLastKnownPosition,
        WaitAfterNoise,
        InvestigateNoise,
        Attack,
        WaitAfterAttack,
        Ragdoll,
        StandUp
    }
    
    // ----------------------------

    private void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
        _anim = GetComponentInChildren<Animator>();
        _enemyRagdoll = GetComponent<EnemyRagdoll>();
        _enemyFOV = GetComponent<EnemyFOV>();
        _enemyAttack = GetComponent<EnemyAttack>();
        _noiseListener = GetComponent<EnemyNoiseListener>();
    }

    private void Start()
    {
        // Clients run no state logic; they only receive CurrentState.
        if (!isServer)
        {
            return;
        }
        
        ChangeEnemySpeed(patrolSpeed);
        
        TransitionToState(EnemyState.Idle);
    }

    private void Update()
    {
        if (!isServer)
        {
            return;
        }
        
        // Ragdoll and StandUp have empty updates; they are left only through calls from other
        // components.
        switch (CurrentState)
        {
            case EnemyState.Idle:
                UpdateIdleState();
                break;
            case EnemyState.Patrol:
                UpdatePatrolState();
                break;
            case EnemyState.Chase:
                UpdateChaseState();
                break;
            case EnemyState.MoveToLastKnownPosition:
                UpdateMoveToLastKnownPositionState();
                break;
            case EnemyState.WaitAfterNoise:
                UpdateWaitAfterNoiseState();
                break;
            case EnemyState.InvestigateNoise:
                UpdateInvestigateNoiseState();
                break;
            case EnemyState.Attack:
                UpdateAttackState();
                break;
            case EnemyState.WaitAfterAttack:
                UpdateWaitAfterAttackState();
                break;
            case EnemyState.Ragdoll:
                UpdateRagdollState();
                break;
            case EnemyState.StandUp:
                UpdateStandUpState();
                break;
        }
    }

    #region State Machine
    
    /// <summary>
    /// requiresAuthority false lets any client send this command, for example EnemyAnimationEvents
    /// when a clip ends. On the server the call goes straight to TransitionToState.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdTransitionToState(EnemyState newState)
    {
        TransitionToState(newState);
    }

    /// <summary>
    /// The state is stored before its initializer runs. An initializer that transitions again, such
    /// as Patrol falling back to Idle when no destination point is found, therefore leaves the
    /// later state in place.
    /// </summary>
    public void TransitionToState(EnemyState newState)
    {
        CurrentState = newState;
        switch (CurrentState)
        {
            case EnemyState.Idle:
                InitializeIdleState();
                break;
            case EnemyState.Patrol:
                InitializePatrolState();
                break;
            case EnemyState.Chase:
                InitializeChaseState();
                break;
            case EnemyState.MoveToLastKnownPosition:
                InitializeMoveToLastKnownPositionState();
                break;
            case EnemyState.WaitAfterNoise:
                InitializeWaitAfterNoiseState();
                break;
            case EnemyState.InvestigateNoise:
                InitializeInvestigateNoiseState();
                break;
            case EnemyState.Attack:
                InitializeAttackState();
                break;
            case EnemyState.WaitAfterAttack:
                InitializeWaitAfterAttackState();
                break;
            case EnemyState.Ragdoll:
                InitializeRagdollState();
                break;
            case EnemyState.StandUp:
                InitializeStandUpState();
                break;
        }
    }

    private void InitializeIdleState()
    {
        _agent.enabled = true;
        _anim.enabled = true;
        
        // Animator layer 1 holds the melee swing. Every state except Attack sets its weight to 0,
        // so the swing is not blended in.
        _anim.SetLayerWeight(1, 0f);
        _anim.SetBool("isWalking", false);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", false);
        
        // Setting the destination to the current position stops the agent where it stands.
        _agent.SetDestination(transform.position);
        // Each entry into Idle starts a new wait coroutine.
        StartCoroutine(IdleWaitInPosition());
    }
    
    private void InitializePatrolState()
    {
        ChangeEnemySpeed(patrolSpeed);
       
        _agent.enabled = true;
        _anim.enabled = true;
        
        _anim.SetLayerWeight(1, 0f);
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", false);
        
        // Can switch straight back to Idle when no destination point is in range.
        ChooseNextDestination();
    }

    private void InitializeChaseState()
    {
        // Turns the weapon off so it cannot hit while the enemy runs after the target.
        _enemyAttack.DisableWeaponCollider();
        ChangeEnemySpeed(chaseSpeed);
        
        _agent.enabled = true;
        _anim.enabled = true;
        
        _anim.SetLayerWeight(1, 0f);
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", false);
        
        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.enemyChaseStarted, transform.position);
    }

    private void InitializeMoveToLastKnownPositionState()
    {
        // Keeps chase speed while walking to where the target was last seen.
        ChangeEnemySpeed(chaseSpeed);
        
        _agent.enabled = true;
        _anim.enabled = true;
        
        _anim.SetLayerWeight(1, 0f);
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", false);
        
        _agent.SetDestination(_lastKnownTargetPosition);
    }

    private void InitializeWaitAfterNoiseState()
    {
        Debug.Log("Enemy is waiting after noise");
        
        _agent.enabled = true;
        _anim.enabled = true;
        
        _anim.SetLayerWeight(1, 0f);
        _anim.SetBool("isWalking", false);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", false);
        
        _agent.SetDestination(transform.position);

        AudioManager.Instance.PlayOneShot(FMODEvents.Instance.enemyNoiseHeard, transform.position);
        _waitBeforeInvestigatingCoroutine = StartCoroutine(_noiseListener.WaitBeforeInvestigatingSound());
    }

    private void InitializeInvestigateNoiseState()
    {
        Debug.Log("Enemy is investigating sound.");

        _agent.enabled = true;
        _anim.enabled = true;
        
        _anim.SetLayerWeight(1, 0f);
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", false);

        // Agent speed is not changed here, so the noise is approached at whatever speed the
        // previous state set.
        _agent.SetDestination(_noiseListener.lastHeardPosition);
    }

    private void InitializeAttackState()
    {
        _agent.enabled = true;
        _anim.enabled = true;
        
        // Restarts the swing clip on layer 1 from its first frame and then gives that layer full
        // weight. The state ends when the AttackAnimationComplete event moves it to
        // WaitAfterAttack.
        _anim.Play("enemySwingMelee", 1, 0f);
        _anim.SetLayerWeight(1, 1f);
        
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", true);
        
        // The collider starts off; EnableWeaponCollider calls switch it on during the swing.
        _enemyAttack.DisableWeaponCollider();
    }

    private void InitializeWaitAfterAttackState()
    {
        _enemyAttack.DisableWeaponCollider();
        
        _agent.enabled = true;
        _anim.enabled = true;
        
        _anim.SetLayerWeight(1, 0f);
        _anim.SetBool("isWalking", true);
        _anim.SetBool("isStandingUp", false);
        _anim.SetBool("isAttacking", false);
        
        // Backs off 3 units against the facing direction. At (0, 0, 0) facing (0, 0, 1), the
        // target is (0, 0, -3).
        Vector3 walkBackPosition = transform.position - (transform.forward * 3f);
        _agent.SetDestination(walkBackPosition);
    }

    private void InitializeRagdollState()
    {
        // Agent and animator are switched off so ragdoll physics moves the body.
        _agent.enabled = false;
        _anim.enabled = false;
        
        _anim.SetBool("isWalking", false);
        _anim.SetBool("isStandingUp", false);

        // Cancels a pending noise wait, so it cannot move a ragdolled enemy into InvestigateNoise.
        if (_waitBeforeInvestigatingCoroutine != null)
        {
            StopCoroutine(_waitBeforeInvestigatingCoroutine);
            _waitBeforeInvestigatingCoroutine = null;
        }
    }

    private void InitializeStandUpState()
    {
        // Ragdoll is turned off before the animator and agent come back on. The state ends when
        // GetUpAnimationFinished moves it to Idle.
        _enemyRagdoll.CmdDisableRagdoll();
        
        _anim.enabled = true;
        _agent.enabled = true;
        
        // Plays the get-up clip on the base layer from its start.
        _anim.Play("enemyStandUpB", 0, 0f);
        _anim.SetBool("isStandingUp", true);
        _anim.SetBool("isWalking", false);
        
        _enemyRagdoll.StartGetUpSequence();
    }
    
    #endregion

    #region State Updates

    private void UpdateIdleState()
    {
        if (_enemyFOV.closestTarget != null)
        {
            // Idle and Patrol ignore a closest target that is ragdolled or dead; the other states
            // react to any closest target.
            if (!IsClosestTargetRagdollOrDead(_enemyFOV.closestTarget))
            {
                CmdTransitionToState(EnemyState.Chase);
            }
        }
    }
    
    private void UpdatePatrolState()
    {
        if (_enemyFOV.closestTarget != null)
        {
            if (!IsClosestTargetRagdollOrDead(_enemyFOV.closestTarget))
            {
                CmdTransitionToState(EnemyState.Chase);
            }
        }
        
        // Without a path, either none is set or it is still being computed, so the agent's
        // destination may not yet be the one just chosen and the distance check waits.
        if (!_agent.hasPath)
        {
            return;
        }

        if (Vector3.Distance(transform.position, _agent.destination) < 0.5f)
        {
            // Re-entering Patrol picks a new random destination point.
            CmdTransitionToState(EnemyState.Patrol);
        }
    }

    private void UpdateChaseState()
    {
        
        // Uses Unity's object truth test, so a missing or destroyed target counts as lost.
        if (_enemyFOV.closestTarget)
        {
            _lastKnownTargetPosition = _enemyFOV.closestTarget.position;
            _agent.SetDestination(_lastKnownTargetPosition);
        }
        else
        {
            CmdTransitionToState(EnemyState.MoveToLastKnownPosition);
        }

        if (!_agent.hasPath)
        {
            return;
        }

        // The destination follows the target each frame, so coming within 2 units of it starts the
        // swing.
        if (Vector3.Distance(transform.position, _agent.destination) < 2f)
        {
            CmdTransitionToState(EnemyState.Attack);
        }
    }

    private void UpdateMoveToLastKnownPositionState()
    {
        
        if (_enemyFOV.closestTarget != null)
        {
            CmdTransitionToState(EnemyState.Chase);
        }

        
        if (!_agent.hasPath)
        {
            return;
        }

        
        // Reaching the last known position without seeing the target goes back to patrolling.
        if (Vector3.Distance(transform.position, _agent.destination) < 0.5f)
        {
            CmdTransitionToState(EnemyState.Patrol);
        }
    }

    private void UpdateWaitAfterNoiseState()
    {
        if (_enemyFOV.closestTarget != null)
        {
            CmdTransitionToState(EnemyState.Chase);
        }
    }

    private void UpdateInvestigateNoiseState()
    {
        if (_enemyFOV.closestTarget != null)
        {
            CmdTransitionToState(EnemyState.Chase);
        }

        if (!_agent.hasPath)
        {
            return;
        }
        
        if (Vector3.Distance(transform.position, _agent.destination) < 0.5f)
        {
            CmdTransitionToState(EnemyState.Patrol);
        }
    }

    private void UpdateAttackState()
    {
        if (_enemyFOV.closestTarget)
        {
            _lastKnownTargetPosition = _enemyFOV.closestTarget.position;
        }
        // Keeps steering toward the target during the swing; once the target is lost, the last
        // position seen is kept.
        _agent.SetDestination(_lastKnownTargetPosition);
    }
    
    private void UpdateWaitAfterAttackState()
    {
        if (!_agent.hasPath)
        {
            return;
        }

        if (Vector3.Distance(transform.position, _agent.destination) < 0.5f)
        {
            // After backing off, Idle waits a random time before patrolling again.
            CmdTransitionToState(EnemyState.Idle);
        }
    }
    
    private void UpdateRagdollState()
       {
           // Do Nothing
       }
    
       private void UpdateStandUpState()
       {
           // Do Nothing
       }
    
    #endregion

    #region Coroutines
    
    private IEnumerator IdleWaitInPosition()
    {
        // The float overload of Range gives any wait from 3 to 10 seconds.
        float waitTime = Random.Range(3f, 10f);
        yield return new WaitForSeconds(waitTime);

        // Leaves Idle only if no other transition happened during the wait.
        if (CurrentState == EnemyState.Idle)
        {
            CmdTransitionToState(EnemyState.Patrol);
        }
    }
    #endregion

    #region Destination + Speed
    
    private void ChooseNextDestination()
    {
        // Destination points are the colliders on destinationPointLayerMask within the search
        // radius.
        Collider[] destinationPoints = Physics.OverlapSphere(transform.position, destinationPointSearchRadius, destinationPointLayerMask);
        if (destinationPoints.Length == 0)
        {
            Debug.LogError("Enemy could not find any destination points within range. Going back to Idle");
            // Idle's wait coroutine tries Patrol again later.
            CmdTransitionToState(EnemyState.Idle);
            return;
        }
        
        // The integer overload of Range excludes the upper bound, so with 4 points the index runs
        // from 0 to 3.
        var randomIndex = Random.Range(0, destinationPoints.Length);
        var randomDestinationPointTransform = destinationPoints[randomIndex].transform;
        _agent.SetDestination(randomDestinationPointTransform.position);
    }

    private void ChangeEnemySpeed(float newSpeed)
    {
        _agent.speed = newSpeed;
    }
    
    #endregion
    
    #region Target Checking
    
    private bool IsClosestTargetRagdollOrDead(Transform closestTarget)
    {
        // Searches the target's parents for PlayerMovement; when none is found, the target counts
        // as valid.
        PlayerMovement playerMovement = closestTarget.GetComponentInParent<PlayerMovement>();
        if (playerMovement)
        {
            if (playerMovement.CurrentState == PlayerMovement.PlayerState.Ragdoll || 
                playerMovement.CurrentState == PlayerMovement.PlayerState.Death)
            {
                return true;
            }
        }


        return false;
    }

    #endregion

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, destinationPointSearchRadius);
    }
}
