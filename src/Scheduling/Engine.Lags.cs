namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        internal enum Impulse
        {
            Minimal,
            Limit
        }

        internal struct ActShiftingStatus
        {
            /// <summary>Flag bits 0 to 2; a set bit sends that kind of link to the lag endpoint variants.</summary>
            public int dn;
        }

        /// <summary>Moves date by lag working minutes on cal, ending on a finish.</summary>
        internal static int applyLagWithFinishEndpoint(int date, int lag, Calendars.ProcessedCalendar cal) =>
            cal.ToRealTimeFinish(cal.ToWorkingTime(date) + lag);

        /// <summary>Moves date by lag working minutes on cal, ending on a start.</summary>
        internal static int applyLagWithStartEndpoint(int date, int lag, Calendars.ProcessedCalendar cal) =>
            cal.ToRealTimeStart(cal.ToWorkingTime(date) + lag);

        /// <summary>A zero lag leaves date as it is; a positive lag ends on a finish, a negative one on a start.</summary>
        internal static int applyLag(int date, int lag, Calendars.ProcessedCalendar cal) =>
            lag == 0 ? date
            : lag > 0 ? applyLagWithFinishEndpoint(date, lag, cal)
            : applyLagWithStartEndpoint(date, lag, cal);
    }
}
