// A stand-in for the Unity engine: sound clips and sources. A played clip is printed.
using System;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            if (clip)
                Console.WriteLine("Sound: " + clip.name);
        }
    }
}

// The scripts name this namespace and use none of its types.
namespace UnityEngine.Audio
{
    internal class Placeholder { }
}
