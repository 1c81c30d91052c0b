/*
 * Turns a request to run a sequence of tag-access primitives into LLRP messages, and turns the
 * reader's access report back into per-primitive results. create_ADD_ROSPEC copies the current
 * settings and narrows them to one antenna port when asked. It then uses
 * determineInventoryAndFilterRules to turn a hex target-tag string with 'x' wild nybbles into EPC
 * tag filters, plus a target class that picks the session, search mode and tag-observation stop
 * trigger. create_ADD_ACCESSSPEC encodes each primitive as one op-spec, numbering OpSpecIDs from 1
 * in list order. assignPrimitiveResults later walks the same primitive list and pairs each entry
 * with the op-spec result at the same position, so both lists must keep the same order.
 */
namespace Impinj.OctaneSdk.Internals
{
    using System;
    using System.Threading;
    using Org.LLRP.LTK.LLRPV1;
    using Org.LLRP.LTK.LLRPV1.DataType;
    using Org.LLRP.LTK.LLRPV1.Impinj;

    public partial class LtkProxy
    {
        /// <summary>
        /// Builds the access spec in three steps: the base message from AccessEncoder, an Impinj
        /// configuration parameter attached to it, and then one op-spec per primitive appended to
        /// its AccessCommand. The out message is assigned only after every primitive has encoded.
        /// The first primitive that yields no op-spec ends the method with Result.Error and
        /// addAccessSpec left null. With an empty primitive list the loop never runs, so the
        /// message is handed out while the return value stays Result.Error.
        /// </summary>
        private Result create_ADD_ACCESSSPEC(
            RunPrimitiveSequenceParams accessParams,
            FeatureSet featureSet,
            out MSG_ADD_ACCESSSPEC addAccessSpec,
            ErrorMessageReceiver errors)
        {
            // The common fields, such as RetryCount, are read through this cast view, while the
            // primitive list is read from accessParams itself.
            CommonAccessParams baseParams = accessParams as CommonAccessParams;
            Result result = Result.Error;
            addAccessSpec = null;
            MSG_ADD_ACCESSSPEC addSpec = AccessEncoder.Encode_ADD_ACCESSSPEC(baseParams, featureSet, errors);
            // A null from the encoder means it rejected the common parameters; whatever it
            // reported is in errors, and no op-specs are built.
            if (null == addSpec)
            {
                return Result.Error;
            }
            // Every encoded primitive below is appended to this one command's op-spec list, so the
            // list order is the primitive order.
            PARAM_AccessCommand command = addSpec.AccessSpec.AccessCommand;
            // The retry count below and any block-write word count found in the loop are both set
            // on this one configuration object, so they apply to the whole access spec rather than
            // to a single op-spec.
            PARAM_ImpinjAccessSpecConfiguration ltkAccessSpecConfig = new PARAM_ImpinjAccessSpecConfiguration();
            addSpec.AccessSpec.AddCustomParameter(ltkAccessSpecConfig);
            // A retry count of zero or less leaves the retry parameter out of the configuration
            // entirely.
            if (0 < baseParams.RetryCount)
            {
                PARAM_ImpinjOpSpecRetryCount ltkOpSpecRetryCount = new PARAM_ImpinjOpSpecRetryCount();
                ltkAccessSpecConfig.ImpinjOpSpecRetryCount = ltkOpSpecRetryCount;
                ltkOpSpecRetryCount.RetryCount = (UInt16)baseParams.RetryCount;
            }
            // IDs are handed out only when an op-spec is actually added, so the primitives Read,
            // Write and Lock get IDs 1, 2 and 3. A failure stops the method before any gap in the
            // numbering could appear.
            UInt16 opSpecId = 1;
            foreach (PrimitiveParams primParams in accessParams.PrimitiveParams)
            {
                // Reset for each primitive, so that a primitive of an unrecognised type, or one
                // whose encoder returns null, leaves Error and ends the loop below.
                result = Result.Error;
                // Locate the type of messages to encode and encode them
                PrimitiveGetBlockPermalockParams gbpp = primParams as PrimitiveGetBlockPermalockParams;
                // The type tests are separate ifs rather than an else chain, so each primitive is
                // tested against every kind in turn. Each matching branch encodes, numbers and
                // appends its op-spec and marks success.
                if (null != gbpp)
                {
                    PARAM_ImpinjGetBlockPermalockStatus ltkGetBlockPermalockStatus = AccessEncoder.Encode_GetBlockPermalockStatus(baseParams, gbpp, featureSet, errors);
                    if (null != ltkGetBlockPermalockStatus)
                    {
                        ltkGetBlockPermalockStatus.OpSpecID = opSpecId++;
                        command.AccessCommandOpSpec.Add(ltkGetBlockPermalockStatus);
                        result = Result.Success;
                    }
                }
                PrimitiveGetQtConfigParams gqtp = primParams as PrimitiveGetQtConfigParams;
                if (null != gqtp)
                {
                    PARAM_ImpinjGetQTConfig ltkGetQTConfig = AccessEncoder.Encode_GetQTConfig(baseParams, gqtp, featureSet, errors);
                    if (null != ltkGetQTConfig)
                    {
                        ltkGetQTConfig.OpSpecID = opSpecId++;
                        command.AccessCommandOpSpec.Add(ltkGetQTConfig);
                        result = Result.Success;
                    }
                }
                PrimitiveKillParams kp = primParams as PrimitiveKillParams;
                if (null != kp)
                {
                    PARAM_C1G2Kill ltkKill = AccessEncoder.Encode_C1G2Kill(baseParams, kp, featureSet, errors);
                    if (null != ltkKill)
                    {
                        ltkKill.OpSpecID = opSpecId++;
                        command.AccessCommandOpSpec.Add(ltkKill);
                        result = Result.Success;
                    }
                }
                PrimitiveLockParams lp = primParams as PrimitiveLockParams;
                if (null != lp)
                {
                    PARAM_C1G2Lock ltkLock = AccessEncoder.Encode_C1G2Lock(baseParams, lp, featureSet, errors);
                    if (null != ltkLock)
                    {
                        ltkLock.OpSpecID = opSpecId++;
                        command.AccessCommandOpSpec.Add(ltkLock);
                        result = Result.Success;
                    }
                }
                PrimitiveReadParams rp = primParams as PrimitiveReadParams;
                if (null != rp)
                {
                    PARAM_C1G2Read ltkRead = AccessEncoder.Encode_C1G2Read(baseParams, rp, featureSet, errors);
                    if (null != ltkRead)
                    {
                        ltkRead.OpSpecID = opSpecId++;
                        command.AccessCommandOpSpec.Add(ltkRead);
                        result = Result.Success;
                    }
                }
                PrimitiveSetBlockPermalockParams sbpp = primParams as PrimitiveSetBlockPermalockParams;
                if (null != sbpp)
                {
                    PARAM_ImpinjBlockPermalock ltkBlockPermalock = AccessEncoder.Encode_BlockPermalock(baseParams, sbpp, featureSet, errors);
                    if (null != ltkBlockPermalock)
                    {
                        ltkBlockPermalock.OpSpecID = opSpecId++;
                        command.AccessCommandOpSpec.Add(ltkBlockPermalock);
                        result = Result.Success;
                    }
                }
                PrimitiveSetQtConfigParams sqtp = primParams as PrimitiveSetQtConfigParams;
                if (null != sqtp)
                {
                    PARAM_ImpinjSetQTConfig ltkSetQTConfig = AccessEncoder.Encode_SetQTConfig(baseParams, sqtp, featureSet, errors);
                    if (null != ltkSetQTConfig)
                    {
                        ltkSetQTConfig.OpSpecID = opSpecId++;
                        command.AccessCommandOpSpec.Add(ltkSetQTConfig);
                        result = Result.Success;
                    }
                }
                PrimitiveWriteParams wp = primParams as PrimitiveWriteParams;
                if (null != wp)
                {
                    // This block-write choice must agree with the one in assignPrimitiveResults,
                    // which uses the same flag to pick the block-write or plain-write result
                    // decoder.
                    if (wp.IsBlockWriteUsed)
                    {
                        // The word-count parameter is added only for counts above one, on readers
                        // that report multiword block-write support. For example, a count of 2
                        // sets WordCount to 2, while a count of 1 adds nothing. Because it lives
                        // on the shared configuration, a later block-write primitive in the same
                        // sequence overwrites an earlier one's count.
                        if (1 < wp.BlockWriteWordCount && featureSet.IsMultiwordBlockWriteAvailable)
                        {
                            PARAM_ImpinjBlockWriteWordCount ltkBlockWriteWordCount = new PARAM_ImpinjBlockWriteWordCount();
                            ltkAccessSpecConfig.ImpinjBlockWriteWordCount = ltkBlockWriteWordCount;
                            ltkBlockWriteWordCount.WordCount = (UInt16)wp.BlockWriteWordCount;
                        }
                        PARAM_C1G2BlockWrite ltkBlockWrite = AccessEncoder.Encode_C1G2BlockWrite(baseParams, wp, featureSet, errors);
                        if (null != ltkBlockWrite)
                        {
                            ltkBlockWrite.OpSpecID = opSpecId++;
                            command.AccessCommandOpSpec.Add(ltkBlockWrite);
                            result = Result.Success;
                        }
                    }
                    else
                    {
                        PARAM_C1G2Write ltkWrite = AccessEncoder.Encode_C1G2Write(baseParams, wp, featureSet, errors);
                        if (null != ltkWrite)
                        {
                            ltkWrite.OpSpecID = opSpecId++;
                            command.AccessCommandOpSpec.Add(ltkWrite);
                            result = Result.Success;
                        }
                    }
                }
                // Op-specs already appended are discarded along with addSpec, since the out
                // parameter is still null at this point.
                if (Result.Success != result)
                {
                    return result;
                }
            }

            // Reached only when every primitive produced an op-spec, or when the list was empty.
            addAccessSpec = addSpec;
            return result;
        }

