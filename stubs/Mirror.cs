// Stand-in for Mirror (networking; no registry serves it). One process is both server and client:
// a [Command] runs in place and a [SyncVar] is a plain field.
using System;
using UnityEngine;

namespace Mirror;

public class NetworkBehaviour : MonoBehaviour
{
    // Set by the host (Host.Set) on the local player's objects.
    public bool isLocalPlayer { get; private set; }
    // Off on a client's copy (Host.Set).
    public bool isServer { get; private set; } = true;
}

public class SyncVarAttribute : Attribute { }

public class CommandAttribute : Attribute
{
    public bool requiresAuthority = true;
}
