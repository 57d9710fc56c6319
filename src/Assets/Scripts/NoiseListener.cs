/*
 * Base for listeners that react to a noise source and record where they last heard one.
 */
using UnityEngine;

public abstract class NoiseListener : MonoBehaviour
{
    public Vector3 lastHeardPosition { get; protected set; }

    public abstract void DetectNoise(Transform targetEmittingNoise);
}
