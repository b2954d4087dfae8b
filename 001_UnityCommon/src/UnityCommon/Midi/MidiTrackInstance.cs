/*
 * Serializable inspector entries that pair a MIDI note number with an asset: an audio clip, or a
 * 2D animation.
 */
using System;
using UnityEngine;
using UnityCommon.Debugging;


using UnityCommon.Anim2D;


namespace UnityCommon.Midi
{
[Serializable]
[AdvancedInspector.AdvancedInspector(true)]
public class MidiNoteConfig {
	[AdvancedInspector.Inspect][AdvancedInspector.Descriptor(Name="Sound")]
	public AudioClip instrument;
	[AdvancedInspector.Inspect]
	public int note;
}

[Serializable]
[AdvancedInspector.AdvancedInspector(true)]
public class MidiAnimConfig {
	[AdvancedInspector.Inspect][AdvancedInspector.Descriptor(Name="Animation")]
	public AnimData2D anim;
	/// <summary>
	/// Matched against param1 of a track's current event.
	/// </summary>
	[AdvancedInspector.Inspect]
	public int note;
}

}
