/*
 * Attribute that tags a member with a TimeType of Long, Duration or Date and only stores that
 * value.
 */
using System;

public class ServerTimeType : System.Attribute
{
    public enum TimeType
    {
        Long,
        Duration,
        Date
    }

    public ServerTimeType(TimeType type)
    {
        this.Type = type;
    }

    public TimeType Type { get; set; }
}