        /// <summary>
        /// Builds the ROSpec that inventories for the target tag during an access sequence. It
        /// works on a copy of the reader settings, restricts antennas, and derives the tag filters
        /// and target class. It then encodes the ROSpec from those settings and replaces the
        /// encoded AISpec stop trigger with a tag-observation trigger bounded by TimeoutInMs.
        /// Returns InvalidSettings when the settings encoder fails and Error for a target class it
        /// does not handle; addRoSpec stays null on any failure.
        /// </summary>
        private Result create_ADD_ROSPEC(
            RunPrimitiveSequenceParams accessParams,
            FeatureSet featureSet,
            out MSG_ADD_ROSPEC addRoSpec,
            ErrorMessageReceiver errors)
        {
            addRoSpec = null;
            TargetTagType targetTagType;

            // Make a copy of our current settings and populate it with parameters that
            // will specify the singulation criteria.  We make a copy so that the settings
            // that the user can get by reading Reader.Settings won't get clobbered with
            // funny settings just because we use a funny access sequence.
            Settings access = new Settings(Settings);

            // The enable flags below are changed on the antenna entries of the copied settings,
            // which then feed the encoder.
            AntennaSettings[] antSettings = access.Antennas.Elements;
            // Port 0 means no port was chosen, so every antenna keeps its enable state. If no
            // antenna has the requested port number, the loop disables them all.
            if (0 != accessParams.AntennaPortNumber)
            {
                // If the user specified a particular antenna port to apply this access to,
                // then disable all but that port in the ROSpec until we're done.  Otherwise,
                // the ROSpec will most likely be turned on based on some other port, and
                // there won't be any response to the access command.
                foreach (AntennaSettings antSetting in antSettings)
                {
                    if (antSetting.PortNumber == accessParams.AntennaPortNumber)
                    {
                        antSetting.IsEnabled = true;
                    }
                    else
                    {
                        antSetting.IsEnabled = false;
                    }
                }
            }

            // Writes tag filters into the copied settings and reports whether the target is the
            // next tag seen, one specific tag or a wildcard pattern.
            Result result = determineInventoryAndFilterRules(accessParams.TargetTag, access, out targetTagType);
            if (Result.Success != result)
            {
                return result;
            }

            // All three classes disable auto start and auto stop and hold reports until queried. A
            // specific tag adds session 0, single-target search and a population estimate of 1. A
            // wildcard adds session 1 and dual-target search but keeps the copied population
            // estimate. The next-tag case keeps the copied session and search mode.
            switch (targetTagType)
            {
                case TargetTagType.NextTagSeen:
                    // Set up the ROSpec to match the general case of the next tag seen
                    access.AutoStart.Mode = AutoStartMode.None;
                    access.AutoStop.Mode = AutoStopMode.None;
                    access.Report.Mode = ReportMode.WaitForQuery;
                    break;
                case TargetTagType.SpecificTag:
                    // Do the stuff needed to set up ROSpec for selecting a specific tag
                    access.AutoStart.Mode = AutoStartMode.None;
                    access.AutoStop.Mode = AutoStopMode.None;
                    access.Report.Mode = ReportMode.WaitForQuery;
                    access.Session = 0;
                    access.SearchMode = SearchMode.SingleTarget;
                    access.TagPopulationEstimate = 1;
                    break;
                case TargetTagType.WildcardTag:
                    // Do the other stuff to set up ROSpec for inventorying a wildcarded tag
                    access.AutoStart.Mode = AutoStartMode.None;
                    access.AutoStop.Mode = AutoStopMode.None;
                    access.Report.Mode = ReportMode.WaitForQuery;
                    access.Session = 1;
                    access.SearchMode = SearchMode.DualTarget;
                    break;
                // TargetTagType.None, the value determineInventoryAndFilterRules starts from,
                // lands here, though every success path of that method assigns one of the three
                // handled classes.
                default:
                    return Result.Error;
            }

            // Create an ADD_ROSPEC message using the updated settings
            MSG_ADD_ROSPEC ltkAddRoSpec = SettingsEncoder.Encode_ADD_ROSPEC(access, featureSet, errors);
            // A null ROSpec means the adjusted settings could not be encoded, and this is reported
            // as InvalidSettings rather than Error.
            if (null == ltkAddRoSpec)
            {
                return Result.InvalidSettings;
            }

            // Now we have to update the StopTrigger because we have a more specific stop
            // condition than is present in the settings.
            PARAM_AISpec ltkAiSpec = ltkAddRoSpec.ROSpec.SpecParameter[0] as PARAM_AISpec;
            // The first spec parameter of the encoded ROSpec is taken to be its AISpec. Its stop
            // trigger type and tag-observation trigger are overwritten below, whatever the
            // settings specified.
            PARAM_AISpecStopTrigger ltkStopTrigger = ltkAiSpec.AISpecStopTrigger;
            switch (targetTagType)
            {
                case TargetTagType.NextTagSeen:
                case TargetTagType.SpecificTag:
                    // For a single target, inventory stops as soon as one tag is seen or
                    // TimeoutInMs elapses, whichever comes first.
                    PARAM_TagObservationTrigger ltkTagObsTrigger = new PARAM_TagObservationTrigger();
                    ltkTagObsTrigger.TriggerType = ENUM_TagObservationTriggerType.Upon_Seeing_N_Tags_Or_Timeout;
                    ltkTagObsTrigger.NumberOfTags = 1;
                    ltkTagObsTrigger.Timeout = System.Convert.ToUInt32(accessParams.TimeoutInMs);
                    ltkStopTrigger.AISpecStopTriggerType = ENUM_AISpecStopTriggerType.Tag_Observation;
                    ltkStopTrigger.TagObservationTrigger = ltkTagObsTrigger;
                    break;
                case TargetTagType.WildcardTag:
                    ltkTagObsTrigger = new PARAM_TagObservationTrigger();
                    // A wildcard can match several tags, so the stop waits for one attempt to see
                    // every tag in the field of view, or for the timeout.
                    ltkTagObsTrigger.TriggerType = ENUM_TagObservationTriggerType.N_attempts_to_see_all_tags_in_the_FOV__or_Timeout;
                    ltkTagObsTrigger.NumberOfAttempts = 1;
                    ltkTagObsTrigger.Timeout = System.Convert.ToUInt32(accessParams.TimeoutInMs);
                    ltkStopTrigger.AISpecStopTriggerType = ENUM_AISpecStopTriggerType.Tag_Observation;
                    ltkStopTrigger.TagObservationTrigger = ltkTagObsTrigger;
                    break;
                default:
                    return Result.Error;
            }

            // Assigned only after the stop trigger is in place.
            addRoSpec = ltkAddRoSpec;
            return Result.Success;
        }

