using System;

namespace Drarotro.Scheduling.Calendars
{
    /// <summary>
    /// A working-time calendar that repeats every period minutes, with its working intervals
    /// [start, finish) within one period, in order. Real time and working time are whole minutes
    /// counted from 0.
    /// </summary>
    public sealed class ProcessedCalendar
    {
        private readonly int period;
        private readonly (int start, int finish)[] intervals;
        private readonly int workPerPeriod;

        public ProcessedCalendar(int period, params (int start, int finish)[] intervals)
        {
            this.period = period;
            this.intervals = intervals;
            foreach (var (start, finish) in intervals)
                workPerPeriod += finish - start;
        }

        /// <summary>Working minutes in [0, t); a time before 0 counts as 0.</summary>
        public int ToWorkingTime(int t)
        {
            if (t <= 0)
                return 0;
            int w = t / period * workPerPeriod;
            int r = t % period;
            foreach (var (start, finish) in intervals)
                w += Math.Clamp(r - start, 0, finish - start);
            return w;
        }

        /// <summary>The time at which working minute w begins; after a break, the next interval's start.</summary>
        public int ToRealTimeStart(int w)
        {
            w = Math.Max(w, 0);
            int r = w % workPerPeriod;
            var (start, finish) = intervals[0];
            for (int i = 1; r >= finish - start; i++)
            {
                r -= finish - start;
                (start, finish) = intervals[i];
            }
            return w / workPerPeriod * period + start + r;
        }

        /// <summary>The time at which w working minutes are done; at a break, the interval's end.</summary>
        public int ToRealTimeFinish(int w) => w <= 0 ? 0 : ToRealTimeStart(w - 1) + 1;

        /// <summary>t inside a working interval or at its end, else the next interval's start.</summary>
        public int ShiftToNextStartOrFinish(int t)
        {
            t = Math.Max(t, 0);
            int r = t % period;
            foreach (var (start, finish) in intervals)
                if (r <= finish)
                    return r >= start ? t : t - r + start;
            return t - r + period + intervals[0].start;
        }
    }
}
