/*
 * Maps supported reader models to the antenna beam IDs that make up each sector or ring, and to a
 * preset beam order for the model. Each public method looks up static tables keyed by ReaderModel
 * and returns the beam IDs wrapped in a ReadOnlyCollection. The tables are built once and shared
 * by every caller. All three XArray variants point at the same XArray maps, and all three XSpan
 * variants point at the same XSpan maps.
 */
namespace Impinj.OctaneSdk
{
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   public static class AntennaUtilities
   {

      /// <summary>
      /// Returns the sector keys of the model's map. The model is indexed without a check, so a
      /// model missing from ReaderModelToBeamList throws KeyNotFoundException.
      /// </summary>
      public static ReadOnlyCollection<ushort> GetAvailableSectors(ReaderModel model)
      {
         IList<ushort> antennaList = new List<ushort>();

         foreach (ushort antennaSector in ReaderModelToBeamList[model].Keys)
         {
            antennaList.Add(antennaSector);
         }
         //Read-only copy
         return new ReadOnlyCollection<ushort>(antennaList);
      }

      /// <summary>
      /// A model without a preset order gets an empty collection. For a known model, the collection
      /// wraps the shared static list rather than a fresh list.
      /// </summary>
      public static ReadOnlyCollection<ushort> GetOptimizedAntennaList(ReaderModel model)
      {
         IList<ushort> optimizedAntennaList = new List<ushort>();
         if (ReaderModelToOptimizedBeamList.ContainsKey(model))
         {
            optimizedAntennaList = ReaderModelToOptimizedBeamList[model];
         }
         //Read-only copy
         return new ReadOnlyCollection<ushort>(optimizedAntennaList);
      }

      /// <summary>
      /// An unknown model yields an empty result, but a known model with an unknown sector throws
      /// KeyNotFoundException. For example, XSpan sector 2 gives 2, 4, 6, 8, 10, 12.
      /// </summary>
      public static ReadOnlyCollection<ushort> GetAntennaIdsBySector(ushort sector, ReaderModel model)
      {
         List<ushort> antennaIds = new List<ushort>();
         if (ReaderModelToBeamList.ContainsKey(model))
         {
            antennaIds.AddRange(ReaderModelToBeamList[model][sector]);
         }
         //Readonly copy
         return new ReadOnlyCollection<ushort>(antennaIds);
      }

      /// <summary>
      /// Joins the beams of each sector in the order given. A sector listed twice adds its beams
      /// twice.
      /// </summary>
      public static ReadOnlyCollection<ushort> GetAntennaIdsBySector(IEnumerable<ushort> sectors, ReaderModel model)
      {
         List<ushort> antennaIds = new List<ushort>();
         if (ReaderModelToBeamList.ContainsKey(model))
         {
            foreach (ushort sector in sectors)
            {
               antennaIds.AddRange(ReaderModelToBeamList[model][sector]);
            }
         }
         //Readonly copy
         return new ReadOnlyCollection<ushort>(antennaIds);
      }

      /// <summary>
      /// Only the XArray variants have rings, so any other model returns an empty collection. Rings
      /// {1, 3} give 1–4 followed by 13–20, which is 12 IDs; a ring outside 1–7 throws.
      /// </summary>
      public static ReadOnlyCollection<ushort> GetAntennaIdsByRing(IEnumerable<ushort> rings, ReaderModel model)
      {
         List<ushort> antennaIds = new List<ushort>();
         if (model == ReaderModel.XArray || model == ReaderModel.XArrayEAP || model == ReaderModel.XArrayWM)
         {
            foreach (ushort ring in rings)
            {
               antennaIds.AddRange(XArrayRingToBeamMap[ring]);
            }
         }
         //Readonly copy
         return new ReadOnlyCollection<ushort>(antennaIds);
      }

      /// <summary>
      /// Sector 1 holds beams 1–4, which are all of ring 1. Sector k, for k from 2 to 9, takes the
      /// (k−1)th beam of rings 2–7, so sector 2 is 5 + 8n for n = 0 to 5. Together the sectors
      /// cover beams 1–52 once each.
      /// </summary>
      private static readonly IDictionary<ushort, IList<ushort>> XArraySectorToBeamMap = new Dictionary<ushort, IList<ushort>>
      {
        {1, new List<ushort>{1, 2, 3, 4}},
        {2, new List<ushort>{5, 13, 21, 29, 37, 45}},
        {3, new List<ushort>{6, 14, 22, 30, 38, 46}},
        {4, new List<ushort>{7, 15, 23, 31, 39, 47}},
        {5, new List<ushort>{8, 16, 24, 32, 40, 48}},
        {6, new List<ushort>{9, 17, 25, 33, 41, 49}},
        {7, new List<ushort>{10, 18, 26, 34, 42, 50}},
        {8, new List<ushort>{11, 19, 27, 35, 43, 51}},
        {9, new List<ushort>{12, 20, 28, 36, 44, 52}}
      };

      /// <summary>
      /// Sector 1 is beam 1, sector 2 holds the even beams 2–12 and sector 3 the odd beams 3–13.
      /// </summary>
      private static readonly IDictionary<ushort, IList<ushort>> XSpanSectorToBeamMap = new Dictionary<ushort, IList<ushort>>
      {
        {1, new List<ushort>{1}},
        {2, new List<ushort>{2, 4, 6, 8, 10, 12}},
        {3, new List<ushort>{3, 5, 7, 9, 11, 13}}
      };

      /// <summary>
      /// Ring 1 holds four beams and each outer ring holds eight consecutive ones.
      /// </summary>
      private static readonly IDictionary<ushort, IList<ushort>> XArrayRingToBeamMap = new Dictionary<ushort, IList<ushort>>
      {
        {1, new List<ushort>{1, 2, 3, 4}},
        {2, new List<ushort>{5, 6, 7, 8, 9, 10, 11, 12}},
        {3, new List<ushort>{13, 14, 15, 16, 17, 18, 19, 20}},
        {4, new List<ushort>{21, 22, 23, 24, 25, 26, 27, 28}},
        {5, new List<ushort>{29, 30, 31, 32, 33, 34, 35, 36}},
        {6, new List<ushort>{37, 38, 39, 40, 41, 42, 43, 44}},
        {7, new List<ushort>{45, 46, 47, 48, 49, 50, 51, 52}}
      };

      /// <summary>
      /// Holds all 52 XArray beams, each exactly once, in a fixed order that is not ascending.
      /// </summary>
      private static readonly List<ushort> OptimizedXArrayAntennaList = new List<ushort>
      {
         45,  16, 35,  6, 41, 28, 47, 18, 29,  8,
         43, 22,  4, 49, 20, 31, 10, 37, 24, 51,
         14, 33, 12, 39, 26,  2, 13, 32, 11, 38,
         25, 52, 15, 34,  5, 40, 27, 46,  1, 17,
         36,  7, 42, 21, 48, 19, 30,  9, 44, 23,
         50,  3
      };

      private static readonly List<ushort> OptimizedXSpanAntennaList = new List<ushort>
      {
        1,
        2,  3,  4,  5,  6,  7,  8,  9, 
       10, 11, 12, 13
      };

      private static readonly IDictionary<ReaderModel, IDictionary<ushort, IList<ushort>>> ReaderModelToBeamList = new Dictionary<ReaderModel, IDictionary<ushort, IList<ushort>>>
      {
        { ReaderModel.XArray, XArraySectorToBeamMap },
        { ReaderModel.XArrayEAP, XArraySectorToBeamMap },
        { ReaderModel.XArrayWM, XArraySectorToBeamMap },
        { ReaderModel.XSpan, XSpanSectorToBeamMap },
        { ReaderModel.XSpanIPJ, XSpanSectorToBeamMap },
        { ReaderModel.XSpanETSI, XSpanSectorToBeamMap }
      };

      private static readonly IDictionary<ReaderModel, IList<ushort>> ReaderModelToOptimizedBeamList = new Dictionary<ReaderModel, IList<ushort>>
      {
        { ReaderModel.XArray, OptimizedXArrayAntennaList },
        { ReaderModel.XArrayEAP, OptimizedXArrayAntennaList },
        { ReaderModel.XArrayWM, OptimizedXArrayAntennaList },
        { ReaderModel.XSpan, OptimizedXSpanAntennaList },
        { ReaderModel.XSpanIPJ, OptimizedXSpanAntennaList },
        { ReaderModel.XSpanETSI, OptimizedXSpanAntennaList }
      };

   }
}
