/*
 * A time window with an optional start and end. Either bound may be an invalid ServerTime, which
 * leaves that side open. JSON stores only the valid bounds, so a missing key reads back as
 * invalid. isActiveAt and hasExpired test a moment against the window, with an optional grace
 * period after the end. Both return false for an invalid moment, or for one whose elapsed time
 * from the start is negative.
 */
using System;

using javax.json;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.Shared
{
    [Serializable]
	public class EventTimer
	{
		protected const string START_TIME_KEY = "start";
		protected const string END_TIME_KEY = "end";

        [SerializeField, HideInInspector]
        protected ServerTime start = ServerTime.InvalidTime();
        [SerializeField, HideInInspector]
        protected ServerTime end = ServerTime.InvalidTime();

        //invalid when no start or end time
        public EventTimer()
        {
            this.start = ServerTime.InvalidTime();
            this.end = ServerTime.InvalidTime();
        }

        /// <summary>
        /// A missing key leaves the field initializer's invalid time. JSON with neither key
        /// therefore gives a timer whose isValid is false.
        /// </summary>
        public EventTimer(int dataFormat, JsonObject json)
		{
			if (json.containsKey (START_TIME_KEY))
				this.start = new ServerTime (json.getJsonNumber (START_TIME_KEY).longValue ());

			if (json.containsKey (END_TIME_KEY))
				this.end = new ServerTime (json.getJsonNumber (END_TIME_KEY).longValue ());
		}

        public EventTimer(ServerTime start, ServerTime end)
        {
            this.start = start;
            this.end = end;
        }

        public JsonObject toJson()
        {
            JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();

            if (start.isValid())
                builder.add(START_TIME_KEY, start.getLong());

            if (end.isValid())
                builder.add(END_TIME_KEY, end.getLong());

            return builder.build();
        }

        public virtual bool isActiveAt(ServerTime when)
        {
            return isActiveAt(when, 0);
        }
        /// <summary>
        /// The moment counts as active while its elapsed time from the end is at most graceSeconds.
        /// With grace 60, an elapsed 30 is still active and 61 is not. An open end never expires.
        /// </summary>
        public virtual bool isActiveAt(ServerTime when, int graceSeconds)
        {
            if (!when.isValid())
            {
                return false;
            }

            if (startTime().isValid())
            {
                if (startTime().elapsedTime(when) < 0)
                {
                    return false;
                }
            }

            if (endTime().isValid())
            {
                if (endTime().elapsedTime(when) > graceSeconds)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual bool hasExpired(ServerTime when)
        {
            return hasExpired(when, 0);
        }
        /// <summary>
        /// This is not the negation of isActiveAt. An invalid moment, or one before the start, is
        /// neither active nor expired.
        /// </summary>
        public virtual bool hasExpired(ServerTime when, int graceSeconds)
        {
            if (!when.isValid())
            {
                return false;
            }

            if (startTime().isValid())
            {
                if (startTime().elapsedTime(when) < 0)
                {
                    return false;
                }
            }

            if (endTime().isValid())
            {
                if (endTime().elapsedTime(when) > graceSeconds)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The timer is valid if either bound is set; a window open on both sides is invalid.
        /// </summary>
        public virtual bool isValid()
        {
            return startTime().isValid() || endTime().isValid();
        }

        public virtual ServerTime startTime()
        {
            return start;
        }

        public virtual ServerTime endTime()
        {
            return end;
        }

        /// <summary>
        /// Gives an empty string when there is no end. Otherwise it formats secondsRemaining with
        /// TimeSpan, so 3725 becomes 01:02:05.
        /// </summary>
        public string TimespanToExpiry()
        {
            if (endTime ().isValid ()) {
				return TimeSpan.FromSeconds (secondsRemaining ()).ToString ();
			} else {
				return string.Empty;
			}
        }

        /// <summary>
        /// Measured with the global server clock's elapsedSeconds toward the end time.
        /// </summary>
        public long secondsRemaining()
        {
            return GameServerState.Instance.getTime().elapsedSeconds(this.endTime());
        }

        public void internalSetStartTime(ServerTime when)
        {
            this.start = when;
        }

        public void internalSetEndTime(ServerTime when)
        {
            this.end = when;
        }
    }
}
