// Stand-in for the Master Audio asset (Dark Tonic, namespace DarkTonic.MasterAudio): sound groups, buses
// and playlists. Nothing is heard. A sound group is a GameObject with a MasterAudioGroup and one variation
// child (SoundGroupVariation + AudioSource); groups are made on the first play of a name, or beforehand by
// the host with CreateGroup. What was played and fired is kept in public static lists.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public class AudioGroupInfo
        {
            public MasterAudioGroup Group;
        }

        public static readonly List<string> PlayedSounds = new List<string>();
        public static readonly List<string> FiredCustomEvents = new List<string>();
        public static float PlaylistMasterVolume = 1f;
        public static readonly List<GroupBus> GroupBuses = new List<GroupBus>();
        public static readonly Dictionary<string, AudioGroupInfo> AudioSourcesBySoundType = new Dictionary<string, AudioGroupInfo>();

        // Makes (or remakes, if its object was destroyed) the group of that name; it persists across scenes.
        public static MasterAudioGroup CreateGroup(string name, AudioClip clip = null)
        {
            AudioGroupInfo info;
            if (AudioSourcesBySoundType.TryGetValue(name, out info) && info.Group)
                return info.Group;
            GameObject groupObject = new GameObject(name);
            DontDestroyOnLoad(groupObject);
            MasterAudioGroup group = groupObject.AddComponent<MasterAudioGroup>();
            GameObject variationObject = new GameObject(name);
            variationObject.transform.parent = groupObject.transform;
            variationObject.AddComponent<AudioSource>().clip = clip;
            group.groupVariations.Add(variationObject.AddComponent<SoundGroupVariation>());
            AudioSourcesBySoundType[name] = new AudioGroupInfo { Group = group };
            return group;
        }

        public static PlaySoundResult PlaySound(string sType)
        {
            PlayedSounds.Add(sType);
            MasterAudioGroup group = CreateGroup(sType);
            SoundGroupVariation variation = group.groupVariations[group.nextVariation];
            group.nextVariation = (group.nextVariation + 1) % group.groupVariations.Count;
            variation.Play();
            return new PlaySoundResult { ActingVariation = variation, SoundPlayed = true };
        }

        public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition)
        {
            PlaySoundResult result = PlaySound(sType);
            result.ActingVariation.transform.position = sourcePosition;
            return result;
        }

        public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition)
        {
            return PlaySound3DAtVector3(sType, sourcePosition).SoundPlayed;
        }

        // Stops every variation of the group (the fade itself is not heard here).
        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            AudioGroupInfo info;
            if (AudioSourcesBySoundType.TryGetValue(sType, out info) && info.Group)
            {
                foreach (SoundGroupVariation variation in info.Group.groupVariations)
                    variation.Stop();
            }
        }

        public static void FireCustomEvent(string customEventName, Vector3 eventOrigin, bool logDupe = true)
        {
            FiredCustomEvents.Add(customEventName);
        }

        // Variations are chosen in turn; refilling starts the turn again.
        public static void RefillSoundGroupPool(string sType)
        {
            AudioGroupInfo info;
            if (AudioSourcesBySoundType.TryGetValue(sType, out info) && info.Group)
                info.Group.nextVariation = 0;
        }
    }

    public class MasterAudioGroup : MonoBehaviour
    {
        public List<SoundGroupVariation> groupVariations = new List<SoundGroupVariation>();
        public float groupMasterVolume = 1f;
        internal int nextVariation;
    }

    public class SoundGroupVariation : MonoBehaviour
    {
        bool playing;

        public bool IsPlaying
        {
            get { return playing; }
        }

        internal void Play()
        {
            playing = true;
            GetComponent<AudioSource>().Play();
        }

        public void Stop(bool stopEndDetection = false)
        {
            playing = false;
            GetComponent<AudioSource>().Stop();
        }
    }

    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation;
        public bool SoundPlayed;
    }

    [System.Serializable]
    public class GroupBus
    {
        public string busName;
        public float volume = 1f;
    }

    public class PlaylistController : MonoBehaviour
    {
        static readonly List<PlaylistController> instances = new List<PlaylistController>();

        // The controllers of live objects.
        public static List<PlaylistController> Instances
        {
            get
            {
                instances.RemoveAll(p => !p);
                return instances;
            }
        }

        public bool ControllerIsReady { get; private set; }

        void Awake()
        {
            instances.Add(this);
        }

        void Start()
        {
            ControllerIsReady = true;
        }

        void OnDestroy()
        {
            instances.Remove(this);
        }
    }
}
