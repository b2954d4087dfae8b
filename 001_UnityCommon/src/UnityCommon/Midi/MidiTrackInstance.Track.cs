using UnityEngine;
using UnityCommon.Singleton;

namespace UnityCommon.Midi
{
    /// <summary>
    /// Gives one object (a singing monster) its own playing copy of a song track, with its own
    /// sample bank, volume and mute, and follows a second track (animtrack) that SyncMidiAnim reads
    /// to pick animations. Init takes the tracks once the song is loaded; a later song load or
    /// unload takes or drops them again.
    /// </summary>
    public class MidiTrackInstance : MonoBehaviour
    {
        public MidiTrackNoteConfig NoteConfig;
        public MidiTrackAnimConfig AnimConfig;

        /// <summary>
        /// This object's copy of the note track; null until Init finds the track in the song.
        /// </summary>
        public MidiTrack track;

        /// <summary>
        /// The song's animation track, shared and never played; only its current event is read.
        /// </summary>
        public MidiTrack animtrack;

        private bool isMuted;
        private float volume = 1f;
        private MidiManager manager;

        public bool IsMuted
        {
            get { return isMuted; }
            set
            {
                isMuted = value;
                if (track != null)
                {
                    manager.Midi.muteTrack(track, isMuted);
                }
            }
        }

        /// <summary>
        /// 0 to 1.
        /// </summary>
        public float Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                if (track != null)
                {
                    manager.Midi.setTrackVolume(track, volume);
                }
            }
        }

        public void Init()
        {
            if (manager == null)
            {
                manager = SingletonBehaviour<MidiManager>.Instance;
                manager.OnLoad += OnMidiLoad;
                manager.OnUnload += OnMidiUnload;
            }
            if (manager.IsLoaded)
            {
                OnMidiLoad();
            }
        }

        private void OnMidiLoad()
        {
            ReleaseTracks();
            MidiFile midi = manager.Midi;
            if (AnimConfig != null)
            {
                int animIndex = midi.findTrack(AnimConfig.TrackName);
                if (animIndex >= 0)
                {
                    animtrack = midi.track(animIndex);
                }
            }
            if (NoteConfig == null)
            {
                return;
            }
            int noteIndex = midi.findTrack(NoteConfig.TrackName);
            if (noteIndex < 0)
            {
                return;
            }
            int index = midi.duplicateTrack(midi.track(noteIndex));
            track = midi.track(index);
            track.obj = gameObject;
            midi.allocateNewInstrumentBank(index, NoteConfig.TrackName);
            for (int i = 0; i < NoteConfig.notes.Length; i++)
            {
                midi.loadInstrument(track, NoteConfig.notes[i].note, NoteConfig.notes[i].instrument);
            }
            track.setActive();
            midi.setTrackVolume(track, volume);
            midi.muteTrack(track, isMuted);
        }

        private void OnMidiUnload()
        {
            ReleaseTracks();
        }

        /// <summary>
        /// Stops this object's notes and frees its track slot for the next copy.
        /// </summary>
        private void ReleaseTracks()
        {
            if (track != null)
            {
                manager.Midi.releaseTrack(track);
                track.setDeleted();
                track = null;
            }
            animtrack = null;
        }

        private void OnDestroy()
        {
            if (manager != null)
            {
                manager.OnLoad -= OnMidiLoad;
                manager.OnUnload -= OnMidiUnload;
                ReleaseTracks();
            }
        }
    }
}
