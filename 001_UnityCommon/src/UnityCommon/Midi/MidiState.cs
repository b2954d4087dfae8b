namespace UnityCommon.Midi
{
    /// <summary>
    /// Play state of a MidiFile and of each of its tracks.
    /// </summary>
    public enum MidiState
    {
        ACTIVE,
        ALLOCATED,
        DISABLED,
        DELETED,
        PAUSED
    }
}
