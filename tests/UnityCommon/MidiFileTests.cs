/*
 * Builds standard MIDI files byte by byte, loads them through MidiFile.readMidi from a TextAsset
 * and checks the tracks, tempo, note events and loop markers. It also checks that a format 0 file
 * is split by channel and that broken chunk ids stop reading. Each test destroys the GameObject
 * that Read creates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityCommon.Midi;
using UnityEngine;
using Xunit;

namespace UnityCommonTests
{
    [Collection("Engine")]
    public class MidiFileTests
    {
        /// <summary>
        /// Writes the four-character ASCII id, then the data length as a 32-bit big-endian number,
        /// then the data. Six data bytes give the length bytes 00 00 00 06.
        /// </summary>
        private static byte[] Chunk(string id, params byte[] data)
        {
            List<byte> chunk = new List<byte>(Encoding.ASCII.GetBytes(id));
            chunk.AddRange(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            chunk.AddRange(data);
            return chunk.ToArray();
        }

        /// <summary>
        /// Format 1, 96 ticks per quarter: a tempo track (120 BPM) and a track "lead" with one note
        /// of a quarter (its end a velocity-0 note-on in running status) and loop markers at
        /// quarters 1 and 2.
        /// </summary>
        private static byte[] Song(string header = "MThd", string trackHeader = "MTrk")
        {
            byte[] tempo = Chunk(trackHeader, 0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20, 0x00, 0xFF, 0x2F, 0x00);
            byte[] lead = Chunk("MTrk",
                0x00, 0xFF, 0x03, 0x04, (byte)'l', (byte)'e', (byte)'a', (byte)'d',
                0x00, 0x90, 0x3C, 0x64,
                0x60, 0x3C, 0x00,
                0x00, 0xFF, 0x06, 0x01, (byte)'[',
                0x60, 0xFF, 0x06, 0x01, (byte)']',
                0x00, 0xFF, 0x2F, 0x00);
            // trackHeader changes only the first track chunk, so a bad value stops reading before
            // either track's events.
            return Chunk(header, 0x00, 0x01, 0x00, 0x02, 0x00, 0x60).Concat(tempo).Concat(lead).ToArray();
        }

        private static MidiFile Read(byte[] bytes)
        {
            MidiFile midi = new GameObject("midi").AddComponent<MidiFile>();
            midi.readMidi(new TextAsset(bytes) { name = "song" });
            return midi;
        }

        [Fact]
        public void ReadsTracksTempoNotesAndLoop()
        {
            MidiFile midi = Read(Song());

            Assert.Equal(2, midi.tracks());
            Assert.Equal(1, midi.findTrack("lead"));
            Assert.Equal(120f, midi.BPM, 3);
            MidiTrack lead = midi.track(1);
            // The velocity-0 note-on comes back as type 8, the same as a note-off. Times are in
            // quarters, and note 60 is 0x3C.
            Assert.Equal(new[] { (9, 60, 1f / 96), (8, 60, 95f / 96) }, lead.events_.Select(e => (e.type, e.param1, e.time)));
            Assert.Equal(1f, midi.loopStart());
            Assert.Equal(2f, midi.loopEnd());
            // The tempo track has no markers and takes the song's loop.
            Assert.Equal(1f, midi.track(0).loopStart());
            Object.DestroyImmediate(midi.gameObject);
        }

        [Fact]
        public void ReadsAFormat0SongIntoOneTrackPerChannel()
        {
            // One chunk: tempo, a system-exclusive message, then one note of a quarter on channel 1.
            byte[] song = Chunk("MThd", 0x00, 0x00, 0x00, 0x01, 0x00, 0x60).Concat(Chunk("MTrk",
                0x00, 0xFF, 0x51, 0x03, 0x07, 0xA1, 0x20,
                0x00, 0xF0, 0x03, 0x7E, 0x7F, 0xF7,
                0x00, 0x91, 0x3C, 0x64,
                0x60, 0x81, 0x3C, 0x40,
                0x00, 0xFF, 0x2F, 0x00)).ToArray();

            MidiFile midi = Read(song);

            // Status 0x91 carries channel 1, so the note lands in track 1 of the sixteen, and
            // track 0 stays empty. The system-exclusive message gives no event.
            Assert.Equal(16, midi.tracks());
            Assert.Equal(120f, midi.BPM, 3);
            Assert.Equal(new[] { (9, 60, 1f / 96), (8, 60, 95f / 96) }, midi.track(1).events_.Select(e => (e.type, e.param1, e.time)));
            Assert.Empty(midi.track(0).events_);
            Object.DestroyImmediate(midi.gameObject);
        }

        [Theory]
        [InlineData("MThx", "MTrk", 0)]
        [InlineData("MThd", "MTrx", 1)]
        public void BrokenHeaderStopsReading(string header, string trackHeader, int tracksRead)
        {
            MidiFile midi = Read(Song(header, trackHeader));

            // A bad file id gives no tracks at all. A bad first track id still counts that one
            // track, but it holds no events.
            Assert.Equal(tracksRead, midi.tracks());
            Assert.All(Enumerable.Range(0, midi.tracks()), i => Assert.Empty(midi.track(i).events_));
            Object.DestroyImmediate(midi.gameObject);
        }
    }
}
