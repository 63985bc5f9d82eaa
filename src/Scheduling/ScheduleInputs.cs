using System.Collections.Generic;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    /// <summary>The 3-bit activity type held in the low bits of predsOffset_activityType.</summary>
    internal enum ActivityType
    {
        Task = 0,
        Milestone = 1,
        LOE = 2
    }

    /// <summary>The 2-bit link type held in bits 25 and 26 of a link's flags.</summary>
    internal enum RelationshipType
    {
        FinishToStart = 0,
        FinishToFinish = 1,
        StartToStart = 2,
        StartToFinish = 3
    }

    internal struct ActivityInputs
    {
        public int id;
        public int calendarId;
        /// <summary>Offset of the first link in predecessorRelationships shifted left 3 (negative: none), ActivityType in the low 3 bits.</summary>
        public int predsOffset_activityType;
        /// <summary>int.MaxValue when there is none.</summary>
        public int actualStart;
        /// <summary>int.MaxValue when there is none.</summary>
        public int actualFinish;
        /// <summary>Flag bits 0 to 5, in the order of the name.</summary>
        public int hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes;
    }

    internal struct PredecessorRelationship
    {
        /// <summary>The predecessor's activity id.</summary>
        public int relatedId;
        /// <summary>Bit 31 exists, 30 ignored, 29 has lag, 27 last link of the activity, 25-26 RelationshipType, 0-24 the link's index.</summary>
        public int exists_ignored_hasLag_unused_isFinal_relType_id;
    }

    internal readonly struct ActivityRetainedAncestorFlags
    {
        private readonly byte flags;

        public ActivityRetainedAncestorFlags(byte flags)
        {
            this.flags = flags;
        }

        public bool HasRetainedStartPred => (flags & 2) != 0;
        public bool HasRetainedFinishPred => (flags & 1) != 0;
    }

    internal readonly record struct ExternalEarlyStart(int Date);

    /// <summary>The schedule as the forward pass reads it; a is the caller's own and is not read here.</summary>
    internal sealed class ScheduleInputs<a>
    {
        public TypedIndexArray<ActivityInputs> activities;
        public TypedIndexArray<PredecessorRelationship> predecessorRelationships;
        /// <summary>Working minutes by link index.</summary>
        public TypedIndexArray<int> lags;
        public TypedIndexArray<int> remLags;
        /// <summary>By ActivityInputs.calendarId.</summary>
        public TypedIndexArray<Calendars.ProcessedCalendar> calendars;
        public int periodStartDataDate;
        public bool ignoreRetainedLogicForStartToStart;
        public Dictionary<int, ExternalEarlyStart> activityExternalEarlyStarts;
        public Dictionary<int, (int, int)> activitySuspendResumeDates;
    }

    /// <summary>What the forward pass writes, by activity id and by link index.</summary>
    internal sealed class ForwardPassOutput
    {
        public int inputDataDate;
        public TypedIndexArray<int> relDrivingDates;
        public TypedIndexArray<bool> relDrivingDateIsActive;
        public TypedIndexArray<ActivityRetainedAncestorFlags> actRetainedAncestorFlags;
        public TypedIndexArray<int> actRemEarlyStarts;
        public TypedIndexArray<int> actRemEarlyFinishes;
        public TypedIndexArray<int> actLogicalEarlyStarts;

        public ForwardPassOutput(int inputDataDate, int activityCount, int relationshipCount)
        {
            this.inputDataDate = inputDataDate;
            relDrivingDates = new TypedIndexArray<int>(new int[relationshipCount]);
            relDrivingDateIsActive = new TypedIndexArray<bool>(new bool[relationshipCount]);
            actRetainedAncestorFlags = new TypedIndexArray<ActivityRetainedAncestorFlags>(new ActivityRetainedAncestorFlags[activityCount]);
            actRemEarlyStarts = new TypedIndexArray<int>(new int[activityCount]);
            actRemEarlyFinishes = new TypedIndexArray<int>(new int[activityCount]);
            actLogicalEarlyStarts = new TypedIndexArray<int>(new int[activityCount]);
        }
    }
}
