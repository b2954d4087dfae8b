using System;

namespace UnityCommon.Midi
{
    /// <summary>
    /// The samples one instrument track of a song plays, by note number.
    /// </summary>
    [Serializable]
    public class MidiTrackNoteConfig
    {
        public string TrackName;
        public MidiNoteConfig[] notes = new MidiNoteConfig[0];
    }

    /// <summary>
    /// The animations a character shows for the notes of one animation track of a song.
    /// </summary>
    [Serializable]
    public class MidiTrackAnimConfig
    {
        public string TrackName;
        public MidiAnimConfig[] anims = new MidiAnimConfig[0];
    }
}
