// Stand-in for Unity's navigation (part of Unity's engine; no registry serves it).
namespace UnityEngine.AI;

// Walks straight to its destination at its speed each frame, facing its way.
public class NavMeshAgent : Behaviour
{
    public float speed;
    public Vector3 destination { get; private set; }
    public bool hasPath { get; private set; }

    public bool SetDestination(Vector3 target)
    {
        destination = target;
        hasPath = Vector3.Distance(transform.position, target) > 0f;
        return true;
    }

    internal void Move()
    {
        if (!enabled || !hasPath)
        {
            return;
        }

        Vector3 way = destination - transform.position;
        float step = speed * Time.deltaTime;
        transform.forward = new Vector3(way.x, 0f, way.z);
        hasPath = way.magnitude > step;
        transform.position = hasPath ? transform.position + way.normalized * step : destination;
    }
}
