/*
 * Builds a five-activity schedule on a two-shift daily calendar and walks the activities in id
 * order. For each activity it asks the engine for logical bounds, under progress override or
 * retained logic, and prints them. It then stores the remaining early start and finish returned
 * for those bounds in the output arrays, where later activities' links read them.
 */
using System;
using Drarotro.Scheduling;
using Drarotro.Scheduling.Calendars;
using UtilFs.Collections;

namespace Example
{
    // A forward pass over a small schedule: each activity's bounds, then its remaining early start
    // and finish, which its successors read. Pass "retained-logic" for retained logic.
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The flag must appear as an exact argument, anywhere in args; without it, progress
            // override is used.
            bool retainedLogic = Array.IndexOf(args, "retained-logic") >= 0;
            // Minutes from day 0, 00:00; work is 08:00-12:00 and 13:00-17:00 every day.
            var calendar = new ProcessedCalendar(1440, (480, 720), (780, 1020));
            // 1440 + 480 is day 1, 08:00, the first working minute of day 1; Design's actual
            // start, 480, falls before it.
            int dataDate = 1440 + 480;
            string[] names = { "Design", "Build", "Test", "Manual", "Release" };
            int[] remainingDurations = { 360, 480, 300, 120, 0 };

            // The first link's offset sits above the 3 type bits, so an offset of -1 gives a
            // negative field, which means no predecessors.
            ActivityInputs Activity(int id, int predsOffset, ActivityType type, int actualStart) => new ActivityInputs
            {
                id = id, predsOffset_activityType = predsOffset << 3 | (int)type,
                actualStart = actualStart, actualFinish = int.MaxValue
            };
            // int.MinValue sets the exists bit 31. isFinal marks the last of an activity's
            // consecutive links: Build reads only link 0, while Test reads links 1 and 2.
            PredecessorRelationship Link(int pred, RelationshipType type, int index, bool hasLag, bool isFinal) =>
                new PredecessorRelationship
                {
                    relatedId = pred,
                    exists_ignored_hasLag_unused_isFinal_relType_id =
                        int.MinValue | (hasLag ? 1 << 29 : 0) | (isFinal ? 1 << 27 : 0) | (int)type << 25 | index
                };

            // Lags are in working minutes, by link index. remLags wraps this same array rather
            // than a copy, so the two always hold the same values.
            int[] lags = { 120, 240, 60, 0, 0, 0 };
            var schedule = new ScheduleInputs<object>
            {
                activities = new TypedIndexArray<ActivityInputs>(new[]
                {
                    Activity(0, -1, ActivityType.Task, 480), // started on day 0, 08:00
                    Activity(1, 0, ActivityType.Task, int.MaxValue),
                    Activity(2, 1, ActivityType.Task, int.MaxValue),
                    Activity(3, 3, ActivityType.Task, int.MaxValue),
                    Activity(4, 4, ActivityType.Milestone, int.MaxValue)
                }),
                predecessorRelationships = new TypedIndexArray<PredecessorRelationship>(new[]
                {
                    Link(0, RelationshipType.FinishToStart, 0, true, true),
                    Link(1, RelationshipType.StartToStart, 1, true, false),
                    Link(1, RelationshipType.FinishToFinish, 2, true, true),
                    Link(2, RelationshipType.StartToFinish, 3, false, true),
                    Link(2, RelationshipType.FinishToStart, 4, false, false),
                    Link(3, RelationshipType.FinishToStart, 5, false, true)
                }),
                lags = new TypedIndexArray<int>(lags),
                remLags = new TypedIndexArray<int>(lags),
                calendars = new TypedIndexArray<ProcessedCalendar>(new[] { calendar })
            };
            var output = new ForwardPassOutput(dataDate, names.Length, lags.Length);
            // Default statuses leave every dn bit clear, so no link is sent to the lag endpoint
            // variants.
            var statuses = new TypedIndexArray<Engine.ActShiftingStatus>(new Engine.ActShiftingStatus[names.Length]);

            Console.WriteLine($"Data date {Show(dataDate)}, {(retainedLogic ? "retained logic" : "progress override")}");
            // Every link here points to a lower id, so each predecessor's remaining dates are
            // stored before any successor is computed.
            foreach (var activity in schedule.activities.rawArrayUnsafe)
            {
                var (start, finish) = retainedLogic
                    ? Engine.computeLogicalDatesSDARetainedLogic(Engine.Impulse.Minimal, statuses, schedule, activity, output)
                    : Engine.computeLogicalDatesSDAProgressOverride(Engine.Impulse.Minimal, statuses, schedule, activity, output);
                var (remStart, remFinish) = Engine.dg(dataDate, activity, start, finish, calendar,
                    remainingDurations[activity.id], false, null);
                // Written back now, because the next activities' links read these entries.
                output.actRemEarlyStarts.rawArrayUnsafe[activity.id] = remStart;
                output.actRemEarlyFinishes.rawArrayUnsafe[activity.id] = remFinish;
                Console.WriteLine($"{names[activity.id],-8} bounds {Show(start)} / {Show(finish)}; remaining {Show(remStart)} to {Show(remFinish)}");
            }
        }

        /// <summary>
        /// int.MinValue, the value for a missing bound, prints as none; otherwise 2340, for
        /// example, prints as day 1 15:00.
        /// </summary>
        static string Show(int t) => t == int.MinValue ? "none" : $"day {t / 1440} {t % 1440 / 60:00}:{t % 60:00}";
    }
}
