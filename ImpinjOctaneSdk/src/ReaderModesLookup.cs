/*
 * Works out which reader modes may be used for a given reader model under a given communications
 * standard. Two static tables, one keyed by model and one by standard, each map a key to the modes
 * allowed for it. GetCompatibleReaderModes looks up both tables and returns only the modes that
 * appear in both lists. A key missing from either table gives an empty result rather than an
 * error. The tables are built once by static field initializers and are only read afterwards, so
 * callers need no setup and no particular call order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Holds no per-instance state. Both tables are created when the class is first used, and every
    /// call to GetCompatibleReaderModes reads the same two dictionaries. Nothing here writes to
    /// them after construction, so each call with the same arguments gives the same set of modes.
    /// </summary>
    internal static class ReaderModesLookup
    {
        /// <summary>
        /// Hardware limits per model, with eight model keys in two groups. SpeedwayR120 and
        /// SpeedwayR220 list only four modes: DenseReaderM4, DenseReaderM8, DenseReaderM4Two and
        /// AutoSetDenseReader. SpeedwayR420, XPortal, XArrayWM, XArrayEAP, XArray and XSpan each
        /// list the same ten modes. Each list's order becomes the order of the returned modes,
        /// because the lookup intersects in that direction. A model with no entry here gets an
        /// empty result under every standard, so a new model must be added here before any mode is
        /// reported for it.
        /// </summary>
        private static readonly Dictionary<ReaderModel, List<ReaderMode>> ReaderModelToReaderModes = new
            Dictionary<ReaderModel, List<ReaderMode>>
                {
                    {
                        ReaderModel.SpeedwayR120, new List<ReaderMode>
                                                      {
                                                          ReaderMode.DenseReaderM4, ReaderMode.DenseReaderM8,
                                                          ReaderMode.DenseReaderM4Two, ReaderMode.AutoSetDenseReader
                                                      }
                    },
                    {
                        ReaderModel.SpeedwayR220, new List<ReaderMode>
                                                      {
                                                          ReaderMode.DenseReaderM4, ReaderMode.DenseReaderM8,
                                                          ReaderMode.DenseReaderM4Two, ReaderMode.AutoSetDenseReader
                                                      }
                    },
                    {
                        ReaderModel.SpeedwayR420, new List<ReaderMode>
                                                      {
                                                          ReaderMode.MaxThroughput, ReaderMode.Hybrid,
                                                          ReaderMode.DenseReaderM4, ReaderMode.DenseReaderM8,
                                                          ReaderMode.MaxMiller, ReaderMode.DenseReaderM4Two,
                                                          ReaderMode.AutoSetDenseReader,
                                                          ReaderMode.AutoSetDenseReaderDeepScan,
                                                          ReaderMode.AutoSetStaticFast,
                                                          ReaderMode.AutoSetStaticDRM
                                                      }
                    },
                    {
                        ReaderModel.XPortal, new List<ReaderMode>
                                                 {
                                                     ReaderMode.MaxThroughput, ReaderMode.Hybrid, ReaderMode.DenseReaderM4,
                                                     ReaderMode.DenseReaderM8, ReaderMode.MaxMiller,
                                                     ReaderMode.DenseReaderM4Two, ReaderMode.AutoSetDenseReader,
                                                     ReaderMode.AutoSetDenseReaderDeepScan, ReaderMode.AutoSetStaticFast,
                                                     ReaderMode.AutoSetStaticDRM
                                                 }
                    },
                    {
                        ReaderModel.XArrayWM, new List<ReaderMode>
                                                  {
                                                      ReaderMode.MaxThroughput, ReaderMode.Hybrid, ReaderMode.DenseReaderM4,
                                                      ReaderMode.DenseReaderM8, ReaderMode.MaxMiller,
                                                      ReaderMode.DenseReaderM4Two, ReaderMode.AutoSetDenseReader,
                                                      ReaderMode.AutoSetDenseReaderDeepScan,
                                                      ReaderMode.AutoSetStaticFast, ReaderMode.AutoSetStaticDRM
                                                  }
                    },
                    {
                        ReaderModel.XArrayEAP, new List<ReaderMode>
                                                   {
                                                       ReaderMode.MaxThroughput, ReaderMode.Hybrid, ReaderMode.DenseReaderM4,
                                                       ReaderMode.DenseReaderM8, ReaderMode.MaxMiller,
                                                       ReaderMode.DenseReaderM4Two, ReaderMode.AutoSetDenseReader,
                                                       ReaderMode.AutoSetDenseReaderDeepScan,
                                                       ReaderMode.AutoSetStaticFast, ReaderMode.AutoSetStaticDRM
                                                   }
                    },
                    {
                        ReaderModel.XArray, new List<ReaderMode>
                                                {
                                                    ReaderMode.MaxThroughput, ReaderMode.Hybrid, ReaderMode.DenseReaderM4,
                                                    ReaderMode.DenseReaderM8, ReaderMode.MaxMiller,
                                                    ReaderMode.DenseReaderM4Two, ReaderMode.AutoSetDenseReader,
                                                    ReaderMode.AutoSetDenseReaderDeepScan, ReaderMode.AutoSetStaticFast,
                                                    ReaderMode.AutoSetStaticDRM
                                                }
                    },
                    {
                        ReaderModel.XSpan, new List<ReaderMode>
                                               {
                                                   ReaderMode.MaxThroughput, ReaderMode.Hybrid, ReaderMode.DenseReaderM4,
                                                   ReaderMode.DenseReaderM8, ReaderMode.MaxMiller,
                                                   ReaderMode.DenseReaderM4Two, ReaderMode.AutoSetDenseReader,
                                                   ReaderMode.AutoSetDenseReaderDeepScan, ReaderMode.AutoSetStaticFast,
                                                   ReaderMode.AutoSetStaticDRM
                                               }
                    }
                };

        /// <summary>
        /// Regulatory limits per communications standard, with nine keys. Every standard allows
        /// MaxThroughput, Hybrid, DenseReaderM4, DenseReaderM8 and the four AutoSet modes, so the
        /// standards differ only in two modes. MaxMiller appears only under US_FCC_Part_15.
        /// DenseReaderM4Two appears only under ETSI_302_208, ETSI_300_220, Japan_ARIB_STD_T89 and
        /// Korea_MIC_Article_5_2. Both Australia entries, Hong_Kong_OFTA_1049 and Taiwan_DGT_LP0002
        /// allow neither mode, which leaves them eight. A standard with no entry here gives an
        /// empty result for every model.
        /// </summary>
        private static readonly Dictionary<CommunicationsStandardType, List<ReaderMode>> CommunicationsStandardTypeToReaderModes =
            new Dictionary<CommunicationsStandardType, List<ReaderMode>>
                {
                    {
                        CommunicationsStandardType.US_FCC_Part_15, new List<ReaderMode>
                                                                       {
                                                                           ReaderMode.MaxThroughput, ReaderMode.Hybrid,
                                                                           ReaderMode.DenseReaderM4,
                                                                           ReaderMode.DenseReaderM8,
                                                                           ReaderMode.MaxMiller,
                                                                           ReaderMode.AutoSetDenseReader,
                                                                           ReaderMode.AutoSetDenseReaderDeepScan,
                                                                           ReaderMode.AutoSetStaticFast,
                                                                           ReaderMode.AutoSetStaticDRM
                                                                       }
                    },
                    {
                        CommunicationsStandardType.ETSI_302_208, new List<ReaderMode>
                                                                     {
                                                                         ReaderMode.MaxThroughput, ReaderMode.Hybrid,
                                                                         ReaderMode.DenseReaderM4, ReaderMode.DenseReaderM8,
                                                                         ReaderMode.DenseReaderM4Two,
                                                                         ReaderMode.AutoSetDenseReader,
                                                                         ReaderMode.AutoSetDenseReaderDeepScan,
                                                                         ReaderMode.AutoSetStaticFast,
                                                                         ReaderMode.AutoSetStaticDRM
                                                                     }
                    },
                    {
                        CommunicationsStandardType.ETSI_300_220, new List<ReaderMode>
                                                                     {
                                                                         ReaderMode.MaxThroughput, ReaderMode.Hybrid,
                                                                         ReaderMode.DenseReaderM4, ReaderMode.DenseReaderM8,
                                                                         ReaderMode.DenseReaderM4Two,
                                                                         ReaderMode.AutoSetDenseReader,
                                                                         ReaderMode.AutoSetDenseReaderDeepScan,
                                                                         ReaderMode.AutoSetStaticFast,
                                                                         ReaderMode.AutoSetStaticDRM
                                                                     }
                    },
                    {
                        CommunicationsStandardType.Australia_LIPD_1W, new List<ReaderMode>
                                                                          {
                                                                              ReaderMode.MaxThroughput, ReaderMode.Hybrid,
                                                                              ReaderMode.DenseReaderM4,
                                                                              ReaderMode.DenseReaderM8,
                                                                              ReaderMode.AutoSetDenseReader,
                                                                              ReaderMode.AutoSetDenseReaderDeepScan,
                                                                              ReaderMode.AutoSetStaticFast,
                                                                              ReaderMode.AutoSetStaticDRM
                                                                          }
                    },
                    {
                        CommunicationsStandardType.Australia_LIPD_4W, new List<ReaderMode>
                                                                          {
                                                                              ReaderMode.MaxThroughput, ReaderMode.Hybrid,
                                                                              ReaderMode.DenseReaderM4,
                                                                              ReaderMode.DenseReaderM8,
                                                                              ReaderMode.AutoSetDenseReader,
                                                                              ReaderMode.AutoSetDenseReaderDeepScan,
                                                                              ReaderMode.AutoSetStaticFast,
                                                                              ReaderMode.AutoSetStaticDRM
                                                                          }
                    },
                    {
                        CommunicationsStandardType.Japan_ARIB_STD_T89, new List<ReaderMode>
                                                                           {
                                                                               ReaderMode.MaxThroughput,
                                                                               ReaderMode.Hybrid,
                                                                               ReaderMode.DenseReaderM4,
                                                                               ReaderMode.DenseReaderM8,
                                                                               ReaderMode.DenseReaderM4Two,
                                                                               ReaderMode.AutoSetDenseReader,
                                                                               ReaderMode.AutoSetDenseReaderDeepScan,
                                                                               ReaderMode.AutoSetStaticFast,
                                                                               ReaderMode.AutoSetStaticDRM
                                                                           }
                    },
                    {
                        CommunicationsStandardType.Hong_Kong_OFTA_1049, new List<ReaderMode>
                                                                            {
                                                                                ReaderMode.MaxThroughput,
                                                                                ReaderMode.Hybrid,
                                                                                ReaderMode.DenseReaderM4,
                                                                                ReaderMode.DenseReaderM8,
                                                                                ReaderMode.AutoSetDenseReader,
                                                                                ReaderMode.AutoSetDenseReaderDeepScan,
                                                                                ReaderMode.AutoSetStaticFast,
                                                                                ReaderMode.AutoSetStaticDRM
                                                                            }
                    },
                    {
                        CommunicationsStandardType.Taiwan_DGT_LP0002, new List<ReaderMode>
                                                                          {
                                                                              ReaderMode.MaxThroughput,
                                                                              ReaderMode.Hybrid,
                                                                              ReaderMode.DenseReaderM4,
                                                                              ReaderMode.DenseReaderM8,
                                                                              ReaderMode.AutoSetDenseReader,
                                                                              ReaderMode.AutoSetDenseReaderDeepScan,
                                                                              ReaderMode.AutoSetStaticFast,
                                                                              ReaderMode.AutoSetStaticDRM
                                                                          }
                    },
                    {
                        CommunicationsStandardType.Korea_MIC_Article_5_2, new List<ReaderMode>
                                                                              {
                                                                                  ReaderMode.MaxThroughput,
                                                                                  ReaderMode.Hybrid,
                                                                                  ReaderMode.DenseReaderM4,
                                                                                  ReaderMode.DenseReaderM8,
                                                                                  ReaderMode.DenseReaderM4Two,
                                                                                  ReaderMode.AutoSetDenseReader,
                                                                                  ReaderMode.AutoSetDenseReaderDeepScan,
                                                                                  ReaderMode.AutoSetStaticFast,
                                                                                  ReaderMode.AutoSetStaticDRM
                                                                              }
                    }
                };

        /// <summary>
        /// Returns the modes that both the model and the standard allow, in the order of the
        /// model's list. For example, SpeedwayR120 under US_FCC_Part_15 gives DenseReaderM4,
        /// DenseReaderM8 and AutoSetDenseReader. DenseReaderM4Two is dropped because that standard
        /// lacks it. The same model under ETSI_302_208 keeps all four of its modes. The caller
        /// always gets a list and never null, even when neither argument is in its table.
        /// </summary>
        internal static List<ReaderMode> GetCompatibleReaderModes(
            ReaderModel readerModel,
            CommunicationsStandardType communicationsStandardType)
        {
            // Receives the model's entry from TryGetValue. On a miss TryGetValue leaves this null,
            // which is why the following line replaces it.
            List<ReaderMode> readerModesForCurrentModel;
            // A model that is not in the table falls back to an empty list instead of staying
            // null, because Intersect throws ArgumentNullException on a null source. With the
            // empty list, the intersection below simply comes out empty.
            if (!ReaderModelToReaderModes.TryGetValue(readerModel, out readerModesForCurrentModel))
                readerModesForCurrentModel = new List<ReaderMode>();

            // Receives the standard's entry, with the same null-on-miss behaviour as the model
            // lookup above.
            List<ReaderMode> readerModesForCurrentCommsStandard;
            // An unlisted standard falls back to an empty list for the same reason as the model
            // lookup. The final result is then empty even for a model such as XSpan that lists all
            // ten modes, so a missing standard never widens the allowed set.
            if (!CommunicationsStandardTypeToReaderModes.TryGetValue(communicationsStandardType,
                                                                     out readerModesForCurrentCommsStandard))
                readerModesForCurrentCommsStandard = new List<ReaderMode>();

            // Intersect yields each distinct mode of the model's list that also occurs in the
            // standard's list, keeping the model's order, and ToList copies the result into a new
            // list. Changing the returned list therefore leaves the static tables as they were.
            // For example, XSpan under Australia_LIPD_1W gives eight modes: MaxThroughput, Hybrid,
            // DenseReaderM4, DenseReaderM8, AutoSetDenseReader, AutoSetDenseReaderDeepScan,
            // AutoSetStaticFast and AutoSetStaticDRM. MaxMiller and DenseReaderM4Two are dropped
            // because that standard lists neither. SpeedwayR420 under US_FCC_Part_15 gives nine
            // modes, dropping only DenseReaderM4Two.
            return readerModesForCurrentModel.Intersect(readerModesForCurrentCommsStandard).ToList();
        }
    }
}