        /// <summary>
        /// Determine the inventory/filter rules required to target a specific tag or tags.
        /// </summary>
        /// <param name="targetTag">String describing the tag we wish to access
        /// The way this field works is that hexadecimal digits (0..9, a..f, and A..F) may be
        /// literally specified to indicate specific nybbles of the tag, and 'x' or 'X' indicates
        /// a wild nybble, i.e. a wildcard that will match any nybble.  For example, the string 30F9D927386520 indicates
        /// that we're looking for a particular tag, whereas 3x3x500x13x27386x009 indicates a
        /// wild card search.
        /// </param>
        /// <param name="settings">Destination Settings object that will accumulate rules to match the target tag</param>
        /// <param name="targetTagType">Class of target tag</param>
        /// <returns>Result.Success if we could figure something out</returns>
        private Result determineInventoryAndFilterRules(string targetTag, Settings settings, out TargetTagType targetTagType)
        {
            // Run bookkeeping for the scan below, as indices into the string after its first four
            // characters. lastStartX and lastEndX bound the longest wildcard-free run found so
            // far, startX marks the start of the run being read, and -1 in each means none.
            int lastStartX = -1, lastEndX = -1;
            int startX = -1;
            bool wildcard = false;
            targetTagType = TargetTagType.None;

            // A null string, or one of fewer than four characters such as "30F", gives NextTagSeen
            // and leaves the filters in settings as copied, since no full type code can be read.
            if (null == targetTag || 4 > targetTag.Length)
            {
                // If they left out the target tag URI, it's a wildcard.  There aren't enough
                // hexadecimal digits in the target tag spec for us to even have a type code.
                // Just assign a plain wildcard filter.
                targetTagType = TargetTagType.NextTagSeen;
                return Result.Success;
            }

            // Decode the first 4 hexadecimal digits so we can construct a tag filter to
            // match the Protocol Control (PC) bits for the desired type code
            string strHexTypeCode = targetTag.Substring(0, 4);
            // A wild nybble is read as 0, and the first filter compares only the type-code bits
            // before the first one, so "3x3x..." matches on the four bits of the leading 3.
            // Convert.ToUInt16 throws FormatException for any other non-hex character.
            int firstWild = strHexTypeCode.IndexOfAny(new[] { 'x', 'X' });
            // Any 'x' among the first four characters already makes the whole target a wildcard,
            // and its position limits how many type-code bits the first filter compares.
            wildcard = 0 <= firstWild;
            // Worked example: "30F9" parses to 0x30F9. Masking with 0xF800 keeps 0x3000, and
            // shifting right by 8 gives 0x30, which is formatted below as the mask "30". The
            // leading five bits of that mask, 00110, are the same as the top five bits of 0x30F9.
            UInt16 typeCode = System.Convert.ToUInt16(strHexTypeCode.Replace('x', '0').Replace('X', '0'), 16);

            // Keep the top 5 bits of the PC word, moved into the low byte.
            typeCode = (UInt16)((typeCode & 0xF800) >> 8);

            // Set up our first tag filter so that it matches the type code we're looking for.
            settings.Filters.TagFilter1.MemoryBank = MemoryBank.Epc;
            // Bit 16 of the EPC bank is where the PC word begins, after the 16-bit CRC, so the
            // mask lines up with the top of the PC word.
            settings.Filters.TagFilter1.BitPointer = 16;
            // Only the bits before the first wild nybble are compared, capped at 5. "3x3x" has its
            // first 'x' at index 1 and compares 4 bits, "30x0" compares all 5, and "x000" compares
            // none.
            settings.Filters.TagFilter1.BitCount = wildcard ? Math.Min(5, firstWild * 4) : 5;
            // Two lowercase hex digits of the low byte; the filter reads only their leading
            // BitCount bits.
            settings.Filters.TagFilter1.TagMask = string.Format("{0:x2}", typeCode);
            settings.Filters.TagFilter1.FilterOp = TagFilterOp.Match;
            // Filter 1 alone stays in force unless a wildcard-free run is found after the first
            // four characters.
            settings.Filters.Mode = TagFilterMode.OnlyFilter1;

            // Skip the parts we've already parsed
            targetTag = targetTag.Substring(4);

            // Scan the rest of the supplied tag string and find the longest continuous
            // substring that has no wildcard characters.  We'll apply that as a second
            // filter that refines our search for the tag that we're looking for with this
            // access sequence.
            for (int i = 0; i < targetTag.Length; ++i)
            {
                // Each 'x' closes the current run if one is open. The run replaces the best so far
                // only when it is strictly longer, so of two equal runs the earlier one is kept.
                if ('x' == targetTag[i] || 'X' == targetTag[i])
                {
                    wildcard = true;
                    if (0 <= startX)
                    {
                        if (0 <= lastStartX)
                        {
                            // The run ends just before the 'x', so its length is i - startX; a run
                            // starting at 7 and closed by an 'x' at 12 has length 5.
                            int len = i - startX;
                            int lastLen = lastEndX - lastStartX + 1;
                            if (lastLen < len)
                            {
                                lastStartX = startX;
                                lastEndX = i - 1;
                            }
                        }
                        else
                        {
                            lastStartX = startX;
                            lastEndX = i - 1;
                        }
                        // Cleared so that the next hex digit opens a new run.
                        startX = -1;
                    }
                }
                else
                {
                    // Only the first digit of a run sets startX; further digits extend the run
                    // implicitly until the next 'x' or the end of the string.
                    if (0 > startX)
                    {
                        startX = i;
                    }
                }
            }
            // A run still open after the loop reaches the end of the string. It is measured the
            // same way, with the string length in place of the closing 'x' position.
            if (0 <= startX)
            {
                if (0 <= lastStartX)
                {
                    int len = targetTag.Length - startX;
                    int lastLen = lastEndX - lastStartX + 1;
                    if (lastLen < len)
                    {
                        lastStartX = startX;
                        lastEndX = targetTag.Length - 1;
                    }
                }
                else
                {
                    lastStartX = startX;
                    lastEndX = targetTag.Length - 1;
                }
            }

            // Check it out-- if we found a continuous region of the tag with non-wild
            // characters, use that.
            if (0 <= lastEndX)
            {
                // Second tag filter is an extension on the first tag filter.
                // First tag filter matches the type code, the second one
                // selects the longest string of non-wildcarded characters from the tag.
                settings.Filters.TagFilter2.MemoryBank = MemoryBank.Epc;
                // Worked example for "3x3x500x13x27386x009": after the first four characters the
                // rest is "500x13x27386x009", whose runs are "500", "13", "27386" and "009". The
                // longest, "27386", spans indices 7 to 11, giving BitPointer 32 + 7 * 4 = 60,
                // BitCount 20 and mask "27386". The offset 32 skips the 16-bit CRC and the 16-bit
                // PC word covered by the first four characters.
                settings.Filters.TagFilter2.FilterOp = TagFilterOp.Match;

                // Each hexadecimal digit describes 4 bits of the EPC.
                settings.Filters.TagFilter2.BitPointer = 32 + (lastStartX * 4);

                int numChars = lastEndX - lastStartX + 1;
                // For the specific tag "30F9D927386520", the whole remainder "D927386520" is one
                // run, so filter 2 compares 40 bits starting at bit 32.
                settings.Filters.TagFilter2.TagMask = targetTag.Substring(lastStartX, numChars);
                settings.Filters.TagFilter2.BitCount = numChars * 4;
                settings.Filters.Mode = TagFilterMode.Filter1AndFilter2;

                // Set by an 'x' either in the first four characters or in the remainder.
                if (wildcard)
                {
                    targetTagType = TargetTagType.WildcardTag;
                }
                else
                {
                    // No 'x' anywhere in the string counts as a specific tag, however few digits
                    // were given.
                    targetTagType = TargetTagType.SpecificTag;
                }
            }
            else
            {
                // Reached when nothing after the first four characters is a hex digit, as in
                // "3000xxxx" or exactly "3000". Filter 2 is reset and the mode stays OnlyFilter1.
                // The target is classed as a wildcard even when, as with "3000", no 'x' appears at
                // all.
                settings.Filters.TagFilter2 = new TagFilter();
                targetTagType = TargetTagType.WildcardTag;
            }
            return Result.Success;
        }

