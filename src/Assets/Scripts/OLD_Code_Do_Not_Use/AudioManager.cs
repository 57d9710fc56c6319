/*
 * A scene-persistent FMOD audio singleton. The first instance registers itself, survives scene
 * loads and looks up the master, ambience and SFX buses, while any later instance destroys itself.
 * Each frame it pushes the three 0–1 volume fields to those buses. Other code plays positioned
 * one-shots through it, or starts and stops the one ambience event instance it tracks.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

public class AudioManager : MonoBehaviour
{
  private Bus masterBus;
  [Header("Volume")]
  [Range(0, 1)]
  public float masterVolume = 1;
  [Range(0, 1)]
  public float ambienceVolume = 1;
  [Range(0, 1)]
  public float sfxVolume = 1;
  private Bus ambienceBus;
  private Bus sfxBus;
  
  private EventInstance _ambienceEventInstance;

  public static AudioManager Instance { get; private set; }

  private void Awake()
  {
    // A second manager destroys its own GameObject and leaves Instance pointing at the first.
    if (Instance != null)
    {
      Destroy(gameObject);
      Debug.LogError("Found more than one audio manager in the scene");
      return;
    }

    Instance = this;
    DontDestroyOnLoad(gameObject);
    masterBus = RuntimeManager.GetBus("bus:/");
    ambienceBus = RuntimeManager.GetBus("bus:/Ambience");
    sfxBus = RuntimeManager.GetBus("bus:/SFX");
  }

  private void Update()
  {
    // Applied every frame, so a runtime change to the fields takes effect on the next Update.
    masterBus.setVolume(masterVolume);
    ambienceBus.setVolume(ambienceVolume);
    sfxBus.setVolume(sfxVolume);
  }

  public void PlayOneShot(EventReference sound, Vector3 worldPos)
  {
    RuntimeManager.PlayOneShot(sound, worldPos);
  }

  public EventInstance CreateEventInstance(EventReference eventReference)
  {
    return RuntimeManager.CreateInstance(eventReference);
  }

  public void InitializeAmbience(EventReference ambienceEventReference)
  {
    _ambienceEventInstance = CreateEventInstance(ambienceEventReference);
    _ambienceEventInstance.start();
  }

  public void DestroyAmbience()
  {
    // After clearHandle the handle is no longer valid, so a repeated call does nothing.
    if (_ambienceEventInstance.isValid())
    {
      _ambienceEventInstance.stop(STOP_MODE.IMMEDIATE);
      _ambienceEventInstance.release();
      _ambienceEventInstance.clearHandle();
    }
  }
}
