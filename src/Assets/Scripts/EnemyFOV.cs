/*
 * Starts the inherited FindTargetsWithDelay coroutine when the component starts.
 */
using UnityEngine;

public class EnemyFOV : FOV
{
    private void Start()
    {
        StartCoroutine(FindTargetsWithDelay());
    }
}
