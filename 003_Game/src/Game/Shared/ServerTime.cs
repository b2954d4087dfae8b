/*
 * A millisecond-count timestamp held as a value type. It loads and saves itself as a JSON number,
 * as one long on a byte buffer, or as two ints, and it offers comparisons, arithmetic and rounding
 * to repeating boundaries. A value of zero marks an invalid time.
 */
using System;
using UnityEngine;
using javax.json;

namespace Game.Shared
{
	[Serializable]
	public struct ServerTime
	{
		public const String TIME_KEY = "time";
		[SerializeField] private long t;

		public ServerTime( 	long t	){ 		this.t = t;					}
		public ServerTime(	ServerTime sometime )
		{   t = sometime.t;             }

		public ServerTime(String key, JsonObject json )
		{
			t = json.getJsonNumber(key).longValue();
		}

		public static ServerTime InvalidTime()
		{
			return new ServerTime(0);
		}

		public JsonObjectBuilder SaveToJson(string key, JsonObjectBuilder json )
		{
			json.add( key, t );
			return json;
		}

		public void write( IByteBuf buf ){ 		buf.writeLong(t);					}
		public void read( IByteBuf buf	){ 		t = buf.readLong();					}
		public void write2ints(int[] blah)
		{
			// The high 32 bits go to index 0 and the low 32 bits go to index 1; read2ints puts
			// them back together in that order.
			blah[0] = (int) ((t >> 32) & 0xFFFFFFFF);
			blah[1] = (int) ((t) & 0xFFFFFFFF);
		}
		public void read2ints(int[] blah)
		{
			// Masking the low int stops its sign extension from overwriting the high half: for t =
			// -1 both ints are -1 and rebuild to -1.
			t = ((long)blah[0] << 32) |
				((long)blah[1] & 0x00000000FFFFFFFF);
		}

		public long getLong(){return t; }

		// time elapsed as seconds
		public long elapsedSeconds(ServerTime t2 ){ return (long)((t2.t - t) / 1000);}
		/// <summary>
		/// Gives the difference in raw units, positive when t2 is later than this time.
		/// </summary>
		public long elapsedTime( ServerTime t2){	      return (long)(t2.t - t);}

		public void addTime( ServerTime t2 )
		{
			this.t += t2.t;
		}

		public void addTime( long t2 )
		{
			this.t += t2;
		}

		public void addSeconds( int seconds)
		{
			t += (long)seconds*1000;
		}

		public void internalSetTime(long newTime)
		{
			t = newTime;
		}

		public void internalSetTime(double newTime)
		{
			// The fractional part is dropped, so 1500.9 stores 1500.
			t = (long)newTime;
		}

		public void internalSetSeconds(long newTime)
		{
			t = newTime * 1000;
		}

		public bool isAfter( 	ServerTime a )		{       return t > a.t;			}
		public bool isEqualOrAfter(ServerTime a)    {       return t >= a.t;        }
		/// <summary>
		/// True when this time is at or before b, so isAfterAUntilB holds for a &lt; t &lt;= b.
		/// </summary>
		public bool isUntil( 	ServerTime b )		{       return b.t >= t;		}

		public bool isAfterAUntilB(ServerTime a, ServerTime b)
		{
			return isAfter(a) && isUntil( b );
		}

		public bool isValid(){
			return t != 0;
		}

		public static bool operator ==(ServerTime a, ServerTime b)
		{
			return a.t == b.t;
		}
		public static bool operator !=(ServerTime a, ServerTime b)
		{
			return a.t != b.t;
		}

		public ServerTime nextDay()
		{
			return nextTimeframe(24 * 60 * 60 * 1000, 12 * 60 * 60 * 1000);
		}

		public ServerTime startOfWeek()
		{
			// Stepping back one week before taking the next weekly boundary gives the latest
			// boundary at or before this time; a time exactly on a boundary returns itself.
			return new ServerTime(getLong() - 7L * 24 * 60 * 60 * 1000).nextTimeframe(7L * 24 * 60 * 60 * 1000, 7L * 12 * 60 * 60 * 1000);
		}

		/// <summary>
		/// Returns the first boundary of the form offset + k * roundValue that is strictly after
		/// this time. With 86400000 and 43200000, an input of 100000000 gives 129600000, and
		/// 129600000 itself gives 216000000.
		/// </summary>
		public ServerTime nextTimeframe(long roundValue, long offset)
		{
			var secondsInADay = (getLong() - offset) / roundValue;
			var timestampAfterRounding = secondsInADay * roundValue + roundValue + offset;
			return new ServerTime(timestampAfterRounding);
		}
	}

}
