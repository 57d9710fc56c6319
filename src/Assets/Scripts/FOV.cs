/*
 * Every delay seconds, once its coroutine is started, picks the nearest target-mask collider
 * inside a radius and a view cone whose straight line from here crosses no obstacle-mask collider.
 * Others read the pick from closestTarget, and FindTargetsWithDelay does nothing until someone
 * starts it.
 */
using System.Collections;
using UnityEngine;

public class FOV : MonoBehaviour
{
    [Header("FOV Settings")]
    [SerializeField] private float viewRadius;
    [Range(0, 360)]
    [SerializeField] private float viewAngle;
    [SerializeField] private float delay;
    [SerializeField] private LayerMask targetMask;
    [SerializeField] private LayerMask obstacleMask;

    public Transform closestTarget { get; private set; }

    #region Coroutines

    public IEnumerator FindTargetsWithDelay()
    {
        while (true)
        {
            yield return new WaitForSeconds(delay);
            FindClosestVisibleTarget();
        }
    }

    #endregion

    private void FindClosestVisibleTarget()
    {
        // Reset first, so a check with no visible target leaves null.
        closestTarget = null;
        float closestDistance = float.MaxValue;

        foreach (Collider targetCollider in Physics.OverlapSphere(transform.position, viewRadius, targetMask))
        {
            Transform target = targetCollider.transform;
            Vector3 directionToTarget = (target.position - transform.position).normalized;
            // The cone is split evenly around forward: with viewAngle 120, a target 61° off
            // forward is skipped.
            if (Vector3.Angle(transform.forward, directionToTarget) > viewAngle / 2)
            {
                continue;
            }

            float distanceToTarget = Vector3.Distance(transform.position, target.position);
            // A blocked target is passed over, but a farther clear one can still win.
            if (!Physics.Raycast(transform.position, directionToTarget, out _, distanceToTarget, obstacleMask) && distanceToTarget < closestDistance)
            {
                closestDistance = distanceToTarget;
                closestTarget = target;
            }
        }
    }
}
