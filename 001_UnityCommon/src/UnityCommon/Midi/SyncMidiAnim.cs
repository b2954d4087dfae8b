/*
 * Drives an AnimRenderer2D from a MIDI track. Each frame it takes the track's current event, maps
 * a note-on's note number to an animation through the track instance's config, and switches to
 * that animation at the event's elapsed seconds scaled by BPMtimeScale. Events with no animation,
 * such as note-offs, fall back to DefaultAnimData. Setup runs when MidiManager reports a load, and
 * an unload drops the track instance.
 */
namespace UnityCommon.Midi
{
using System.Globalization;
using UnityCommon.Debugging;
using UnityCommon.Singleton;
using UnityCommon.Anim2D;

[UnityEngine.RequireComponent(typeof(AnimRenderer2D))]
public class SyncMidiAnim : UnityEngine.MonoBehaviour
{
	private AnimRenderer2D animrenderer;
	public MidiTrackInstance trackinstance;
	
	public UnityCommon.Anim2D.AnimData2D DefaultAnimData;

	/// <summary>
	/// Song BPM divided by the animation's "BPM" property. For example, 120 over 60 gives 2, so the
	/// animation plays twice as fast. It is 1 when the property is absent.
	/// </summary>
	float BPMtimeScale;

	MidiManager midimanager;


	/// <summary>
	/// Lets the first Update apply an animation even before the renderer has a controller; it is
	/// cleared once an animation is applied.
	/// </summary>
	bool firsttime = true;

	void Start() {
		midimanager = SingletonBehaviour<MidiManager>.Instance;
		midimanager.OnLoad += new MidiManager.OnLoadHandler(Instance_OnLoad);
		midimanager.OnUnload += new MidiManager.OnUnloadHandler(Instance_OnUnload);
		// Handles an already loaded manager right away instead of waiting for OnLoad.
		if(midimanager.IsLoaded)
			Instance_OnLoad();
	}

	void OnDestroy() {
		// Removal with fresh delegates works because delegates compare by target and method.
		if(midimanager) {
			midimanager.OnLoad -= new MidiManager.OnLoadHandler(Instance_OnLoad);
			midimanager.OnUnload -= new MidiManager.OnUnloadHandler(Instance_OnUnload);
		}
	}

	void Instance_OnLoad() {
		animrenderer = GetComponent<AnimRenderer2D>();

		if (!trackinstance)
			trackinstance = GetComponent<MidiTrackInstance>();
		
		ComputeBpmStuff(animrenderer.AnimData);
	}

	void Instance_OnUnload() {
		trackinstance = null;
	}

	void ComputeBpmStuff(AnimData2D animData) {
		string bpmstr; 
		float animBPM;
		if(animData != null && animData.Properties.TryGetValue("BPM", out bpmstr))
			animBPM = float.Parse(bpmstr, NumberStyles.Any, CultureInfo.InvariantCulture);
		else
			animBPM = midimanager.Midi.BPM;
		BPMtimeScale = midimanager.Midi.BPM / animBPM;
	}

	void Update()
	{
		if(animrenderer != null && (animrenderer.AnimController != null || firsttime == true)) {
			float newt = GetCurrentStateAnimationTime();
			AnimData2D newanim = GetCurrentStateAnimationData();
			if (newanim != animrenderer.AnimData || firsttime) {
				if (newanim == null) {
					// Switches to DefaultAnimData only when it is not already showing.
					if(animrenderer.AnimData != DefaultAnimData || firsttime) {
						if (DefaultAnimData != null) {
							firsttime = false;

							ComputeBpmStuff(DefaultAnimData);
							animrenderer.SetAnimData(DefaultAnimData,
								newt * BPMtimeScale);
							animrenderer.AnimController.TimeScale =
								BPMtimeScale;
						}
					}
				}
				else {
					firsttime = false;

					ComputeBpmStuff(newanim);
					animrenderer.SetAnimData(newanim, newt * BPMtimeScale);
					animrenderer.AnimController.TimeScale = BPMtimeScale;
				}
			}
			else {
					//there may be some slight differences in timing. this fixes that.
					float animdif = animrenderer.CurrentTime - newt;
					// Otherwise resyncs position and time scale only when drift exceeds half a
					// second, so small differences are left alone.
					if (UnityEngine.Mathf.Abs(animdif) > 0.5f) {
						animrenderer.AnimController.TimeScale = BPMtimeScale;
						animrenderer.CurrentTime = newt * BPMtimeScale;
					}
			}
		}
	}

	private AnimData2D GetCurrentStateAnimationData() {
		if(!trackinstance || (trackinstance.animtrack == null) || (trackinstance.animtrack.currentEvent() == null))
			return null;
		
		int curnote = trackinstance.animtrack.currentEvent().param1;
		
		int id = -1;
		for(int i = 0; i != trackinstance.AnimConfig.anims.Length; ++i) {
			if ( trackinstance.AnimConfig.anims[i].note == curnote) {
				id = i;
				break;
			}
		}

		AnimData2D result = null;

		// Only note-ons pick an animation; note-offs return null, so Update can fall back to
		// DefaultAnimData between notes.
		if(trackinstance.animtrack.currentEvent().type == 9) { // note on
			if(id < 0 || id >= trackinstance.AnimConfig.anims.Length) {
				Dbg.Assert(false,"no animation found for note #{0} in track '{1}'", curnote, trackinstance.AnimConfig.TrackName);
				return null;
			}



			result = trackinstance.AnimConfig.anims[id].anim;
		}
		return result;
	}

	private float GetCurrentStateAnimationTime() {
		if(!trackinstance || (trackinstance.animtrack == null) || (trackinstance.animtrack.currentEvent() == null))
			return 0.0f;
		
		// Seconds elapsed since the current event began, worked out from the song tempo and
		// position.
		return midimanager.Midi.getEventRelativeTime(trackinstance.animtrack);
	}
}

}
