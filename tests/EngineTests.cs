/*
 * Checks the forward-pass bounds for each link type under progress override and under retained
 * logic, the remaining dates computed back from a finish bound, and the calendar and lag
 * arithmetic these cases depend on. Each scenario test builds a fresh four-activity schedule and
 * output with Schedule, pre-filling predecessor results by hand, then calls the engine on activity
 * 3 only. The expected values are traced through the two-shift calendar in the comments below.
 */
using Drarotro.Scheduling.Calendars;
using UtilFs.Collections;
using Xunit;

namespace Drarotro.Scheduling.Tests
{
    public class EngineTests
    {
        // 08:00-12:00 and 13:00-17:00 every day, in minutes; the data date is day 1, 08:00.
        static readonly ProcessedCalendar Calendar = new ProcessedCalendar(1440, (480, 720), (780, 1020));
        const int DataDate = 1920;
        /// <summary>
        /// Matches the int.MaxValue that ActivityInputs uses for a missing actual date.
        /// </summary>
        const int None = int.MaxValue;

        /// <summary>
        /// A single shared set of four default statuses with no dn bits set, so every link takes
        /// the plain lag path.
        /// </summary>
        static readonly TypedIndexArray<Engine.ActShiftingStatus> Statuses =
            new TypedIndexArray<Engine.ActShiftingStatus>(new Engine.ActShiftingStatus[4]);

        /// <summary>
        /// ignored sets bit 30, which IgnoredLinkDrivesNothing relies on. The exists bit 31 always
        /// comes from int.MinValue.
        /// </summary>
        static PredecessorRelationship Link(int pred, RelationshipType type, int index,
            bool hasLag = false, bool isFinal = false, bool ignored = false) => new PredecessorRelationship
        {
            relatedId = pred,
            exists_ignored_hasLag_unused_isFinal_relType_id = int.MinValue | (ignored ? 1 << 30 : 0)
                | (hasLag ? 1 << 29 : 0) | (isFinal ? 1 << 27 : 0) | (int)type << 25 | index
        };

        // Each link type: FS from a finished predecessor, SS with a lag from a started one, FF with
        // a lag and SF from one not started.
        static readonly PredecessorRelationship[] AllTypes =
        {
            Link(0, RelationshipType.FinishToStart, 0),
            Link(1, RelationshipType.StartToStart, 1, hasLag: true),
            Link(2, RelationshipType.FinishToFinish, 2, hasLag: true),
            Link(2, RelationshipType.StartToFinish, 3, isFinal: true)
        };

        static ActivityInputs Activity(int id, int predsOffset, int actualStart, int actualFinish) => new ActivityInputs
        {
            id = id, predsOffset_activityType = predsOffset << 3 | (int)ActivityType.Task,
            actualStart = actualStart, actualFinish = actualFinish
        };

        // Activity 0 is finished, 1 in progress, 2 not started; activity 3 has the given links.
        static (ScheduleInputs<object>, ForwardPassOutput, ActivityInputs) Schedule(PredecessorRelationship[] links)
        {
            var schedule = new ScheduleInputs<object>
            {
                activities = new TypedIndexArray<ActivityInputs>(new[]
                {
                    Activity(0, -1, 480, 720), Activity(1, -1, 780, None), Activity(2, -1, None, None), Activity(3, 0, None, None)
                }),
                predecessorRelationships = new TypedIndexArray<PredecessorRelationship>(links),
                lags = new TypedIndexArray<int>(new[] { 0, 60, 120, 0 }),
                remLags = new TypedIndexArray<int>(new[] { 0, 30, 60, 0 }),
                calendars = new TypedIndexArray<ProcessedCalendar>(new[] { Calendar })
            };
            // There are four link slots even when fewer links are passed, as in
            // IgnoredLinkDrivesNothing.
            var output = new ForwardPassOutput(DataDate, 4, 4);
            int[] starts = output.actRemEarlyStarts.rawArrayUnsafe, finishes = output.actRemEarlyFinishes.rawArrayUnsafe;
            (starts[0], finishes[0]) = (480, 720);
            (starts[1], finishes[1]) = (1920, 2100);
            (starts[2], finishes[2]) = (1920, 2160);
            // Activity 1's logical start, 14:00, is later than its actual start, 13:00; the
            // retained-logic SS link reads this value.
            output.actLogicalEarlyStarts.rawArrayUnsafe[1] = 840;
            return (schedule, output, schedule.activities.rawArrayUnsafe[3]);
        }

        [Fact]
        public void ProgressOverrideBoundsFromEachLinkType()
        {
            var (schedule, output, activity) = Schedule(AllTypes);

            var bounds = Engine.computeLogicalDatesSDAProgressOverride(Engine.Impulse.Minimal, Statuses, schedule, activity, output);

            // The SS lag of 60 runs from the actual start 13:00; the FF lag of 120 from 12:00 crosses the break.
            Assert.Equal((840, 2340), bounds);
            // FS takes activity 0's actual finish, 720. FF: 2160 is working minute 720, plus 120
            // is 840, which ends at 2340 (day 1 15:00). SF takes activity 2's remaining start,
            // 1920.
            Assert.Equal(new[] { 720, 840, 2340, 1920 }, output.relDrivingDates.rawArrayUnsafe);
            // Only the two dates at or after the data date, 1920, are expected to be active.
            Assert.Equal(new[] { false, false, true, true }, output.relDrivingDateIsActive.rawArrayUnsafe);
            Assert.Equal(840, output.actLogicalEarlyStarts.rawArrayUnsafe[3]);
        }

