using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Model
{
    /// <summary>
    /// One file offered as a texture of a material: its name, and a factory that opens its image
    /// only when the texture is loaded.
    /// </summary>
    internal class PbrTextureCandidate
    {
        private readonly Func<TextureSource> mCreateTextureSource;

        public static PbrTextureCandidate FromFilePath(FilePath filePath)
        {
            return new PbrTextureCandidate(filePath.FileName, () => TextureSource.FromFilePath(filePath));
        }

        public FileName FileName { get; private set; }

        public PbrTextureCandidate(FileName fileName, Func<TextureSource> createTextureSource)
        {
            FileName = fileName;
            mCreateTextureSource = createTextureSource;
        }

        public TextureSource CreateTextureSource()
        {
            return mCreateTextureSource();
        }
    }

    /// <summary>
    /// A candidate chosen for one slot. A higher Weight means its name fits the slot better.
    /// </summary>
    internal class PbrTextureSlotCandidate
    {
        public PbrTextureCandidate Candidate { get; private set; }
        public PbrTextureSlotType SloType { get; private set; }
        public int Weight { get; private set; }

        public FileName FileName { get { return Candidate.FileName; } }

        public PbrTextureSlotCandidate(PbrTextureCandidate candidate, PbrTextureSlotType slotType, int weight)
        {
            Candidate = candidate;
            SloType = slotType;
            Weight = weight;
        }

        public TextureSource CreateTextureSource()
        {
            return Candidate.CreateTextureSource();
        }

        public PbrTextureSlotSource CreatePbrTextureSlotSource()
        {
            return new PbrTextureSlotSource(CreateTextureSource(), SloType);
        }

        /// <summary>
        /// The file of a file-path source; any other source has none (FilePath.Empty).
        /// </summary>
        public FilePath GetTextureSourceFilePath()
        {
            TextureSource source = CreateTextureSource();
            return source.Type == TextureSourceType.FilePath ? source.FilePath : FilePath.Empty;
        }
    }

    /// <summary>
    /// The candidates of every requested slot (a slot no file fits has an empty list) and the
    /// candidates that fit none of them.
    /// </summary>
    internal class SelectTextureSlotCandidatesResult
    {
        private readonly IReadOnlyList<PbrTextureCandidate> mIgnored;

        public Dictionary<PbrTextureSlotType, List<PbrTextureSlotCandidate>> Candidates { get; private set; }

        public SelectTextureSlotCandidatesResult(Dictionary<PbrTextureSlotType, List<PbrTextureSlotCandidate>> candidates, IReadOnlyList<PbrTextureCandidate> ignored)
        {
            Candidates = candidates;
            mIgnored = ignored;
        }

        public IEnumerable<FileName> GetIgnoredFileNames()
        {
            return mIgnored.Select(c => c.FileName).ToArray();
        }
    }

    /// <summary>
    /// Works out from the file names which PBR workflow a set of textures is made for, and which
    /// file may fill which slot. A name fits a slot when it contains one of the slot's map names
    /// (PbrMapNamesRegistry); a file belongs to the slots of its longest matching map name, so
    /// "cacao_basecolor" is a base colour and not an "ao" map. Within a slot the earlier names of
    /// the list weigh more. Diffuse and BaseColor are synonyms: each slot also takes the other's
    /// files, weighted below its own.
    /// </summary>
    internal class PbrWorkflowService
    {
        private static readonly IReadOnlyDictionary<PbrTextureSlotType, IReadOnlyList<string>> sSlotNames =
            new Dictionary<PbrTextureSlotType, IReadOnlyList<string>>
            {
                { PbrTextureSlotType.BaseColor, PbrMapNamesRegistry.BaseColor },
                { PbrTextureSlotType.Diffuse, PbrMapNamesRegistry.Diffuse },
                { PbrTextureSlotType.Metallic, PbrMapNamesRegistry.Metallic },
                { PbrTextureSlotType.Roughness, PbrMapNamesRegistry.Roughness },
                { PbrTextureSlotType.Specular, PbrMapNamesRegistry.Specular },
                { PbrTextureSlotType.Glossiness, PbrMapNamesRegistry.Glossiness },
                { PbrTextureSlotType.Normal, PbrMapNamesRegistry.Normal },
                { PbrTextureSlotType.Height, PbrMapNamesRegistry.Height.Concat(PbrMapNamesRegistry.Displacement).Concat(PbrMapNamesRegistry.Depth).ToArray() },
                { PbrTextureSlotType.Opacity, PbrMapNamesRegistry.Opacity },
                { PbrTextureSlotType.AmbientOcclusion, PbrMapNamesRegistry.AmbientOcclusion },
            };

        private readonly IReadOnlyList<ClassifiedCandidate> mCandidates;

        public PbrWorkflowType WorkflowType { get; private set; }

        public PbrWorkflowService(IEnumerable<PbrTextureCandidate> candidates)
        {
            mCandidates = candidates.Select(Classify).ToArray();
            WorkflowType = DetectWorkflow();
        }

        public SelectTextureSlotCandidatesResult SelectCandidatesForSlots(params PbrTextureSlotType[] slotTypes)
        {
            return SelectCandidatesForSlots((IEnumerable<PbrTextureSlotType>)slotTypes);
        }

        public SelectTextureSlotCandidatesResult SelectCandidatesForSlots(IEnumerable<PbrTextureSlotType> slotTypes)
        {
            var selected = new Dictionary<PbrTextureSlotType, List<PbrTextureSlotCandidate>>();
            var used = new HashSet<PbrTextureCandidate>();

            foreach (PbrTextureSlotType slotType in slotTypes.Distinct())
            {
                var list = new List<PbrTextureSlotCandidate>();
                foreach (ClassifiedCandidate candidate in mCandidates)
                {
                    int weight;
                    if (candidate.TryGetWeight(slotType, out weight))
                    {
                        list.Add(new PbrTextureSlotCandidate(candidate.Candidate, slotType, weight));
                        used.Add(candidate.Candidate);
                    }
                }
                selected.Add(slotType, list.OrderByDescending(c => c.Weight).ToList());
            }

            var ignored = mCandidates.Select(c => c.Candidate).Where(c => !used.Contains(c)).ToArray();
            return new SelectTextureSlotCandidatesResult(selected, ignored);
        }

        /// <summary>
        /// Metallic and roughness maps mean metal/rough, specular and glossiness maps mean
        /// spec/gloss; with both, the kind with more files wins (metal/rough on a tie). With
        /// neither, a base colour alone is read as metal/rough and a diffuse alone as spec/gloss.
        /// Files that fit no colour or workflow map leave the workflow unrecognized.
        /// </summary>
        private PbrWorkflowType DetectWorkflow()
        {
            int metalRough = mCandidates.Count(c => c.Fits(PbrTextureSlotType.Metallic) || c.Fits(PbrTextureSlotType.Roughness));
            int specGloss = mCandidates.Count(c => c.Fits(PbrTextureSlotType.Specular) || c.Fits(PbrTextureSlotType.Glossiness));

            if (metalRough > 0 || specGloss > 0)
            {
                return metalRough >= specGloss ? PbrWorkflowType.MetallicRoughness : PbrWorkflowType.SpecularGlossiness;
            }

            if (mCandidates.Any(c => c.Fits(PbrTextureSlotType.BaseColor)))
            {
                return PbrWorkflowType.MetallicRoughness;
            }

            if (mCandidates.Any(c => c.Fits(PbrTextureSlotType.Diffuse)))
            {
                return PbrWorkflowType.SpecularGlossiness;
            }

            return PbrWorkflowType.None;
        }

        private static ClassifiedCandidate Classify(PbrTextureCandidate candidate)
        {
            string name = (candidate.FileName.NameWithoutExtension ?? string.Empty).ToLowerInvariant();
            var weights = new Dictionary<PbrTextureSlotType, int>();
            int longest = 0;

            foreach (KeyValuePair<PbrTextureSlotType, IReadOnlyList<string>> pair in sSlotNames)
            {
                IReadOnlyList<string> names = pair.Value;
                for (int i = 0; i < names.Count; i++)
                {
                    if (!name.Contains(names[i]))
                    {
                        continue;
                    }

                    // Only the slots of the longest matching map name are kept.
                    if (names[i].Length > longest)
                    {
                        longest = names[i].Length;
                        weights.Clear();
                    }
                    if (names[i].Length == longest)
                    {
                        int weight = names.Count - 1 - i;
                        int known;
                        if (!weights.TryGetValue(pair.Key, out known) || known < weight)
                        {
                            weights[pair.Key] = weight;
                        }
                    }
                }
            }

            return new ClassifiedCandidate(candidate, weights);
        }

        private class ClassifiedCandidate
        {
            private readonly Dictionary<PbrTextureSlotType, int> mWeights;

            public PbrTextureCandidate Candidate { get; private set; }

            public ClassifiedCandidate(PbrTextureCandidate candidate, Dictionary<PbrTextureSlotType, int> weights)
            {
                Candidate = candidate;
                mWeights = weights;
            }

            public bool Fits(PbrTextureSlotType slotType)
            {
                return mWeights.ContainsKey(slotType);
            }

            /// <summary>
            /// A synonym's file fits with weight -1, below every file of the slot's own names.
            /// </summary>
            public bool TryGetWeight(PbrTextureSlotType slotType, out int weight)
            {
                if (mWeights.TryGetValue(slotType, out weight))
                {
                    return true;
                }

                PbrTextureSlotType synonym;
                if (TryGetSynonym(slotType, out synonym) && mWeights.ContainsKey(synonym))
                {
                    weight = -1;
                    return true;
                }

                return false;
            }

            private static bool TryGetSynonym(PbrTextureSlotType slotType, out PbrTextureSlotType synonym)
            {
                switch (slotType)
                {
                    case PbrTextureSlotType.BaseColor:
                        synonym = PbrTextureSlotType.Diffuse;
                        return true;
                    case PbrTextureSlotType.Diffuse:
                        synonym = PbrTextureSlotType.BaseColor;
                        return true;
                }
                synonym = PbrTextureSlotType.Unknown;
                return false;
            }
        }
    }
}
