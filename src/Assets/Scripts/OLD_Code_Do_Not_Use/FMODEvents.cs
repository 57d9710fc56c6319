/*
 * A singleton holding the FMOD event references assigned in the inspector, which other code reads
 * through FMODEvents.Instance. A second instance logs an error and destroys itself.
 */
using UnityEngine;
using FMODUnity;

public class FMODEvents : MonoBehaviour
{
  /// <summary>
  /// field: targets the auto-properties' backing fields, so they serialize and show in the
  /// inspector while their setters stay private.
  /// </summary>
  [field: Header("Dungeon Ambience")]
  [field: SerializeField] public EventReference dungeonAmbience { get; private set; }
  
  [field: Header("Player SFX")]
  [field: SerializeField] public EventReference playerFootsteps { get; private set; }
  
  [field: Header("Enemy SFX")]
  [field: SerializeField] public EventReference enemyFootsteps { get; private set; }
  [field: SerializeField] public EventReference enemyNoiseHeard { get; private set; }
  [field: SerializeField] public EventReference enemyChaseStarted { get; private set; }
  
  [field: Header("Item SFX")]
  [field: SerializeField] public EventReference itemPickUp { get; private set; }
  [field: SerializeField] public EventReference weaponHit { get; private set; }
  
  
  


  public static FMODEvents Instance { get; private set; }

  private void Awake()
  {
    if (Instance != null)
    {
      Debug.LogError("Found more than one FMOD Events instance in the scene.");
      Destroy(gameObject);
      return;
    }

    // Unlike AudioManager, this object is not kept across scene loads.
    Instance = this;
  }
}
