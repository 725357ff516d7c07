/*
 * Asset holding the clips that SoundManager loads in bulk, keyed by clip name.
 */
using UnityEngine;

namespace Util.Sounds
{
    public class SoundsObject : ScriptableObject
    {
        public AudioClip[] Sounds;
    }
}
