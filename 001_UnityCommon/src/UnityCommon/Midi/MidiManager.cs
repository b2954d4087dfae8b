using UnityEngine;
using UnityCommon.Singleton;

namespace UnityCommon.Midi
{
    /// <summary>
    /// Owns the one MidiFile that plays the current island's song. The tracks read from the file
    /// are templates: they stay disabled, and each MidiTrackInstance plays its own copy.
    /// </summary>
    public class MidiManager : SingletonBehaviour<MidiManager>
    {
        public delegate void OnLoadHandler();
        public delegate void OnUnloadHandler();

        public event OnLoadHandler OnLoad;
        public event OnUnloadHandler OnUnload;

        private MidiFile midi;
        private float startTime = -1f;

        public bool IsLoaded { get; private set; }

        public MidiFile Midi
        {
            get
            {
                if (midi == null)
                {
                    midi = GetComponent<MidiFile>();
                    if (midi == null)
                    {
                        midi = gameObject.AddComponent<MidiFile>();
                    }
                }
                return midi;
            }
        }

        /// <summary>
        /// Reads the song, then tells listeners (track instances, anim syncs) so they can take
        /// their tracks. startTime is in quarter notes and is used by Play.
        /// </summary>
        public void Load(TextAsset midiData, float startTime, bool play)
        {
            if (IsLoaded)
            {
                Unload();
            }
            // No song data (an island whose data names no MIDI file) loads as a song without tracks.
            if (midiData != null)
            {
                Midi.readMidi(midiData);
            }
            for (int i = 0; i < Midi.tracks(); i++)
            {
                Midi.track(i).setDisabled();
            }
            this.startTime = startTime;
            IsLoaded = true;
            if (OnLoad != null)
            {
                OnLoad();
            }
            if (play)
            {
                Play();
            }
        }

        public void Play()
        {
            if (IsLoaded)
            {
                Midi.play(startTime);
            }
        }

        /// <summary>
        /// Listeners release their tracks first, then the song and its instrument banks are dropped.
        /// </summary>
        public void Unload()
        {
            if (!IsLoaded)
            {
                return;
            }
            if (OnUnload != null)
            {
                OnUnload();
            }
            Midi.deleteActive();
            IsLoaded = false;
        }

        public void SetVolumeScale(float scale)
        {
            Midi.setVolumeScale(scale);
        }
    }
}