        /// <summary>
        /// Maps one RO_ACCESS_REPORT back onto the requested primitives. The report must carry
        /// exactly one tag with at least one op-spec result; otherwise Error is returned with
        /// accessResult left as newly constructed. Op-spec results are paired with primitives by
        /// position, and each per-type helper appends one entry to accessResult.PrimitiveResult and
        /// may downgrade accessResult.Result. The values the helpers return are not checked, so
        /// once the report passes the two checks the method returns Success, and failures show only
        /// inside accessResult.
        /// </summary>
        private Result assignPrimitiveResults(
            RunPrimitiveSequenceParams accessParams,
            MSG_RO_ACCESS_REPORT roAccessReport,
            out RunPrimitiveSequenceResult accessResult,
            ErrorMessageReceiver errors)
        {
            accessResult = new RunPrimitiveSequenceResult();

            if (1 != roAccessReport.TagReportData.Length)
            {
                return Result.Error;
            }
            // Only this single tag report is used; its op-spec results are consumed in order in
            // the loop below.
            PARAM_TagReportData trd = roAccessReport.TagReportData[0];
            if (0 == trd.AccessCommandOpSpecResult.Count)
            {
                return Result.Error;
            }

            // The accessed tag is decoded from the same report, using the proxy's feature set and
            // the reader identity.
            accessResult.TagAccessed = TagReportDecoder.DecodeTag(trd, FeatureSet, Reader.ReaderIdentity, errors);
            // Starts as Success. assignBlockWriteResult, assignGetBlockPermalockResult and
            // assignGetQtConfigResult overwrite it with a type-specific failure when their op-spec
            // fails, so with several failures the last one checked decides the value.
            accessResult.Result = AccessResult.Success;
            Result result;

            IParameter resultParam = null;
            int resultParamIndex = 0;
            foreach (PrimitiveParams param in accessParams.PrimitiveParams)
            {
                resultParam = null;
                result = Result.Error;
                // When the report holds fewer results than there are primitives, the remaining
                // primitives get a null resultParam. assignBlockWriteResult and the two Get
                // helpers still append an entry for them with no outcome filled in, which keeps
                // PrimitiveResult aligned with PrimitiveParams.
                if (resultParamIndex < trd.AccessCommandOpSpecResult.Count)
                {
                    resultParam = trd.AccessCommandOpSpecResult[resultParamIndex++];
                }

                // The index has already advanced here, so a primitive of none of the types below
                // consumes a result slot without adding an entry.
                if (param is PrimitiveGetBlockPermalockParams)
                {
                    result = assignGetBlockPermalockResult(accessResult, resultParam, errors);
                }

                if (param is PrimitiveGetQtConfigParams)
                {
                    result = assignGetQtConfigResult(accessResult, resultParam, errors);
                }

                if (param is PrimitiveKillParams)
                {
                    result = assignKillResult(
                        accessResult,
                        resultParam,
                        errors);
                }

                if (param is PrimitiveLockParams)
                {
                    result = assignLockResult(
                        accessResult,
                        resultParam,
                        errors);
                }

                if (param is PrimitiveReadParams)
                {
                    result = assignReadResult(
                        accessResult,
                        resultParam,
                        errors);
                }

                if (param is PrimitiveSetBlockPermalockParams)
                {
                    result = assignSetBlockPermalockResult(accessResult, resultParam, errors);
                }

                if (param is PrimitiveSetQtConfigParams)
                {
                    result = assignSetQtConfigResult(accessResult, resultParam, errors);
                }

                if (param is PrimitiveWriteParams)
                {
                    PrimitiveWriteParams writeParams = param as PrimitiveWriteParams;
                    // This is the same flag that chose C1G2BlockWrite over C1G2Write when
                    // encoding, so the decoder chosen here expects the matching op-spec result
                    // type.
                    if (writeParams.IsBlockWriteUsed)
                    {
                        result = assignBlockWriteResult(
                            accessResult,
                            resultParam,
                            errors);
                    }
                    else
                    {
                        result = assignWriteResult(
                            accessResult,
                            resultParam,
                            errors);
                    }
                }
            }

            return Result.Success;
        }

