/*
 * Computes a real-time start and an upper limit for an activity with remDuration remaining. It
 * first steps back from the logical finish in working time to get a latest start. If the data date
 * or the input start, whichever is later, falls after that point, the range is rebuilt forward
 * from that bound. In both branches the backward-impulse flag and flag bit 32 choose how working
 * time is mapped back to real time.
 */
using System;
using Microsoft.FSharp.Core;
namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        internal static (int, int) ComputeFreeRange(
            int dataDate,
            ActivityInputs activity,
            Calendars.ProcessedCalendar calendar,
            int remDuration,
            bool hasBackwardImpulse,
            int inputLogicalStart,
            int inputLogicalFinish,
            Unit unitVar)
        {
            var workingFinish = calendar.ToWorkingTime(inputLogicalFinish);
            // Example: a finish at working time 100 with remDuration 30 gives a working start of
            // 70.
            var logicalStart = workingFinish - remDuration;
            int mapping()
            {
                // A negative working start means the duration does not fit before the finish.
                if (!(logicalStart < 0))
                {
                    if (hasBackwardImpulse)
                    {
                        return (calendar.ToRealTimeFinish(logicalStart));
                    }
                    else
                    {
                        if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 32) != 0)
                        {
                            return (calendar.ToRealTimeFinish(logicalStart));
                        }
                        else
                        {
                            return (calendar.ToRealTimeStart(logicalStart));
                        }
                    }
                }
                else
                {
                    // int.MinValue is below any real time, so the forward branch at the check
                    // below is always taken.
                    return (int.MinValue);
                }
            }
            var latestStart = mapping();
            var shiftedFinish = calendar.ShiftToNextStartOrFinish(inputLogicalFinish);
            // The start may not precede the data date.
            var logicalStart2 = Math.Max(dataDate, inputLogicalStart);
            if (logicalStart2 > latestStart)
            {
                var logicalStart2WT = calendar.ToWorkingTime(logicalStart2);
                int mapping0()
                {
                    if (hasBackwardImpulse)
                    {
                        return (calendar.ToRealTimeFinish(logicalStart2WT));
                    }
                    else
                    {
                        // Flag bit 5 (stableOnFinishMinutes) shifts the real-time point itself rather
                        // than mapping its working time.
                        if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 32) != 0)
                        {
                            return (calendar.ShiftToNextStartOrFinish(logicalStart2));
                        }
                        else
                        {
                            return (calendar.ToRealTimeStart(logicalStart2WT));
                        }
                    }
                }
                var realStart2 = mapping0();
                // The finish is measured in working time from the new start, so it can move past
                // the input finish.
                var realFinish2 = calendar.ToRealTimeFinish(logicalStart2WT + remDuration);
                var _realUpperLimit2 = Math.Max(realStart2, realFinish2);
                // The limit is the largest of the new start, its finish and the shifted input
                // finish, so it is never before the start.
                var realUpperLimit = Math.Max(_realUpperLimit2, shiftedFinish);
                return (realStart2, realUpperLimit);
            }
            else
            {
                // Max keeps the limit at or after latestStart even when the shifted finish comes
                // earlier.
                return (latestStart, Math.Max(latestStart, shiftedFinish));
            }
        }
    }
}
