// Stand-in for FMOD for Unity (FMOD Studio's runtime; no registry serves it): buses keep their
// volume, and what would sound is logged instead of played.
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public class Bus
    {
        private float _volume = 1f;

        public void setVolume(float volume) => _volume = volume;

        public void getVolume(out float volume) => volume = _volume;
    }

    public struct EventInstance
    {
        private string _path;

        internal EventInstance(string path) => _path = path;

        public bool isValid() => _path != null;

        public void start() => Debug.Log($"FMOD starts {_path}");

        public void stop(STOP_MODE mode) => Debug.Log($"FMOD stops {_path} ({mode})");

        public void release() => Debug.Log($"FMOD releases {_path}");

        public void clearHandle() => _path = null;
    }
}

namespace FMODUnity
{
    public struct EventReference
    {
        public string Path;
    }

    public static class RuntimeManager
    {
        private static readonly Dictionary<string, Bus> Buses = new Dictionary<string, Bus>();

        /// <summary>
        /// Any path gives a bus here, made on first request and kept afterwards; FMOD for Unity
        /// throws for a path the loaded banks lack.
        /// </summary>
        public static Bus GetBus(string path) => Buses.TryGetValue(path, out Bus bus) ? bus : Buses[path] = new Bus();

        public static void PlayOneShot(EventReference eventReference, Vector3 position) => Debug.Log($"FMOD plays {eventReference.Path} at {position}");

        public static EventInstance CreateInstance(EventReference eventReference) => new EventInstance(eventReference.Path);
    }
}