        /// <summary>
        /// Handle getting a C1G2 BlockWrite op-spec result and add it to our reply list in the access result
        /// </summary>
        /// <param name="accessResult">Results we have accumulated so far for this access command</param>
        /// <param name="resultParam">Current op-spec result to process</param>
        /// <param name="errors">Our error message sink</param>
        /// <returns>Success or failure of processing this op-spec result</returns>
        private Result assignBlockWriteResult(
            RunPrimitiveSequenceResult accessResult,
            IParameter resultParam,
            ErrorMessageReceiver errors)
        {
            // The entry is appended even when resultParam is null or of the wrong type, so
            // positions in PrimitiveResult follow positions in the primitive list.
            PrimitiveWriteResult blockWriteResult = new PrimitiveWriteResult();
            if (null != resultParam)
            {
                PARAM_C1G2BlockWriteOpSpecResult blockWriteOpSpecResult = resultParam as PARAM_C1G2BlockWriteOpSpecResult;
                if (null != blockWriteOpSpecResult)
                {
                    // The word count is copied before the outcome is checked, so a failed block
                    // write still reports how many words the reader counted as written.
                    blockWriteResult.NumWordsWritten = blockWriteOpSpecResult.NumWordsWritten;
                    // Each LLRP block-write outcome maps one-to-one onto an AccessResult; any
                    // value not listed becomes the generic Error.
                    switch (blockWriteOpSpecResult.Result)
                    {
                        case ENUM_C1G2BlockWriteResultType.Success:
                            blockWriteResult.Result = AccessResult.Success;
                            break;
                        case ENUM_C1G2BlockWriteResultType.Tag_Memory_Overrun_Error:
                            blockWriteResult.Result = AccessResult.TagMemoryOverrun;
                            break;
                        case ENUM_C1G2BlockWriteResultType.Tag_Memory_Locked_Error:
                            blockWriteResult.Result = AccessResult.TagMemoryLocked;
                            break;
                        case ENUM_C1G2BlockWriteResultType.Insufficient_Power:
                            blockWriteResult.Result = AccessResult.InsufficientPower;
                            break;
                        case ENUM_C1G2BlockWriteResultType.Nonspecific_Tag_Error:
                            blockWriteResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_C1G2BlockWriteResultType.No_Response_From_Tag:
                            blockWriteResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_C1G2BlockWriteResultType.Nonspecific_Reader_Error:
                            blockWriteResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        default:
                            blockWriteResult.Result = AccessResult.Error;
                            break;
                    }
                    // Any non-success outcome, including the generic Error, marks the whole
                    // sequence as a WriteFailure.
                    if (AccessResult.Success != blockWriteResult.Result)
                    {
                        accessResult.Result = AccessResult.WriteFailure;
                    }
                }
                else
                {
                    // A result of another type means the op-spec at this position was not a block
                    // write. It is logged and marked InternalError, but accessResult.Result is
                    // left unchanged.
                    blockWriteResult.Result = AccessResult.InternalError;
                    errors.Add(
                        LogLevel.Error,
                        LogOrigin.AccessDecoder_Action,
                        "Expected result {0} but got result {1}",
                        typeof(PARAM_C1G2BlockWriteOpSpecResult),
                        resultParam.GetType());
                }
            }
            accessResult.PrimitiveResult.Add(blockWriteResult);
            // Always Success, even for a mismatched or null result.
            return Result.Success;
        }

