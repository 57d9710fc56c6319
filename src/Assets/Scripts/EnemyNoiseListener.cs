/*
 * Turns noises reported through DetectNoise into enemy states. The noise position is always
 * recorded, and the current state then decides what follows. States in the ignore-noise list do
 * nothing more, and states in the ignore-wait list go straight to InvestigateNoise. All other
 * states enter WaitAfterNoise, whose initializer runs WaitBeforeInvestigatingSound to move to
 * InvestigateNoise after the configured delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyNoiseListener : NoiseListener
{
    #region Components

    private EnemyMovement _enemyMovement;

    #endregion

    [Header("Enemy Noise Listener Settings")]
    [SerializeField] private float waitBeforeInvestigatingSoundDelay;
    [SerializeField] private List<EnemyMovement.EnemyState> ignoreNoiseStates;
    [SerializeField] private List<EnemyMovement.EnemyState> ignoreWaitStates;
    
    private void Start()
    {
        // Assigned in Start, so DetectNoise relies on this component having started.
        _enemyMovement = GetComponent<EnemyMovement>();
    }

    
    // Override ----------
    public override void DetectNoise(Transform targetEmittingNoise)
    {
        // Recorded before the state checks, so even an ignored noise moves the spot
        // InvestigateNoise walks to.
        lastHeardPosition = targetEmittingNoise.position;
        
        Debug.Log("Detect Noise");

        // Ignore the noise in states that should not react to it.
        if (ignoreNoiseStates.Contains(_enemyMovement.CurrentState))
        {
            // A state in both lists ends here and ignores the noise, because this check runs
            // first.
            Debug.Log("Ignoring Noise");
            return;
        }
        
        // Skip waiting in states that investigate the noise right away.
        if (ignoreWaitStates.Contains(_enemyMovement.CurrentState))
        {
            Debug.Log("Ignoring Wait for noise");
            _enemyMovement.CmdTransitionToState(EnemyMovement.EnemyState.InvestigateNoise);
            return;
        }
        
        Debug.Log("Enemy Detected Sound!");
        _enemyMovement.CmdTransitionToState(EnemyMovement.EnemyState.WaitAfterNoise);
    }
    // --------------------

    #region Coroutines

    public IEnumerator WaitBeforeInvestigatingSound()
    {
        // Transitions without checking the state; EnemyMovement stops this coroutine on entering
        // Ragdoll.
        yield return new WaitForSeconds(waitBeforeInvestigatingSoundDelay);
        _enemyMovement.CmdTransitionToState(EnemyMovement.EnemyState.InvestigateNoise);
    }

    #endregion
}