        [Fact]
        public void RetainedLogicBoundsUseRemainingLagsAndSetAncestorFlags()
        {
            var (schedule, output, activity) = Schedule(AllTypes);

            var bounds = Engine.computeLogicalDatesSDARetainedLogic(Engine.Impulse.Minimal, Statuses, schedule, activity, output);

            // SS: the logical start 14:00 plus the remaining lag 30 beats the actual start 13:00 plus
            // 60, and is before the data date, so only the finish side is retained.
            Assert.Equal((870, 2280), bounds);
            // FF now adds the remaining lag of 60 to 2160, giving working minute 780, which ends
            // at 2280 (day 1 14:00).
            Assert.Equal(new[] { 720, 870, 2280, 1920 }, output.relDrivingDates.rawArrayUnsafe);
            Assert.Equal(new[] { false, false, true, true }, output.relDrivingDateIsActive.rawArrayUnsafe);
            Assert.False(output.actRetainedAncestorFlags.rawArrayUnsafe[3].HasRetainedStartPred);
            Assert.True(output.actRetainedAncestorFlags.rawArrayUnsafe[3].HasRetainedFinishPred);
            Assert.Equal(870, output.actLogicalEarlyStarts.rawArrayUnsafe[3]);
        }

        [Fact]
        public void RemainingEarlyDatesBackFromTheFinishBound()
        {
            var (schedule, output, activity) = Schedule(AllTypes);
            // The bounds from progress override are (840, 2340).
            var (start, finish) = Engine.computeLogicalDatesSDAProgressOverride(Engine.Impulse.Minimal, Statuses, schedule, activity, output);

            // Five hours before 15:00 on day 1 is 09:00, after the data date.
            Assert.Equal((1980, 2340), Engine.dg(DataDate, activity, start, finish, Calendar, 300, false, null));
            // 2340 is working minute 840. Going back 300 gives working minute 540, which begins at
            // 1980.
            Assert.Equal((1980, 2340), Engine.ComputeFreeRange(DataDate, activity, Calendar, 300, false, start, finish, null));
        }

        [Fact]
        public void RemainingDurationLongerThanWorkBeforeTheFinishBoundRunsFromTheDataDate()
        {
            var activity = Activity(3, 0, None, None);

            // Only 360 working minutes lie between 1920 and the bound 2340. From 1920, which is
            // working minute 480, adding 900 gives 1380, which ends at 3840 (day 2 16:00).
            Assert.Equal((1920, 3840), Engine.dg(DataDate, activity, 840, 2340, Calendar, 900, false, null));
            Assert.Equal((1920, 3840), Engine.ComputeFreeRange(DataDate, activity, Calendar, 900, false, 840, 2340, null));
        }

        [Fact]
        public void IgnoredLinkDrivesNothing()
        {
            var (schedule, output, activity) = Schedule(new[]
            {
                Link(2, RelationshipType.FinishToStart, 0, ignored: true),
                Link(0, RelationshipType.StartToStart, 1, isFinal: true)
            });

            // The start comes from activity 0's actual start via the SS link. No FF or SF link
            // exists, so the finish is int.MinValue.
            Assert.Equal((480, int.MinValue),
                Engine.computeLogicalDatesSDAProgressOverride(Engine.Impulse.Minimal, Statuses, schedule, activity, output));
            // The ignored link's driving date is int.MinValue rather than activity 2's date.
            Assert.Equal(int.MinValue, output.relDrivingDates.rawArrayUnsafe[0]);
        }

        [Fact]
        public void CalendarAroundTheBreak()
        {
            Assert.Equal(0, Calendar.ToWorkingTime(int.MinValue));
            // 750 falls in the midday break, so it counts only the 240 morning minutes.
            Assert.Equal(240, Calendar.ToWorkingTime(750));
            Assert.Equal(720, Calendar.ToRealTimeFinish(240));
            // Working minute 240 is the first one after the break, so its start moves to 13:00,
            // while its finish, 720, stays at 12:00.
            Assert.Equal(780, Calendar.ToRealTimeStart(240));
            Assert.Equal(1920, Calendar.ToRealTimeStart(480));
            Assert.Equal(720, Calendar.ShiftToNextStartOrFinish(720));
            Assert.Equal(780, Calendar.ShiftToNextStartOrFinish(750));
            // 1100 is after the last interval of day 0, so it moves to day 1's first start.
            Assert.Equal(1920, Calendar.ShiftToNextStartOrFinish(1100));
            // The test Engine.cs makes for a working minute.
            Assert.Equal(719, Calendar.ToRealTimeFinish(Calendar.ToWorkingTime(719) + 1) - 1);
            // 750 gives 780, not itself, because it is not a working minute.
            Assert.NotEqual(750, Calendar.ToRealTimeFinish(Calendar.ToWorkingTime(750) + 1) - 1);
        }

        [Fact]
        public void ApplyLagSignRule()
        {
            Assert.Equal(750, Engine.applyLag(750, 0, Calendar));
            // A positive lag ends on a finish, so it ends at 12:00 rather than 13:00.
            Assert.Equal(720, Engine.applyLag(480, 240, Calendar));
            // 900 is working minute 360. Going back 120 gives 240, and a negative lag ends on a
            // start, so it moves to 13:00.
            Assert.Equal(780, Engine.applyLag(900, -120, Calendar));
        }
    }
}
