/*
 * Computes, during a forward pass, one activity's logical start and finish bounds from its
 * predecessor links, its external early start and its resume date. Both methods walk the
 * activity's contiguous block of packed predecessor records and adjust each link type by the
 * predecessor's type. They write a driving date and an active flag per relationship index into
 * output arrays and fold each date into a start-side or finish-side maximum. They then collapse
 * the pair by the activity's own type, store the start bound in actLogicalEarlyStarts and return
 * both values. Each reads values already stored for predecessors, so predecessors have to be
 * processed before the activity.
 */
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        /// <summary>
        /// Derives the bounds when progress overrides logic: a started predecessor's start-side
        /// links are measured from its actual start with the full lag, and the activity's
        /// retained-ancestor flags are cleared. It returns (start bound, finish bound), where
        /// int.MinValue means no bound.
        /// </summary>
        internal static (int, int) computeLogicalDatesSDAProgressOverride<a>(
            Engine.Impulse impulse, TypedIndexArray<Engine.ActShiftingStatus> actImpulse,
            ScheduleInputs<a> schedule, ActivityInputs activity, ForwardPassOutput output)
        {
            // Both maxima start at int.MinValue so the first real link date always wins the
            // comparison.
            int maxLogicalStart = int.MinValue;
            int maxLogicalFinish = int.MinValue;

            // Several branches mark a link active only when its lagged date lands after this data
            // date.
            int inputDataDate = output.inputDataDate;

            var relDrivingDates = output.relDrivingDates;
            var actRetainedAncestorFlags = output.actRetainedAncestorFlags;
            var relDrivingDateIsActive = output.relDrivingDateIsActive;

            // The index of the first predecessor record is packed above three activity-type bits.
            // A negative index means there are no predecessors and the loop is skipped.
            int predIndex = activity.predsOffset_activityType >> 3;
            bool hasNext = predIndex >= 0;

            while (hasNext)
            {
                var rel = schedule.predecessorRelationships.rawArrayUnsafe[predIndex];
                // In the packed link word, bits 0–24 hold the relationship index, bits 25–26 the
                // link type, bit 27 ends the list and bit 29 marks a lag. The top two bits decide
                // whether the link counts.
                int relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                int relIndex = relFlags & 0x01FF_FFFF;

                // Only when the top two bits are exactly 1 and 0 does the masked word equal
                // int.MinValue. Any other combination clears the link's driving date and active
                // flag and leaves the maxima untouched.
                if ((relFlags & unchecked((int)0xC000_0000)) != int.MinValue)
                {
                    relDrivingDates.rawArrayUnsafe[relIndex] = int.MinValue;
                    relDrivingDateIsActive.rawArrayUnsafe[relIndex] = false;
                }
                else
                {
                    int relId = rel.relatedId;
                    // relId indexes the predecessor activity; its dates and calendar supply the
                    // driving date.
                    var act = schedule.activities.rawArrayUnsafe[relId];

                    var actType = (ActivityType)(act.predsOffset_activityType & 0b111);
                    var declaredRelType = (RelationshipType)((relFlags >> 25) & 0b11);
                    RelationshipType relType;
                    // With a milestone predecessor, SS and SF links are read from its finish as FS
                    // and FF.
                    if (actType == ActivityType.Milestone)
                    {
                        if (declaredRelType == RelationshipType.StartToStart) relType = RelationshipType.FinishToStart;
                        else if (declaredRelType == RelationshipType.StartToFinish) relType = RelationshipType.FinishToFinish;
                        else relType = declaredRelType;
                    }
                    else if (actType == ActivityType.LOE)
                    {
                        // With an LOE predecessor the opposite holds: FS and FF are read from its
                        // start as SS and SF.
                        if (declaredRelType == RelationshipType.FinishToStart) relType = RelationshipType.StartToStart;
                        else if (declaredRelType == RelationshipType.FinishToFinish) relType = RelationshipType.StartToFinish;
                        else relType = declaredRelType;
                    }
                    else
                    {
                        relType = declaredRelType;
                    }

                    bool hasLag = (relFlags & 0x2000_0000) != 0;
                    int l;
                    bool evh;

                    if (relType == RelationshipType.FinishToStart || relType == RelationshipType.FinishToFinish)
                    {
                        // Finish-based links use the predecessor's remaining early finish, which
                        // must already be stored for relId.
                        int relEF = output.actRemEarlyFinishes.rawArrayUnsafe[relId];

                        if (hasLag)
                        {
                            // The lag is converted with the predecessor's calendar, not this
                            // activity's.
                            int lag = schedule.lags.rawArrayUnsafe[relIndex];
                            var cal = schedule.calendars.rawArrayUnsafe[act.calendarId];
                            // Under the Minimal or Limit impulse, when bit 1 or bit 2 of the
                            // predecessor's dn status is set, an endpoint-specific lag helper is
                            // used; otherwise plain applyLag is used.
                            l = impulse switch
                            {
                                Engine.Impulse.Minimal when (actImpulse.rawArrayUnsafe[relId].dn & 0b110) != 0 =>
                                    applyLagWithFinishEndpoint(relEF, lag, cal),
                                Engine.Impulse.Limit when (actImpulse.rawArrayUnsafe[relId].dn & 0b110) != 0 =>
                                    applyLagWithStartEndpoint(relEF, lag, cal),
                                _ => applyLag(relEF, lag, cal)
                            };

                            // A finished predecessor's link stays active only if its lagged date
                            // falls after the data date. An unfinished predecessor's link is
                            // always active.
                            evh = act.actualFinish < int.MaxValue ? l > inputDataDate : true;
                        }
                        else
                        {
                            l = relEF;
                            // Without a lag, the link is active exactly when the predecessor has
                            // no actual finish, since int.MaxValue marks a missing actual date.
                            evh = act.actualFinish == int.MaxValue;
                        }
                    }
                    else if (act.actualStart < int.MaxValue)
                    {
                        // For a start-side link from a started predecessor, progress overrides
                        // logic, so the date comes from its actual start. Bit 3 of the
                        // predecessor's flags swaps in the period start data date.
                        int startTime =
                            (act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_1000) != 0
                                ? schedule.periodStartDataDate
                                : act.actualStart;

                        if (hasLag)
                        {
                            int lag = schedule.lags.rawArrayUnsafe[relIndex];
                            var cal = schedule.calendars.rawArrayUnsafe[act.calendarId];
                            // The full lag from schedule.lags is applied here, with no impulse
                            // variants.
                            l = applyLag(startTime, lag, cal);
                            evh = l > inputDataDate;
                        }
                        else
                        {
                            l = startTime;
                            // An unlagged link from an already started predecessor never counts as
                            // active.
                            evh = false;
                        }
                    }
                    else
                    {
                        // A predecessor that has not started yet contributes its remaining early
                        // start, and the link is active whether or not it has a lag.
                        int relES = output.actRemEarlyStarts.rawArrayUnsafe[relId];

                        if (hasLag)
                        {
                            int lag = schedule.lags.rawArrayUnsafe[relIndex];
                            var cal = schedule.calendars.rawArrayUnsafe[act.calendarId];
                            l = impulse switch
                            {
                                Engine.Impulse.Minimal when (actImpulse.rawArrayUnsafe[relId].dn & 0b110) != 0 =>
                                    applyLagWithFinishEndpoint(relES, lag, cal),
                                Engine.Impulse.Limit when (actImpulse.rawArrayUnsafe[relId].dn & 0b110) != 0 =>
                                    applyLagWithStartEndpoint(relES, lag, cal),
                                _ => applyLag(relES, lag, cal)
                            };
                            evh = true;
                        }
                        else
                        {
                            l = relES;
                            evh = true;
                        }
                    }

                    // Both arrays are indexed by relationship index, so each link's result is kept
                    // for later readers.
                    relDrivingDates.rawArrayUnsafe[relIndex] = l;
                    relDrivingDateIsActive.rawArrayUnsafe[relIndex] = evh;

                    // FS and SS results bound the start side (maxLogicalStart). FF and SF
                    // results bound the finish side (maxLogicalFinish). Both start at
                    // int.MinValue, so an activity with no usable links keeps int.MinValue.
                    if (relType == RelationshipType.FinishToStart || relType == RelationshipType.StartToStart)
                    {
                        maxLogicalStart = maxLogicalStart < l ? l : maxLogicalStart;
                    }
                    else
                    {
                        maxLogicalFinish = maxLogicalFinish < l ? l : maxLogicalFinish;
                    }
                }

                // Moves to the next record in this activity's contiguous block.
                predIndex = predIndex + 1;

                // Bit 27 marks the activity's last predecessor. The test reads the current word,
                // so a final link that was skipped as not counting still ends the loop.
                hasNext = (relFlags & 0x0800_0000) == 0;
            }

            // Bit 1 of this activity's flags adds its external early start as another start-side
            // bound.
            if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_0010) != 0)
            {
                var extEarlyStart = schedule.activityExternalEarlyStarts[activity.id];
                int l = extEarlyStart.Date;
                maxLogicalStart = maxLogicalStart < l ? l : maxLogicalStart;
            }

            // Bit 0 adds the resume date of a suspension as a start-side bound; the suspend date
            // is discarded.
            if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_0001) != 0)
            {
                var (_, resumeDate) = schedule.activitySuspendResumeDates[activity.id];
                int l = resumeDate;
                maxLogicalStart = maxLogicalStart < l ? l : maxLogicalStart;
            }

            // No retained-ancestor information is kept in this mode, so later reads of this
            // activity's flags see them cleared.
            actRetainedAncestorFlags.rawArrayUnsafe[activity.id] = default(ActivityRetainedAncestorFlags);

            int l1, l2;
            // The activity's own type collapses the two bounds. An LOE keeps only a start bound
            // and a milestone only a finish bound, each taking the larger value. Example: start
            // 100 and finish 150 give (150, MinValue) for an LOE, (MinValue, 150) for a milestone
            // and (100, 150) otherwise.
            switch ((ActivityType)(activity.predsOffset_activityType & 0b111))
            {
                case ActivityType.LOE:
                    l1 = maxLogicalStart < maxLogicalFinish ? maxLogicalFinish : maxLogicalStart;
                    l2 = int.MinValue;
                    break;
                case ActivityType.Milestone:
                    l1 = int.MinValue;
                    l2 = maxLogicalStart < maxLogicalFinish ? maxLogicalFinish : maxLogicalStart;
                    break;
                default:
                    l1 = maxLogicalStart;
                    l2 = maxLogicalFinish;
                    break;
            }

            // Only the start bound is stored; successors processed with retained logic read it as
            // predLogicalStart.
            output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = l1;
            return (l1, l2);
        }

        /// <summary>
        /// Retained-logic variant of the same walk. Lags on logic dates use remaining values, and
        /// finished or started predecessors can still pass logic through. It also records whether
        /// an active link drives either side, so that successors can carry that forward.
        /// </summary>
        internal static (int, int) computeLogicalDatesSDARetainedLogic<a>(
            Engine.Impulse impulse, TypedIndexArray<Engine.ActShiftingStatus> actImpulse,
            ScheduleInputs<a> schedule, ActivityInputs activity, ForwardPassOutput output)
        {
            int maxLogicalStart = int.MinValue;
            int maxLogicalFinish = int.MinValue;

            // When set, an SS link from a started predecessor is measured from its actual start,
            // as in the progress-override method. SF links never take that branch.
            bool actualStartRetLogic = schedule.ignoreRetainedLogicForStartToStart;

            // ef collects whether any start-side input is active (FS, SS, external early start or
            // resume date); ls does the same for finish-side links.
            bool ef = false;
            bool ls = false;

            int inputDataDate = output.inputDataDate;

            // Remaining lags drive the logic dates, while the full lags in schedule.lags are
            // applied separately to actual dates.
            var remLags = schedule.remLags;

            var relDrivingDates = output.relDrivingDates;
            var actRetainedAncestorFlags = output.actRetainedAncestorFlags;
            var relDrivingDateIsActive = output.relDrivingDateIsActive;

            var actLogicalEarlyStarts = output.actLogicalEarlyStarts;

            int predIndex = activity.predsOffset_activityType >> 3;
            bool hasNext = predIndex >= 0;

            while (hasNext)
            {
                var rel = schedule.predecessorRelationships.rawArrayUnsafe[predIndex];
                int relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                int relIndex = relFlags & 0x01FF_FFFF;

                if ((relFlags & unchecked((int)0xC000_0000)) != int.MinValue)
                {
                    relDrivingDates.rawArrayUnsafe[relIndex] = int.MinValue;
                    relDrivingDateIsActive.rawArrayUnsafe[relIndex] = false;
                }
                else
                {
                    int relId = rel.relatedId;
                    var act = schedule.activities.rawArrayUnsafe[relId];

                    var actType = (ActivityType)(act.predsOffset_activityType & 0b111);
                    var declaredRelType = (RelationshipType)((relFlags >> 25) & 0b11);
                    RelationshipType relType;
                    if (actType == ActivityType.Milestone)
                    {
                        if (declaredRelType == RelationshipType.StartToStart) relType = RelationshipType.FinishToStart;
                        else if (declaredRelType == RelationshipType.StartToFinish) relType = RelationshipType.FinishToFinish;
                        else relType = declaredRelType;
                    }
                    else if (actType == ActivityType.LOE)
                    {
                        if (declaredRelType == RelationshipType.FinishToStart) relType = RelationshipType.StartToStart;
                        else if (declaredRelType == RelationshipType.FinishToFinish) relType = RelationshipType.StartToFinish;
                        else relType = declaredRelType;
                    }
                    else
                    {
                        relType = declaredRelType;
                    }

                    bool hasLag = (relFlags & 0x2000_0000) != 0;
                    int rlsDate;
                    bool evh;

                    if (relType == RelationshipType.FinishToStart || relType == RelationshipType.FinishToFinish)
                    {
                        int relEF = output.actRemEarlyFinishes.rawArrayUnsafe[relId];
                        if (hasLag)
                        {
                            var cal = schedule.calendars.rawArrayUnsafe[act.calendarId];
                            int lag = remLags.rawArrayUnsafe[relIndex];
                            // For an unfinished predecessor, the date is the lagged remaining
                            // early finish and the link is always active. The impulse helpers here
                            // depend only on bit 1 of dn.
                            if (act.actualFinish == int.MaxValue)
                            {
                                rlsDate = impulse switch
                                {
                                    Engine.Impulse.Minimal when (actImpulse.rawArrayUnsafe[relId].dn & 0b010) != 0 =>
                                        applyLagWithFinishEndpoint(relEF, lag, cal),
                                    Engine.Impulse.Limit when (actImpulse.rawArrayUnsafe[relId].dn & 0b010) != 0 =>
                                        applyLagWithStartEndpoint(relEF, lag, cal),
                                    _ => applyLag(relEF, lag, cal)
                                };
                                evh = true;
                            }
                            else
                            {
                                // For a finished predecessor, an impulse helper is used only if
                                // bit 1 of dn is set and relEF survives a round trip: working time
                                // plus one unit, converted back as a finish, minus one, gives
                                // relEF again. Otherwise applyLag is used.
                                int l0 = impulse switch
                                {
                                    Engine.Impulse.Minimal when (actImpulse.rawArrayUnsafe[relId].dn & 0b010) != 0
                                        && cal.ToRealTimeFinish(cal.ToWorkingTime(relEF) + 1) - 1 == relEF =>
                                        applyLagWithFinishEndpoint(relEF, lag, cal),
                                    Engine.Impulse.Limit when (actImpulse.rawArrayUnsafe[relId].dn & 0b010) != 0
                                        && cal.ToRealTimeFinish(cal.ToWorkingTime(relEF) + 1) - 1 == relEF =>
                                        applyLagWithStartEndpoint(relEF, lag, cal),
                                    _ => applyLag(relEF, lag, cal)
                                };

                                // While this activity, not the predecessor, is unfinished, the
                                // date is also kept no earlier than the predecessor's actual
                                // finish plus the full lag. Example: early 120 and l0 110 give
                                // 120.
                                if (activity.actualFinish == int.MaxValue)
                                {
                                    // Bit 4 of the predecessor's flags swaps its actual finish for
                                    // the period start data date.
                                    int finishTmp =
                                        (act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0001_0000) != 0
                                            ? schedule.periodStartDataDate
                                            : act.actualFinish;
                                    int early = applyLag(finishTmp, schedule.lags.rawArrayUnsafe[relIndex], cal);
                                    rlsDate = early < l0 ? l0 : early;
                                }
                                else
                                {
                                    rlsDate = l0;
                                }

                                // The link is active if its date is after the data date or if the
                                // predecessor has HasRetainedFinishPred set, so logic can pass
                                // through finished predecessors.
                                evh = rlsDate > inputDataDate
                                      || actRetainedAncestorFlags.rawArrayUnsafe[relId].HasRetainedFinishPred;
                            }
                        }
                        else
                        {
                            rlsDate = relEF;
                            // Without a lag, the link is active if the predecessor is unfinished
                            // or carries HasRetainedFinishPred.
                            evh = act.actualFinish == int.MaxValue
                                  || actRetainedAncestorFlags.rawArrayUnsafe[relId].HasRetainedFinishPred;
                        }
                    }
                    else if (relType == RelationshipType.StartToStart
                             && actualStartRetLogic && act.actualStart < int.MaxValue)
                    {
                        // This SS branch follows the progress-override rule, including that an
                        // unlagged link is never active.
                        int startTime =
                            (act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_1000) != 0
                                ? schedule.periodStartDataDate
                                : act.actualStart;

                        if (hasLag)
                        {
                            var cal = schedule.calendars.rawArrayUnsafe[act.calendarId];
                            int lag = schedule.lags.rawArrayUnsafe[relIndex];
                            rlsDate = applyLag(startTime, lag, cal);
                            evh = rlsDate > inputDataDate;
                        }
                        else
                        {
                            rlsDate = startTime;
                            evh = false;
                        }
                    }
                    else
                    {
                        int relES = output.actRemEarlyStarts.rawArrayUnsafe[relId];
                        // An in-progress predecessor, with an actual start but no actual finish,
                        // is measured from its logical early start rather than its remaining early
                        // start.
                        bool inProgress = act.actualStart < int.MaxValue && act.actualFinish == int.MaxValue;

                        if (hasLag)
                        {
                            int lag = remLags.rawArrayUnsafe[relIndex];
                            var cal = schedule.calendars.rawArrayUnsafe[act.calendarId];
                            if (inProgress)
                            {
                                // This value was stored for relId by an earlier call of either
                                // method; int.MinValue means the predecessor had no start bound.
                                int predLogicalStart = actLogicalEarlyStarts.rawArrayUnsafe[relId];
                                int startTmp =
                                    (act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_1000) != 0
                                        ? schedule.periodStartDataDate
                                        : act.actualStart;
                                // This is the floor: the actual start plus the full lag.
                                int early = applyLag(startTmp, schedule.lags.rawArrayUnsafe[relIndex], cal);
                                // A missing logical start stays int.MinValue instead of being
                                // lagged, so the floor decides. The impulse check here uses bit 0
                                // of dn and the same round-trip test on predLogicalStart.
                                int l = predLogicalStart == int.MinValue
                                    ? int.MinValue
                                    : impulse switch
                                    {
                                        Engine.Impulse.Minimal when (actImpulse.rawArrayUnsafe[relId].dn & 0b001) != 0
                                            && cal.ToRealTimeFinish(cal.ToWorkingTime(predLogicalStart) + 1) - 1 == predLogicalStart =>
                                            applyLagWithFinishEndpoint(predLogicalStart, lag, cal),
                                        Engine.Impulse.Limit when (actImpulse.rawArrayUnsafe[relId].dn & 0b001) != 0
                                            && cal.ToRealTimeFinish(cal.ToWorkingTime(predLogicalStart) + 1) - 1 == predLogicalStart =>
                                            applyLagWithStartEndpoint(predLogicalStart, lag, cal),
                                        _ => applyLag(predLogicalStart, lag, cal)
                                    };

                                // The later date wins. Example: early 200 and l MinValue give 200.
                                rlsDate = early < l ? l : early;
                                evh = rlsDate > inputDataDate
                                      || actRetainedAncestorFlags.rawArrayUnsafe[relId].HasRetainedStartPred;
                            }
                            else if (act.actualStart == int.MaxValue)
                            {
                                // For a predecessor that has not started, the date is the lagged
                                // remaining early start and the link is always active. The impulse
                                // helpers here are keyed on bit 2 of dn.
                                rlsDate = impulse switch
                                {
                                    Engine.Impulse.Minimal when (actImpulse.rawArrayUnsafe[relId].dn & 0b100) != 0 =>
                                        applyLagWithFinishEndpoint(relES, lag, cal),
                                    Engine.Impulse.Limit when (actImpulse.rawArrayUnsafe[relId].dn & 0b100) != 0 =>
                                        applyLagWithStartEndpoint(relES, lag, cal),
                                    _ => applyLag(relES, lag, cal)
                                };
                                evh = true;
                            }
                            else
                            {
                                // A finished predecessor follows the same shape as the finished
                                // finish-side case, but uses the remaining early start, bit 2 of
                                // dn and HasRetainedStartPred.
                                int l0 = impulse switch
                                {
                                    Engine.Impulse.Minimal when (actImpulse.rawArrayUnsafe[relId].dn & 0b100) != 0
                                        && cal.ToRealTimeFinish(cal.ToWorkingTime(relES) + 1) - 1 == relES =>
                                        applyLagWithFinishEndpoint(relES, lag, cal),
                                    Engine.Impulse.Limit when (actImpulse.rawArrayUnsafe[relId].dn & 0b100) != 0
                                        && cal.ToRealTimeFinish(cal.ToWorkingTime(relES) + 1) - 1 == relES =>
                                        applyLagWithStartEndpoint(relES, lag, cal),
                                    _ => applyLag(relES, lag, cal)
                                };

                                if (activity.actualFinish == int.MaxValue)
                                {
                                    int startTmp =
                                        (act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_1000) != 0
                                            ? schedule.periodStartDataDate
                                            : act.actualStart;
                                    // The floor is the actual start (or the period start data date
                                    // under bit 3) plus the full lag, applied only while this
                                    // activity is unfinished.
                                    int early = applyLag(startTmp, schedule.lags.rawArrayUnsafe[relIndex], cal);
                                    rlsDate = early < l0 ? l0 : early;
                                }
                                else
                                {
                                    rlsDate = l0;
                                }

                                evh = rlsDate > inputDataDate
                                      || actRetainedAncestorFlags.rawArrayUnsafe[relId].HasRetainedStartPred;
                            }
                        }
                        else if (inProgress)
                        {
                            // An unlagged in-progress link takes the later of the actual start and
                            // the predecessor's logical early start; a MinValue logical start
                            // leaves the actual start.
                            int startTmp =
                                (act.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_1000) != 0
                                    ? schedule.periodStartDataDate
                                    : act.actualStart;
                            int predLogicalStart = actLogicalEarlyStarts.rawArrayUnsafe[relId];
                            rlsDate = startTmp < predLogicalStart ? predLogicalStart : startTmp;
                            // Such a link becomes active only through the predecessor's retained
                            // start flag, never from its date.
                            evh = actRetainedAncestorFlags.rawArrayUnsafe[relId].HasRetainedStartPred;
                        }
                        else
                        {
                            // A predecessor that has not started or has finished gives its
                            // remaining early start. The link is active if the predecessor has not
                            // started or carries HasRetainedStartPred.
                            rlsDate = relES;
                            evh = act.actualStart == int.MaxValue
                                  || actRetainedAncestorFlags.rawArrayUnsafe[relId].HasRetainedStartPred;
                        }
                    }

                    relDrivingDates.rawArrayUnsafe[relIndex] = rlsDate;
                    relDrivingDateIsActive.rawArrayUnsafe[relIndex] = evh;

                    if (relType == RelationshipType.FinishToStart || relType == RelationshipType.StartToStart)
                    {
                        maxLogicalStart = maxLogicalStart < rlsDate ? rlsDate : maxLogicalStart;

                        // Activity of start-side links feeds ef; activity of finish-side links
                        // feeds ls.
                        ef = ef || evh;
                    }
                    else
                    {
                        maxLogicalFinish = maxLogicalFinish < rlsDate ? rlsDate : maxLogicalFinish;

                        ls = ls || evh;
                    }
                }

                predIndex = predIndex + 1;

                hasNext = (relFlags & 0x0800_0000) == 0;
            }

            // The external early start and resume date bound the start as in the other method, and
            // they also set ef when they lie after the data date.
            if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_0010) != 0)
            {
                var extEarlyStart = schedule.activityExternalEarlyStarts[activity.id];
                int wkngDate = extEarlyStart.Date;
                maxLogicalStart = maxLogicalStart < wkngDate ? wkngDate : maxLogicalStart;

                ef = ef || (wkngDate > inputDataDate);
            }

            if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes & 0b00_0000_0001) != 0)
            {
                var (_, resumeDate) = schedule.activitySuspendResumeDates[activity.id];
                int wkngDate = resumeDate;
                maxLogicalStart = maxLogicalStart < wkngDate ? wkngDate : maxLogicalStart;

                ef = ef || (wkngDate > inputDataDate);
            }

            // The packed byte holds 2 when ef is set, plus 1 when ef or ls is set. Examples: ls
            // alone gives 1, ef gives 3 and neither gives 0. Successors read this through
            // HasRetainedFinishPred and HasRetainedStartPred.
            actRetainedAncestorFlags.rawArrayUnsafe[activity.id] =
                new ActivityRetainedAncestorFlags((byte)((ef ? 2 : 0) | (ef || ls ? 1 : 0)));

            // The bounds are collapsed by the activity's own type, as in the progress-override
            // method.
            int l1, l2;
            switch ((ActivityType)(activity.predsOffset_activityType & 0b111))
            {
                case ActivityType.LOE:
                    l1 = maxLogicalStart < maxLogicalFinish ? maxLogicalFinish : maxLogicalStart;
                    l2 = int.MinValue;
                    break;
                case ActivityType.Milestone:
                    l1 = int.MinValue;
                    l2 = maxLogicalStart < maxLogicalFinish ? maxLogicalFinish : maxLogicalStart;
                    break;
                default:
                    l1 = maxLogicalStart;
                    l2 = maxLogicalFinish;
                    break;
            }

            // The start bound is stored for successors' in-progress start-side links.
            actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = l1;
            return (l1, l2);
        }
    }
}
