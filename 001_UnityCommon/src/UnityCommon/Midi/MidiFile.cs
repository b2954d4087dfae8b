namespace UnityCommon.Midi
{
		
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityCommon.Debugging;
using UnityCommon.Util.std;

/// <summary>
/// Position on the audio clock, counted in samples at 44100 per second.
/// </summary>
public struct SoundTimeStamp
{
	// the exact sample time 
	// (could be HUGE when using the audio device clock in a 24/7/365 game, so long is recommended)
	public long stuff; 
	public SoundTimeStamp(long t)
	{
		stuff = t;
	}
	/// <summary>
	/// Positive when t2 is later than this stamp.
	/// </summary>
	public long timeDifference(SoundTimeStamp t2)
	{
		return t2.stuff - stuff;
	}
	
	public SoundTimeStamp getFutureStamp(long delta)
	{
		return new SoundTimeStamp(stuff + delta);
	}
}

public class MidiSampleBank
{
	public string name;
	public AudioClip[] sample = new AudioClip[128];
	public float vol = 1.0f;
}

public class MidiActiveNote
{
	public float pitch;
	public float vol;
	public GameObject obj;
	public AudioSource handle;
	public MidiActiveNote()
	{
		obj = new GameObject();
		obj.name = "MidiActiveNote";
		GameObject.DontDestroyOnLoad(obj);
		handle = obj.AddComponent<AudioSource>();
		handle.rolloffMode = AudioRolloffMode.Logarithmic;
		handle.minDistance = 5.0f;
		handle.maxDistance = 500.0f;
		handle.ignoreListenerVolume = true;
		handle.spatialBlend = 1.0f;
	}
	~MidiActiveNote()
	{
		handle = null;
		obj = null;
	}
}


/// <summary>
/// Sorted by time alone. Events with equal times keep no guaranteed order after List.Sort.
/// </summary>
public class MidiEvent : IComparable<MidiEvent>
{
	public int type;		// note on/off, etc.
	public int param1;	// could be pitch, could be tempo val, etc.
	public int param2;	// could be volume, could be time signature, etc.
	public float time;		// in quarter notes
	public MidiEvent(float t, int ty, int p1, int p2)
	{
		time = t;
		type = ty;
		param1 = p1;
		param2 = p2;
	}
		
	public int CompareTo(MidiEvent otherEvent)
	{
		if (otherEvent == null)
			return 1;
	
		return this.time.CompareTo(otherEvent.time);
	}
}

public class MidiTrack
{
	public MidiState status_ = MidiState.ACTIVE;
	public List<MidiEvent> events_ = new List<MidiEvent>();
	public int currentLocation_;
	public MidiEvent currentEvent_;
	public byte[] midiData_;
	public List<MidiActiveNote> note_ = new List<MidiActiveNote>();
	public float volume_ = 1.0f;
	public float pitch_ = 1.0f;
	public string name_;
	public float loopStart_ = -1; // in quarter notes
	public float loopEnd_ = -1; // in quarter notes
	public int instrumentBank_ = -1;
	public int trackindex;
	public GameObject obj;
	internal bool muted_ = false;
	public string name() { return name_;}
	public MidiState status() { return status_;}
	public void setAllocated() {
		status_ = MidiState.ALLOCATED;
	}
	public void setActive() {
		status_ = MidiState.ACTIVE;
	}
	public void setDisabled() {
		status_ = MidiState.DISABLED;
	}
	public void setDeleted() {
		status_ = MidiState.DELETED;
	}

	public int instrument() { return instrumentBank_;}
	public MidiEvent currentEvent() { return currentEvent_;}
	public float loopStart() { return loopStart_;}
	public float loopEnd() { return loopEnd_;}

	/// <summary>
	/// The shallow copy shares the event list and the loop settings with the source. Only the
	/// playing-note list is new, so the copy never stops the source's sounds.
	/// </summary>
	public MidiTrack cloneTrack()
	{
		MidiTrack result = (MidiTrack)this.MemberwiseClone();
		result.note_ = new List<MidiActiveNote>();
		return result;
	}

}

public class MidiFile : MonoBehaviour
{
	
// variables
	int midiFormat_;					// 0, 1, or 2
	int quarter_;						// ticks per quarter note
	float currentTime_;					// the current position in the file, in quarter notes
	float midiTempo_;					// the current seconds per quarter note the file defines
	float combinedTempo_;				// the current tempo, with the play rate applied
	float rate_;						// the current global rate

	float volume_;
	float pitch_;

	float fade_;
	float fade_speed_;
	float fadeTarget_;

	float loopStart_; // in quarter notes
	float loopEnd_; // in quarter notes
	float currentLoopEnd_;
	
	float firstEvent_; // time in quarter notes of the first event, for automatically defining loopStart_
	float lastEvent_; // time in quarter notes of the last event, for automatically defining loopEnd_
	MidiState state_;

	const float MIDI_DELAY = 0.5f; //This is how far ahead to schedule the notes. 0.5f = half a second ahead

	SoundTimeStamp soundStartTime_ = new SoundTimeStamp(0); // 0 time for the song, independent of the clock
	SoundTimeStamp lastUpdatedTime_ = new SoundTimeStamp(0);

	List<pair<float, float>> skipPoints = new List<pair<float, float>>(); // start and end points for skipping

	List<MidiSampleBank> instrument_ = new List<MidiSampleBank>();
	List<MidiTrack> tracks_ = new List<MidiTrack>();

	List<MidiActiveNote> notePool = new List<MidiActiveNote>();

	float volumeScale = 1f;

	// code

	public MidiFile()
	{
		rate_ = 1.0f;
		quarter_ = 0;
		state_ = MidiState.DISABLED;
		volume_ = pitch_ = 1.0f;
		loopStart_ = loopEnd_ = -1;
		
		firstEvent_ = lastEvent_ = 0;
	}
	
	void Awake()
	{

	}
	
	void Start()
	{

	}

    void OnEnable() {
        OnApplicationFocus();
    }

    void OnApplicationPause(bool pause) {
        if (pause) {} else {
            OnApplicationFocus();
        }

    }

    void OnApplicationFocus() {
	}

	void OnDisable() {
    }
	
	void LateUpdate()
	{
		tick();
	}

	public void setLoopStart(float start)
	{
		loopStart_ = start;
	}

	public void setLoopEnd(float end)
	{
		loopEnd_ = end;
	}
	
	// returns the index of the new track
	public int duplicateTrack(MidiTrack track)
	{
		int i = -1;
		for(int j = 0; j < tracks_.Count; j++) {
			if(tracks_[j].status() == MidiState.DELETED) {
				i = j;
				break;
			}
		}
		if(i == -1) {
			i = tracks_.Count;
			tracks_.Add(new MidiTrack());
			tracks_[tracks_.Count - 1].trackindex = tracks_.Count - 1;
		}
		tracks_[i] = track.cloneTrack();
		tracks_[i].trackindex = i;
		return i;
	}

	public void releaseTrack(MidiTrack track)
	{
		track.setDisabled();
		track.trackindex = -1;
		// Always removes index 0, once per note held at the start, so the list ends up empty
		// without shifting problems.
		for(int i = track.note_.Count; i > 0; --i)
			deleteNote(track, 0);
	}
	
	// returns the current event
	MidiEvent getCurrentEvent(int track)
	{
		return tracks_[track].currentEvent_;
	}
	
	// returns the amount of seconds since the start of the current event
	public float getEventRelativeTime(MidiTrack track)
	{
		int i = track.trackindex;
		return getEventRelativeTime(i);
	}
	float getEventRelativeTime(int track)
	{
		// Current time minus event time, both in quarter notes, times seconds per quarter, gives
		// seconds. Example: 0.5 quarter at 0.5 s per quarter gives 0.25 s.
		return combinedTempo_ * (currentTime_ - tracks_[track].currentEvent_.time);
	}
	
	// returns the absolute time of the start of this event
	double getEventAbsoluteTime(int track)
	{
		return soundStartTime_.stuff / 44100.0 + combinedTempo_ * tracks_[track].currentEvent_.time;
	}
	
	// returns the number of tracks
	public int tracks()
	{
		return tracks_.Count;
	}

	public MidiTrack track(int index)
	{
		return tracks_[index];
	}
	
	// play the song using the current time
	public void play()
	{
		play(-1.0f);
	}
	float getPlayRate()
	{
		return rate_;
	}


	public float firstEvent() { return firstEvent_;} //in quarter notes
	public float lastEvent() { return lastEvent_;} //in quarter notes
	public float loopStart() { return loopStart_;} //in quarter notes
	public float loopEnd() { return loopEnd_;} //in quarter notes

	public void tick()
	{
		// check for finished task
		bool killme = true;
		for(int i = 0; i < tracks_.Count; i++)
		{
			MidiTrack t = tracks_[i];
			if(t.status() == MidiState.ACTIVE && !t.muted_)
			{
				killme = false;
				break;
			}
		}
		// A paused song is never stopped here, even when every track is muted or inactive.
		if(killme && state_ != MidiState.PAUSED)
			stop();

		// update time based on sound position only - not affected by framerate
		updateCurrentTime(new SoundTimeStamp((long)(AudioSettings.dspTime * 44100.0)));
	}

	~MidiFile()
	{
	}

	// count the number of notes within a time range
	public int countNotes(MidiTrack track, float start, float end)
	{
		int total = 0;
		for(int i = 0; i < track.events_.Count; i++)
		{
			if(track.events_[i].type == 9 && track.events_[i].time >= start && track.events_[i].time < end)
				total++;
		}
		return total;
	}

	// find the next note's off event and count to that
	public float nextNoteEnd(MidiTrack track, float start, float end)
	{
		for(int i = 0; i < track.events_.Count; i++)
		{
			if(track.events_[i].type == 8 && track.events_[i].time >= start)
				return combinedTempo_ * (end-track.events_[i].time);
		}
		return 0;
	}

	public int findInstrument(string name)
	{
		int result = -1;
		for(int i = 0; i < instrument_.Count; i++)
		{
			if(instrument_[i].name == name)
				return i;
		}
		return result;
	}

	public void allocateNewInstrumentBank(int trackIndex, string trackName=null) {
		Dbg.Assert(tracks_[trackIndex].instrumentBank_ == -1,"allocating more than one sample bank for a single track, track {0} was already allocated to bank {1}", trackIndex, tracks_[trackIndex].instrumentBank_);
		tracks_[trackIndex].instrumentBank_ = instrument_.Count;

		var bank = new MidiSampleBank();
		if(trackName != null)
			bank.name = trackName;
		instrument_.Add(bank);

	}

	public void readMidi(TextAsset midiFile)
	{
		int i;
		int j;
		deleteActive();
		tick();
		using(MemoryStream midiMem = new MemoryStream(midiFile.bytes)) {

			byte[] buf = new byte[8];
		
			// check for header
			midiMem.Read(buf,0,8);
			if(buf[0] != 'M' || buf[1] != 'T' || buf[2] != 'h' || buf[3] != 'd') {
				SOLVEDEXDebug.Log((String.Format("bad midi header in {0} ='{1}'\n", midiFile.name, buf)));
				midiMem.Close();
				return;
			}
		
			midiMem.Read(buf,0,6);
			// Header fields are big-endian 16-bit values. Bytes 0x00 0x60 give 96 ticks per
			// quarter.
			midiFormat_ = buf[1] + (buf[0] << 8);
			int tracks = buf[3] + (buf[2] << 8);
			// Format 0 packs all channels into one chunk. Its events are spread over 16 tracks by
			// channel number, so the list must have room for 16.
			if(midiFormat_ == 0)
				tracks_.Capacity = 16;
			else
				tracks_.Capacity = tracks;
			quarter_ = buf[5] + (buf[4] << 8);
			SOLVEDEXDebug.Log(String.Format("midi format:{0}, tracks: {1}, quarter note length {2}\n", midiFormat_, tracks, quarter_));
			for(i = 0; i < tracks; i++) {

				// allocate a track
				tracks_.Add(new MidiTrack());
			
				// check for track header
				midiMem.Read(buf,0,8);
				if(buf[0] != 'M' || buf[1] != 'T' || buf[2] != 'r' || buf[3] != 'k') {
					SOLVEDEXDebug.Log(String.Format("bad track header in {0} for track {1}\n", midiFile.name, i));
					midiMem.Close();
					return;
				}

				// fill in track size
				int trackSize = buf[7] + (buf[6] << 8) + (buf[5] << 16) + (buf[4] << 24);
				tracks_[i].midiData_ = new byte[trackSize];
				tracks_[i].trackindex = i;

				// read in track data
				midiMem.Read(tracks_[i].midiData_, 0, trackSize);
			}
			if(midiFormat_ == 0) {
				while(tracks_.Count < 16) {
					tracks_.Add(new MidiTrack());
					tracks_[tracks_.Count - 1].trackindex = tracks_.Count - 1;
				}
			}
			
			loopStart_ = loopEnd_ = -1;

			midiTempo_ = 0.5f;
			firstEvent_ = 999999;
			lastEvent_ = 0;
			
			// now process the events
			SOLVEDEXDebug.Log(String.Format("number of tracks: {0}\n", tracks));
			for(i = 0; i < tracks; i++) {
				int ticks = 0;		// ticks gets added to upon every event
				byte byteCommand = 0xFF;
				int track = 0;
				MidiTrack t = tracks_[i];
				for(j = 0; j < t.midiData_.Length; )
				{
					// read in ticks since the last event
					int variableLengthValue = 0;
					// Variable-length delta: 7 bits per byte, and the high bit means more bytes
					// follow. Bytes 0x81 0x00 give 128 ticks.
					do
					{
						variableLengthValue = (variableLengthValue << 7) + ((t.midiData_[j] & 0x7f));
					} while (t.midiData_[j++] >= 0x80);
					ticks += variableLengthValue;

					byte command = 0;
					// A byte below 0x80 means running status: the previous status byte is reused
					// and no byte is consumed.
					if(t.midiData_[j] >= 0x80)
					{
						byteCommand = t.midiData_[j++];
						command = (byte)(byteCommand >> 4);
					}
			
					// The channel-message kind is kept across running status, so data-only events
					// are still dispatched by the last kind.
					if(command >= 0x8 && command < 0xf)
						track = command;

					// stepping calculation based upon command
					int step = 2;

					if(command == 0xf)
					{
						if( (byteCommand & 0xf) == 0xF)
						{
							byte metaTrack = t.midiData_[j];
							int metaLength = t.midiData_[j+1];
							step = 2 + metaLength;
							if(metaTrack == 0x51)
								midiTempo_ = (t.midiData_[j+2]*65536 + t.midiData_[j+3]*256 + t.midiData_[j+4])/1000000.0f;
							else if(metaTrack == 0x03)
								t.name_ = Encoding.ASCII.GetString(t.midiData_, j+2, metaLength);
							else if(metaTrack == 0x06 && metaLength == 1)
							{
								// Marker events "[" and "]" set loop points for the track. The
								// song loop takes the earliest start and the latest end across
								// tracks.
								if(t.midiData_[j+2] == 91) // [
								{
									t.loopStart_ = ticks * 1.0f/quarter_;
									if(t.loopStart_ < loopStart_ || loopStart_ == -1)
										loopStart_ = t.loopStart_;
								}
								else if(t.midiData_[j+2] == 93) // ]
								{
									t.loopEnd_ = ticks * 1.0f/quarter_;
									if(t.loopEnd_ > loopEnd_ || loopEnd_ == -1)
										loopEnd_ = t.loopEnd_;
								}
							}
						}
						else if((byteCommand & 0xf) == 0x0 || (byteCommand & 0xf) == 0x7)
						{
							// System-exclusive data: a variable-length size, then that many bytes.
							int sysexLength = 0;
							int k = j;
							do
							{
								sysexLength = (sysexLength << 7) + (t.midiData_[k] & 0x7f);
							} while (t.midiData_[k++] >= 0x80);
							step = (k - j) + sysexLength;
						}
						else
							step = 1;
					}
					else if(track == 0x8)	// note off
					{
						int noteOff = t.midiData_[j];
						int noteVol = t.midiData_[j+1];

						int ntrack = i;
						if(midiFormat_ == 0)
							ntrack = byteCommand & 0xF;
			
						// Note-offs are shifted one tick earlier and note-ons (below) one tick
						// later. Sorting then puts an off before an on that shares a tick.
						tracks_[ntrack].events_.Add(new MidiEvent((ticks-1) * 1.0f/quarter_, 0x8, noteOff, noteVol));
					}
					else if(track == 0x9)	// note on, or off with 0 velocity
					{
						int noteOn = t.midiData_[j];
						int noteVol = t.midiData_[j+1];

						int ntrack = i;
						if(midiFormat_ == 0)
							ntrack = byteCommand & 0xF;
						// A note-on with velocity 0 counts as a note-off, as the MIDI standard
						// allows.
						if(noteVol == 0) {
                            tracks_[ntrack].events_.Add(new MidiEvent((ticks-1) * 1.0f/quarter_, 0x8, noteOn, noteVol));
                        }
                        else {
                            tracks_[ntrack].events_.Add(new MidiEvent((ticks+1) * 1.0f/quarter_, 0x9, noteOn, noteVol));
                        }
                    }
					else if(track == 0xA)	//polyphonic pressure
					{
					}
					else if(track == 0xB)	//controller
					{
					}
					else if(track == 0xC)	//program
					{
						// Program change and channel pressure carry one data byte. Other channel
						// messages carry two.
						step = 1;
					}
					else if(track == 0xD)	//channel pressure
					{
						step = 1;
					}
					else if(track == 0xE)	//pitch wheel
					{
					}
				
					if(firstEvent_ > (ticks) * 1.0f/quarter_)
						firstEvent_ = (ticks) * 1.0f/quarter_;
					if(lastEvent_ < (ticks) * 1.0f/quarter_)
						lastEvent_ = (ticks) * 1.0f/quarter_;
					j += step;
				}
		
				// Events from format-0 channels are appended out of order, so sorting is needed
				// before playback walks the list. The raw bytes are then dropped.
				t.events_.Sort();
				t.midiData_ = null;
			}
			midiMem.Close();
		}

		// With no loop markers, the loop spans from the first event to the last.
		if(loopEnd_ < 0)
			loopEnd_ = lastEvent_;

		if(loopStart_ < 0)
			loopStart_ = firstEvent_;

		for(i = 0; i < tracks_.Count; i++) {
			if(tracks_[i].loopStart_ == -1)
				tracks_[i].loopStart_ = loopStart_;
			if(tracks_[i].loopEnd_ == -1)
				tracks_[i].loopEnd_ = loopEnd_;
			if(midiFormat_ == 0 && i > 0)
				tracks_[i].events_.Sort();
		}

		// reset time
		currentTime_ = 0;
		updateCombinedTempo(midiTempo_, rate_);
	}

	void updateCombinedTempo(float tempo, float rate)
	{
		// reset key variables
		long delta = soundStartTime_.timeDifference(lastUpdatedTime_);
		// Moves the song's zero point so the position in quarter notes stays the same when
		// seconds-per-quarter changes.
		double ratio = (1.0 - (tempo / rate ) / combinedTempo_);
		soundStartTime_ = soundStartTime_.getFutureStamp((long)(delta * ratio));

		rate_ = rate;
		combinedTempo_ = tempo/rate;
	}
		
	public void setPlayRate(float rate)
	{
		updateCombinedTempo(midiTempo_, rate);
		setPitch(pitch_);
	}

	// store a sample in the track's instrument bank
	public void loadInstrument(MidiTrack track, int index, AudioClip clip)
	{
		Dbg.Assert(track.instrumentBank_ < instrument_.Count, "attempted to use instrument bank {0} when only {1} have been created", track.instrumentBank_, instrument_.Count);
		instrument_[track.instrumentBank_].sample[index] = clip;
	}

	public int findTrack(string name)
	{
		for(int i = 0; i < tracks_.Count; i++) {
            if(tracks_[i].name() == name)
				return i;
		}
		return -1;
	}

	public int findTrack(MidiTrack track)
	{
		for(int i = 0; i < tracks_.Count; i++)
			if(tracks_[i] == track)
				return i;
		return -1;
	}

	public void play(float startTime)
	{
		if(state_ == MidiState.ACTIVE)
			return;

		lastUpdatedTime_ = new SoundTimeStamp((long)(AudioSettings.dspTime * 44100.0));
		
		// The start time is in quarter notes, so the origin is set that many seconds before now.
		// The default of -1 puts the origin ahead of now.
		soundStartTime_ = lastUpdatedTime_.getFutureStamp((long)(-startTime * 44100.0f * combinedTempo_));
		seekTime(startTime*combinedTempo_);
		state_ = MidiState.ACTIVE;
		fade_ = 1.0f;
		fade_speed_ = 0;
	}

	public void seekTime(float time)
	{
		// The argument is in seconds. It is turned back into quarter notes, and each track is
		// placed at its first event not before that time.
		currentTime_ = time / combinedTempo_;
		for(int i = 0; i < tracks_.Count; i++)
		{
			MidiTrack t = tracks_[i];
			t.currentLocation_ = 0;
			while(t.currentLocation_ < t.events_.Count && t.events_[t.currentLocation_].time < currentTime_)
				t.currentLocation_ ++;
		}
	}

	public void addSkipPoint(float from, float to)
	{
		skipPoints.Add(new pair<float, float>(from, to));
	}

	public void clearSkipPoints()
	{
		skipPoints.Clear();
	}

	public void stop()
	{
		state_ = MidiState.DISABLED;
		stopTracks();
	}

	public void pause() {
		state_ =  MidiState.PAUSED;
		stopTracks();
	}

	void stopTracks()
	{
		for(int i = 0; i < tracks_.Count; i++) {
			MidiTrack t = tracks_[i];
			for(int j = t.note_.Count; j > 0; --j)
				deleteNote(t, 0);
		}
	}

	public void deleteActive()
	{
		stop();
		instrument_.Clear();
		tracks_.Clear();
	}

	// advance the current time (time is in samples of the audio clock)
	public void updateCurrentTime(SoundTimeStamp time)
	{
	
		if(state_ == MidiState.DISABLED || state_ == MidiState.PAUSED) {
			// While stopped or paused, the origin moves along with the clock, so the position
			// stays frozen.
			soundStartTime_ = soundStartTime_.getFutureStamp(lastUpdatedTime_.timeDifference(time));
			lastUpdatedTime_ = time;
			return;
		}
		
		// update fade
		if(fade_speed_ != 0) {
			// The fade step follows elapsed audio seconds. The target is clamped once the fade
			// reaches or passes it.
			fade_ += fade_speed_*lastUpdatedTime_.timeDifference(time) / 44100.0f;
			if((fade_speed_ > 0) == (fade_ >= fadeTarget_)) {
				fade_ = fadeTarget_;
				fade_speed_ = 0;
			}
			setVolume(volume_);
		}
		
		// in case of big jumps in frame rate, don't cause the music to go too far ahead
		//(which causes the song to break, as it creates an infinite loop lagging behind the clock)
		//This typically happens when loading a level.
		// NOTE:  hardcoded that music clocks can't be applied for anything longer than half a second, at a time.
		// This is also to prevent a possible infinite loop down the road
		if(lastUpdatedTime_.timeDifference(time) > 22050) {
			soundStartTime_ = soundStartTime_.getFutureStamp(lastUpdatedTime_.timeDifference(time));
		}
		lastUpdatedTime_ = time;
		
		currentTime_ = (soundStartTime_.timeDifference(time) / 44100.0f) / combinedTempo_;
		
		// advance the time
		// check to see if we've gone past the loop end - if so, reset time back to the loop start
		if(currentTime_ < loopEnd_)
			currentLoopEnd_ = loopEnd_;
		if(currentTime_ > currentLoopEnd_)
		{
			currentTime_ = currentLoopEnd_;
			// Events up to the loop end are played first. Then the origin is moved forward by the
			// loop length, so time continues from the loop start.
			oldTick();	// finish processing the end of the loop
			
			// set to loop start
			seekTime(loopStart_ * combinedTempo_);

			// add time to reach loop start
			soundStartTime_ = soundStartTime_.getFutureStamp( (long)(44100.0 * (currentLoopEnd_ - loopStart_) * combinedTempo_) );
			
			// recalculate the current time
			currentTime_ = (soundStartTime_.timeDifference(time) / 44100.0f) / combinedTempo_;
		}
		else
		{
			// now check skip points
			for(int i = 0; i < skipPoints.Count; i++)
			{
				// A time inside a skip range plays up to the skip start, then jumps to the skip
				// end.
				if(currentTime_ >= skipPoints[i].first && currentTime_ < skipPoints[i].second)
				{
					currentTime_ = skipPoints[i].first;
					oldTick();
					// set to skip end
					seekTime(skipPoints[i].second * combinedTempo_);
					
					// add time to reach skip end
					soundStartTime_ = soundStartTime_.getFutureStamp( (int)(44100.0 * (skipPoints[i].first - skipPoints[i].second) * combinedTempo_) );
					
					// recalculate the current time
					currentTime_ = (soundStartTime_.timeDifference(time) / 44100.0f) / combinedTempo_;					
				}
			}
		}
		oldTick();
	}

	public void oldTick()
	{
		// iterate through all the tracks
		int trackCount = tracks_.Count;
		for(int i = 0; i < trackCount; i++)
		{
			MidiTrack t = tracks_[i];
			int count = t.events_.Count;

			while((t.currentLocation_ < count) && (t.events_[t.currentLocation_].time <= currentTime_))
			{
				t.currentEvent_ = t.events_[t.currentLocation_];
				// Schedule time for the event, half a second ahead of the DSP clock (MIDI_DELAY).
				double clock = AudioSettings.dspTime + MIDI_DELAY + ((t.events_[t.currentLocation_].time - currentTime_) * combinedTempo_);					

				if(t.currentEvent_.type == 0x9) // note on
				{
					int volume = t.currentEvent_.param2;
					if(t.status() == MidiState.ACTIVE)
                    {
                        // Velocity is divided by 100, so velocity 127 gives a volume of 1.27
                        // before the other factors.
                        generateNote(t, instrument_[t.instrumentBank_].sample[t.currentEvent_.param1], volume/100.0f, 1.0f);
					}
				} else if(t.currentEvent_.type == 0x8)	// note off
				{
					int pitch = t.currentEvent_.param1;
					float notepitch = UnityEngine.Mathf.Pow(2, (pitch-72)/12.0f);
					// The note-off pitch is overwritten with 1. Any note-off then ends every note
					// played at pitch 1, and also any note that has already finished.
					notepitch = 1.0f;
					for(int j = 0; j < t.note_.Count; j++)
					{
						// remove notes here
						if(t.note_[j].pitch == notepitch || !t.note_[j].handle.isPlaying)
						{
							t.note_[j].handle.SetScheduledEndTime(clock);

							// deleteNote returns the index minus one, so the loop's j++ looks at
							// the next note, which has moved into the removed slot.
							j = deleteNote(t, j);
						}
					}
				}
				t.currentLocation_ ++;
			}
		}
	}

	public void stopTrackSounds(MidiTrack track)
	{
		for(int j = 0; j < track.note_.Count; j++) {
			track.note_[j].handle.Stop();			
		}
		track.note_.Clear();
	}

	public void setTrackVolume(MidiTrack track, float vol)
	{
		track.volume_ = vol;
		for(int j = 0; j < track.note_.Count; j++) {
			track.note_[j].handle.volume =
				(track.muted_ ? 0.0f : 1.0f) * (fade_ * volume_) * track.volume_ * track.note_[j].vol * instrument_[track.instrumentBank_].vol;
		}
	}

	public void setTrackPitch(MidiTrack track, float pitch)
	{
		track.pitch_ = pitch;
		for(int j = 0; j < track.note_.Count; j++) {
			track.note_[j].handle.pitch = rate_ * pitch_ * track.pitch_ * track.note_[j].pitch;
		}
	}

	public void setFade(float vol, float velocity)
	{
		fade_speed_ = velocity;
		fadeTarget_ = vol;
		// The fade direction comes from the target versus the current fade. Velocity is the
		// magnitude in units per second.
		if(fadeTarget_ < fade_)
			fade_speed_ = -velocity;
	}

	public void setVolume(float volume)
	{
		volume_ = volume;
		for(int i = 0; i < tracks_.Count; i++)
		{
			setTrackVolume(tracks_[i], tracks_[i].volume_);
		}
	}

	public void setPitch(float pitch)
	{
		pitch_ = pitch;
		for(int i = 0; i < tracks_.Count; i++)
		{
			setTrackPitch(tracks_[i], tracks_[i].pitch_);
		}
	}

	// Remove the 'del'th note from the given track.
	int deleteNote(MidiTrack track, int del)
	{
		track.note_[del].handle.Stop();
		// Returned notes are reparented under this object and deactivated, so they survive the
		// track's object being removed.
		track.note_[del].obj.gameObject.transform.parent = this.gameObject.transform;
		track.note_[del].obj.SetActive(false);

		notePool.Add(track.note_[del]);
		track.note_.RemoveAt(del);
		return del - 1;
	}

	MidiActiveNote createNote(MidiTrack track)
	{
		// data structure for all sounds currently being played
		MidiActiveNote n = null;
		// Only pooled notes that have finished playing are reused. Otherwise a new GameObject is
		// made, which persists across scene loads.
		for(int i = 0; i < notePool.Count; i++) {	
			if(!notePool[i].handle.isPlaying) {
				n = notePool[i];
				notePool.Remove(n);
				break;
			}
		}
		
		if(n == null)
			n = new MidiActiveNote();

		n.handle.minDistance = volumeScale;

		track.note_.Add(n);
		n.obj.transform.parent = track.obj.transform;
		n.obj.transform.localPosition = Vector3.zero;
		n.obj.SetActive(true);


		return n;
	}
	
	// pitch will typically = 1
	void generateNote(MidiTrack track, AudioClip sample, float eventVolume, float pitch, double when)
	{
		MidiActiveNote n = createNote(track);
		n.vol = eventVolume;
		n.pitch = pitch;

		n.handle.volume = eventVolume * (track.muted_ ? 0 : track.volume_) * volume_ * fade_ * instrument_[track.instrumentBank_].vol;
		n.handle.pitch = rate_ * pitch_ * track.pitch_ * n.pitch;
		n.handle.clip = sample;
		n.handle.PlayScheduled(when);
	}

	// pitch will typically = 1
	void generateNote(MidiTrack track, AudioClip sample, float eventVolume, float pitch)
	{
		MidiActiveNote n = createNote(track);
        n.vol = eventVolume;
        n.pitch = pitch;

        n.handle.volume = eventVolume * (track.muted_ ? 0 : track.volume_) * volume_ * fade_  * instrument_[track.instrumentBank_].vol;
		n.handle.pitch = rate_ * pitch_ * track.pitch_ * n.pitch;
		n.handle.clip = sample;
		n.handle.Play();
	}

	// Manually play a sound instead of using the midi sequence player
	public void playSound(int audioTrack, int sample, float volume, float pitch)
	{
		var track = this.track(audioTrack);
		generateNote(track, this.instrument_[track.instrumentBank_].sample[sample], volume, pitch);
	}

	public int instrumentCount()
	{
		return instrument_.Count;
	}

	public MidiSampleBank instrument(int index)
	{
		return instrument_[index];
	}

	public MidiState State
	{
		get { return state_; }
	}
	
	[AdvancedInspector.Inspect]
	public float BPM
	{ 
		// With 0.5 s per quarter, this gives 120 BPM.
		get { return 60.0f / combinedTempo_;
		}
	}
	
	[AdvancedInspector.Inspect]
	public float MidiTempo
	{ 
		get { return midiTempo_; }
	}
	
	[AdvancedInspector.Inspect]
	public float MidiCombinedTempo
	{ 
		get { return combinedTempo_; }
	}
	
	[AdvancedInspector.Inspect]
	public float Rate
	{ 
		get { return rate_; }
	}
	
	[AdvancedInspector.Inspect]
	public int MicrosecondsPerQuarterNote
	{ 
		// This returns ticks per quarter note from the file header.
		get { return quarter_; }
	}

	public void setVolumeScale(float v) {
		volumeScale = v;
		for(int i = 0; i < tracks_.Count; i++) {
			MidiTrack t = tracks_[i];
			for(int j = 0; j < t.note_.Count; j++) {
				t.note_[j].handle.minDistance = volumeScale;
			}
		}
	}

	public void muteTrack(MidiTrack track, bool muted)
	{
		if(track != null) {
			track.muted_ = muted;
			setTrackVolume(track, track.volume_);
			// Unmuting a stopped song starts it again from its default position.
			if (!muted && state_ == MidiState.DISABLED) {
				play(-1f);
			}
		}
	}
}

}
