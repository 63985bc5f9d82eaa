/*
 * Computes a start and finish for an activity's remaining work from its logical finish, remaining
 * duration and calendar. It first derives the latest start that still meets the finish. If the
 * start, clamped to the data date, falls after that, it recomputes forward from that start
 * instead.
 */
using System;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling;

public static partial class Engine {
    internal static (int, int) dg(int dataDate, ActivityInputs activity, int logicalStart, int logicalFinish,
        Calendars.ProcessedCalendar calendar, int remDuration, bool hasBackwardImpulse, Unit unitVar) {
        int workingFinish = calendar.ToWorkingTime(logicalFinish);
        // Subtraction in working time, e.g. working finish 100 with 30 remaining gives 70.
        int latestWorkingStart = workingFinish - remDuration;
        int latestStart;
        // A negative value becomes int.MinValue, so any clamped start exceeds it and the forward
        // branch is taken.
        if (latestWorkingStart < 0)
            latestStart = int.MinValue;
        else if (hasBackwardImpulse)
            latestStart = calendar.ToRealTimeFinish(latestWorkingStart);
        else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 32) != 0)
            latestStart = calendar.ToRealTimeFinish(latestWorkingStart);
        else
            latestStart = calendar.ToRealTimeStart(latestWorkingStart);
        int shiftedFinish = calendar.ShiftToNextStartOrFinish(logicalFinish);
        // The start is never earlier than the data date.
        int removedLogicalStart = logicalStart >= dataDate ? logicalStart : dataDate;
        if (removedLogicalStart > latestStart) {
            int partialLogicalStart = calendar.ToWorkingTime(removedLogicalStart);
            int logicalStartBefore;
            if (hasBackwardImpulse)
                logicalStartBefore = calendar.ToRealTimeFinish(partialLogicalStart);
            else if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 32) != 0)
                logicalStartBefore = calendar.ShiftToNextStartOrFinish(removedLogicalStart);
            else
                logicalStartBefore = calendar.ToRealTimeStart(partialLogicalStart);
            int earliestFinish = calendar.ToRealTimeFinish(partialLogicalStart + remDuration);
            // The finish is kept no earlier than the start or the shifted logical finish.
            return (logicalStartBefore, Math.Max(Math.Max(earliestFinish, logicalStartBefore), shiftedFinish));
        }
        else {
            return (
                latestStart,
                Math.Max(latestStart, shiftedFinish)
            );
        }
    }
}
