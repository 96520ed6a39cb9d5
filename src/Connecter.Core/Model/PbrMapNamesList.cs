/*
 * Pairs a PBR texture slot with weighted name patterns, given either with explicit weights or as a
 * plain name list. For a name list, the order is reversed before weights are handed out, so
 * earlier names weigh more. For example, names a, b, c give c weight 0, b weight 1 and a weight 2.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    class PbrMapNamesList
    {
        public PbrTextureSlotType SlotType { get; private set; }
        public IReadOnlyList<PbrMapNamePatternWeightPair> NamePatternWeightPairList { get; private set; }

        public PbrMapNamesList(PbrTextureSlotType slotType, IReadOnlyList<PbrMapNamePatternWeightPair> namePatternWeightPairList)
        {
            SlotType = slotType;
            NamePatternWeightPairList = namePatternWeightPairList;
        }

        /// <summary>
        /// An array passed directly is stored as the list itself, so later changes to that array
        /// show through.
        /// </summary>
        public PbrMapNamesList(PbrTextureSlotType slotType, params PbrMapNamePatternWeightPair[] namePatternWeightPairList)
        {
            SlotType = slotType;
            NamePatternWeightPairList = namePatternWeightPairList;
        }
        
        public PbrMapNamesList(PbrTextureSlotType slotType, IReadOnlyList<string> names)
        {
            SlotType = slotType;
            var list = new List<PbrMapNamePatternWeightPair>();
            int weight = 0;
            // LINQ Reverse walks a reversed copy and leaves the caller's list in its original
            // order.
            foreach (var name in names.Reverse())
            {
                list.Add(new PbrMapNamePatternWeightPair(name, weight++));
            }
            NamePatternWeightPairList = list.ToArray();
        }

        /// <summary>
        /// A string[] argument binds here, while a List&lt;string&gt; binds the IReadOnlyList
        /// overload; both give the same weights.
        /// </summary>
        public PbrMapNamesList(PbrTextureSlotType slotType, params string[] names)
        {
            SlotType = slotType;
            var list = new List<PbrMapNamePatternWeightPair>();
            int weight = 0;
            foreach (var name in names.Reverse())
            {
                list.Add(new PbrMapNamePatternWeightPair(name, weight++));
            }
            NamePatternWeightPairList = list.ToArray();
        }
    }

    class PbrMapNamePatternWeightPair
    {
        public readonly string NamePattern;
        /// <summary>
        /// In the name-list constructors this runs from 0 for the last name up to count minus one
        /// for the first.
        /// </summary>
        public readonly int Weight;

        public PbrMapNamePatternWeightPair(string namePattern, int weight)
        {
            NamePattern = namePattern;
            Weight = weight;
        }
    }
}
