/*
 * Holds an event's id, start time and time value in anti-cheat obscured wrappers.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class TimeEvent
{
    public ObscuredLong eventTime;
    public ObscuredLong eventStartTime;
    public ObscuredString eventId;
}