        /// <summary>
        /// Decodes a GetBlockPermalockStatus op-spec result the same way as assignBlockWriteResult.
        /// It appends one entry per call, logs a mismatched type as InternalError, and marks the
        /// sequence GetBlockPermalockFailure on any other failure.
        /// </summary>
        private Result assignGetBlockPermalockResult(
            RunPrimitiveSequenceResult accessResult,
            IParameter resultParam,
            ErrorMessageReceiver errors)
        {
            PrimitiveGetBlockPermalockResult gbpResult = new PrimitiveGetBlockPermalockResult();
            if (null != resultParam)
            {
                PARAM_ImpinjGetBlockPermalockStatusOpSpecResult gsbsOpSpecResult = resultParam as PARAM_ImpinjGetBlockPermalockStatusOpSpecResult;
                if (null != gsbsOpSpecResult)
                {
                    switch (gsbsOpSpecResult.Result)
                    {
                        case ENUM_ImpinjGetBlockPermalockStatusResultType.Success:
                            gbpResult.Result = AccessResult.Success;
                            // The permalock status is copied, as a hex string, only on success;
                            // failed entries carry only their outcome.
                            gbpResult.PermalockStatus = gsbsOpSpecResult.PermalockStatus.ToHexString();
                            break;
                        case ENUM_ImpinjGetBlockPermalockStatusResultType.Tag_Memory_Overrun_Error:
                            gbpResult.Result = AccessResult.TagMemoryOverrun;
                            break;
                        case ENUM_ImpinjGetBlockPermalockStatusResultType.Nonspecific_Tag_Error:
                            gbpResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_ImpinjGetBlockPermalockStatusResultType.No_Response_From_Tag:
                            gbpResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_ImpinjGetBlockPermalockStatusResultType.Nonspecific_Reader_Error:
                            gbpResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        case ENUM_ImpinjGetBlockPermalockStatusResultType.Incorrect_Password_Error:
                            gbpResult.Result = AccessResult.IncorrectPassword;
                            break;
                        default:
                            gbpResult.Result = AccessResult.Error;
                            break;
                    }
                    // Unlike a block write, an incorrect password is a possible outcome here; it
                    // maps to IncorrectPassword and also marks the sequence failed.
                    if (AccessResult.Success != gbpResult.Result)
                    {
                        accessResult.Result = AccessResult.GetBlockPermalockFailure;
                    }
                }
                else
                {
                    gbpResult.Result = AccessResult.InternalError;
                    errors.Add(
                        LogLevel.Error,
                        LogOrigin.AccessDecoder_Action,
                        "Expected result {0} but got result {1}",
                        typeof(PARAM_ImpinjGetBlockPermalockStatusOpSpecResult),
                        resultParam.GetType());
                }
            }
            accessResult.PrimitiveResult.Add(gbpResult);
            return Result.Success;
        }

