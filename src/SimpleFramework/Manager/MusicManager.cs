using System.Collections.Generic;
using UnityEngine;

namespace SimpleFramework.Manager
{
    public class MusicManager : MonoBehaviour
    {
        internal Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();

        public void Add(string key, AudioClip value)
        {
            sounds[key] = value;
        }
    }
}
