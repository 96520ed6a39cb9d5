/*
 * Composition-exported builders for image and item match patterns and for their exclude variants,
 * with a new instance for each import. All of them take their entry descriptors from the shared
 * PatternEntryDescriptors table; the item builders filter out two of the name types. An exclude
 * builder derives from the matching builder and starts inactive. It must be paired once with a
 * main builder through SetMatchPatternBuilder, and it reports its pattern valid only when that
 * pattern differs from the paired one.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Connecter.Tools;

namespace Connecter.Model.Tools
{
    /// <summary>
    /// Builds an <see cref="IImagesMatchPattern"/> on runtime.
    /// </summary>
    [Export(typeof(IMatchPatternBuilder<IImagesMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ImagesMatchPatternBuilder : MatchPatternBuilderBase, IMatchPatternBuilder<IImagesMatchPattern>
    {
        #region Properties

        /// <summary>
        /// Image builders offer every descriptor, including the 3D file name and image folder name
        /// entries.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors { get { return PatternEntryDescriptors.Descriptors; } }

        public IImagesMatchPattern Pattern
        {
            get
            {
                // Returns the base MatchPattern through the image pattern interface.
                return MatchPattern;
            }
        }
        #endregion Properties
    }

    /// <summary>
    /// Builds an exclude <see cref="IImagesMatchPattern"/> on runtime.
    /// </summary>
    [Export(typeof(IExcludePatternBuilder<IImagesMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ImagesExcludePatternBuilder : ImagesMatchPatternBuilder, IExcludePatternBuilder<IImagesMatchPattern>
    {
        #region Fields

        /// <summary>
        /// The main image builder that this exclude builder is compared against; it can be set only
        /// once.
        /// </summary>
        IMatchPatternBuilder<IImagesMatchPattern> mMatchPatternBuilder;

        #endregion Fields
            
        #region Properties

        /// <summary>
        /// Throws if SetMatchPatternBuilder has not been called, or if the paired pattern is not a
        /// MatchPattern.
        /// </summary>
        MatchPattern MatchPatternInternal { get { return (MatchPattern)mMatchPatternBuilder.Pattern; } }

        public override bool IsPatternValid
        {
            get
            {
                // Valid only when the exclude pattern is non-empty, differs from the paired
                // pattern and is not a lone AnyChar entry. An empty pattern short-circuits before
                // the paired builder is read.
                return !MatchPattern.IsEmpty &&
                       !MatchPattern.Equals(MatchPatternInternal) &&
                       !(MatchPattern.PatternEntries.Count() == 1 &&                                // handles the case where the pattern only contains an "any char" entry
                         MatchPattern.PatternEntries.First().Descriptor.EntryType == PatternEntryType.AnyChar);
            }
        }
        #endregion Properties
            
        #region Constructor(s)
        
        public ImagesExcludePatternBuilder()
        {
            // Exclude builders start inactive.
            IsActive = false;
        }
        #endregion Constructor(s)

        public void SetMatchPatternBuilder(IMatchPatternBuilder<IImagesMatchPattern> builder)
        {
            // A second call throws, even with the same builder; passing null leaves the slot open
            // for a later call.
            if (mMatchPatternBuilder == null)
            {
                mMatchPatternBuilder = builder;
                return;
            }

            throw new System.InvalidOperationException("pattern builder is already set!");
        }
    }

    /// <summary>
    /// Builds an <see cref="IItemsMatchPattern"/> on runtime.
    /// </summary>
    [Export(typeof(IMatchPatternBuilder<IItemsMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ItemsMatchPatternBuilder : MatchPatternBuilderBase, IMatchPatternBuilder<IItemsMatchPattern>
    {
        #region Properties

        /// <summary>
        /// Item builders leave out the 3D file name and image folder name descriptors, which the
        /// image builders include.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
        {

            get { return PatternEntryDescriptors.Descriptors.Where(desc => desc.EntryType != PatternEntryType.ThreeDimensionalFileName &&
                                                                           desc.EntryType != PatternEntryType.ImageFolderName); }
        }

        public IItemsMatchPattern Pattern
        {
            get
            {
                return MatchPattern;
            }
        }
        #endregion Properties
    }

    /// <summary>
    /// Builds an exclude <see cref="IItemsMatchPattern"/> on runtime.
    /// </summary>
    [Export(typeof(IExcludePatternBuilder<IItemsMatchPattern>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ItemsExcludePatternBuilder : ItemsMatchPatternBuilder, IExcludePatternBuilder<IItemsMatchPattern>
    {
        #region Fields

        IMatchPatternBuilder<IItemsMatchPattern> mMatchPatternBuilder;

        #endregion Fields
            
        #region Properties

        MatchPattern MatchPatternInternal { get { return (MatchPattern)mMatchPatternBuilder.Pattern; } }

        /// <summary>
        /// Same rules as the image exclude builder: non-empty, different from the paired item
        /// pattern, and not a lone AnyChar entry.
        /// </summary>
        public override bool IsPatternValid
        {
            get
            {
                return !MatchPattern.IsEmpty &&
                       !MatchPattern.Equals(MatchPatternInternal) &&
                       !(MatchPattern.PatternEntries.Count() == 1 &&                                // handles the case where the pattern only contains an "any char" entry
                         MatchPattern.PatternEntries.First().Descriptor.EntryType == PatternEntryType.AnyChar);
            }
        }
        #endregion Properties
            
        #region Constructor(s)
        
        public ItemsExcludePatternBuilder()
        {
            IsActive = false;
        }
        #endregion Constructor(s)

        /// <summary>
        /// Set-once pairing as for images; a second call throws InvalidOperationException.
        /// </summary>
        public void SetMatchPatternBuilder(IMatchPatternBuilder<IItemsMatchPattern> builder)
        {
            if (mMatchPatternBuilder == null)
            {
                mMatchPatternBuilder = builder;
                return;
            }

            throw new System.InvalidOperationException("pattern builder is already set!");
        }
    }



    /// <summary>
    /// A single static table; every builder reads the same array.
    /// </summary>
    static class PatternEntryDescriptors
    {
        #region Fields

        /// <summary>
        /// Only ExactChar passes true for the final flag, and the last two entries both pass 7 as
        /// the fifth argument.
        /// </summary>
        public static readonly System.Collections.Generic.IEnumerable<IMatchPatternEntryDescriptor> Descriptors = new[]
        {
                new MatchPatternEntryDescriptor(PatternEntryType.AlphabetChar,     "alphabetChar",      "(e.g. car, Tree, ABC)",        "something",            1, false),
                new MatchPatternEntryDescriptor(PatternEntryType.Digits,           "digits",            "(e.g. 01, 123, 1000, 5669)",   "123",                  2, false),
                new MatchPatternEntryDescriptor(PatternEntryType.ExactChar,        "exactChar",         "(e.g. preview, WIP, new)",     "Connecter",            3, true ),
                new MatchPatternEntryDescriptor(PatternEntryType.ThreeDimensionalFileName, "3d file’s name",    "(e.g. scene.max)",             "3d file’s name",       4, false),
                new MatchPatternEntryDescriptor(PatternEntryType.SpecialSymbol,    "specialSymbol",     "(e.g. / , ? , - , | , ~ )",    "_",                    5, false),
                new MatchPatternEntryDescriptor(PatternEntryType.AnyChar,          "anyChar",           "(just anything)",              "s0meth1ng",            6, false),
                new MatchPatternEntryDescriptor(PatternEntryType.ThreeDimensionalFileFolderName, "3d file folder name",    "(e.g. 3dFiles)",               "3d file's folder",     7, false),
                new MatchPatternEntryDescriptor(PatternEntryType.ImageFolderName,   "image folder name", "(e.g. previews, images)",    "Image file's folder",  7, false),
        };

        #endregion Fields
    }
}