        /// <summary>
        /// Decodes a GetQTConfig op-spec result along the same lines, marking the sequence
        /// GetQtConfigFailure when the tag or reader reports a failure.
        /// </summary>
        private Result assignGetQtConfigResult(
            RunPrimitiveSequenceResult accessResult,
            IParameter resultParam,
            ErrorMessageReceiver errors)
        {
            PrimitiveGetQtConfigResult gqtResult = new PrimitiveGetQtConfigResult();
            if (null != resultParam)
            {
                PARAM_ImpinjGetQTConfigOpSpecResult gqtOpSpecResult = resultParam as PARAM_ImpinjGetQTConfigOpSpecResult;
                if (null != gqtOpSpecResult)
                {
                    switch (gqtOpSpecResult.Result)
                    {
                        case ENUM_ImpinjGetQTConfigResultType.Success:
                            gqtResult.Result = AccessResult.Success;
                            // DataProfile and AccessRange are copied straight from the reader's
                            // result and are set only on success.
                            gqtResult.DataProfile = gqtOpSpecResult.DataProfile;
                            gqtResult.AccessRange = gqtOpSpecResult.AccessRange;
                            break;
                        case ENUM_ImpinjGetQTConfigResultType.Nonspecific_Tag_Error:
                            gqtResult.Result = AccessResult.NonSpecificTagError;
                            break;
                        case ENUM_ImpinjGetQTConfigResultType.No_Response_From_Tag:
                            gqtResult.Result = AccessResult.NoResponseFromTag;
                            break;
                        case ENUM_ImpinjGetQTConfigResultType.Nonspecific_Reader_Error:
                            gqtResult.Result = AccessResult.NonSpecificReaderError;
                            break;
                        case ENUM_ImpinjGetQTConfigResultType.Incorrect_Password_Error:
                            gqtResult.Result = AccessResult.IncorrectPassword;
                            break;
                        default:
                            gqtResult.Result = AccessResult.Error;
                            break;
                    }
                    if (AccessResult.Success != gqtResult.Result)
                    {
                        accessResult.Result = AccessResult.GetQtConfigFailure;
                    }
                }
                else
                {
                    gqtResult.Result = AccessResult.InternalError;
                    errors.Add(
                        LogLevel.Error,
                        LogOrigin.AccessDecoder_Action,
                        "Expected result {0} but got result {1}",
                        typeof(PARAM_ImpinjGetQTConfigOpSpecResult),
                        resultParam.GetType());
                }
            }
            // Appended whatever the outcome, keeping the position match with the primitive list.
            accessResult.PrimitiveResult.Add(gqtResult);
            return Result.Success;
        }
    }
}
