using UnityEngine;
using UnityCommon.Anim2D;
using UnityCommon.Midi;

/// <summary>
/// How a monster looks and sings on one island: its idle and sleep animations and the MIDI note
/// setup its track plays with. Loaded on demand through MonsterIslandDataStatic.IslandMonsterData.
/// </summary>
public class MonsterDataIsland : ScriptableObject
{
    public AnimData2D DefaultAnimation;

    public AnimData2D SleepAnimation;

    public MidiTrackNoteConfig NoteConfig;

    public MidiTrackAnimConfig AnimConfig;
}
