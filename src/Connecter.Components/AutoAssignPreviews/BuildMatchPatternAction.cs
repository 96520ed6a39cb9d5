/*
 * Builds the match patterns that pair one item file with its one or two image files: a filter
 * pattern from the item's file name, a pattern from the image file names, and one pattern per
 * folder level on the path to the images. Execute builds every raw pattern first. Each image or
 * folder pattern then has its number entries aligned with the item's by
 * ProcessPotentialSequentialNumbers, is adjusted against the item tokens, and passes through
 * HandleEdgeCase, which may swap it for AlwaysPassingMatchPattern or record how item and preview
 * names match. Both options objects are changed along the way and handed to the result, so a
 * second Execute on the same instance starts from already changed options.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Connecter.Components.FilenameAnalizer;
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews {        
    /// <summary>
    /// Build additional match patterns for folders
    /// </summary>
    class BuildMatchPatternAction {

        private readonly IFilenameAnalizer mFilenameAnalizer;
        private readonly FileWithImagesPair mFileWithImagesPair;
        /// <summary>
        /// Options for analyzing the item name and the image names. Execute sets its number and
        /// merge flags, HandleEdgeCase may turn off number classification for previews, and the
        /// result is built with this object.
        /// </summary>
        private readonly AutoAssignFilenameAnalizerOptions mFilenameAnalizerOptions;
        /// <summary>
        /// Options passed to the result alongside the folder-level item pattern; Execute gives it
        /// the same number and merge flags as mFilenameAnalizerOptions.
        /// </summary>
        private readonly AutoAssignFilenameAnalizerOptions mFilenameAnalizerOptionsForFolder;

        public BuildMatchPatternAction(IFilenameAnalizer filenameAnalizer, FileWithImagesPair fileWithImagesPair)
        {
            mFilenameAnalizer = filenameAnalizer;
            mFileWithImagesPair = fileWithImagesPair;

            // Each action gets fresh options objects, since later steps change their flags and the
            // result is built with these very objects.
            mFilenameAnalizerOptions = new AutoAssignFilenameAnalizerOptions();
            mFilenameAnalizerOptionsForFolder = new AutoAssignFilenameAnalizerOptions();
        }

        public PreviewMatchPatternPairResult Execute()
        {
            // The item name is analyzed and built twice to get two separate patterns. The first is
            // aligned with the image pattern and the second with every folder-level pattern, so
            // numbering changes for one do not reach the other.
            MatchPatternBuilderResult itemPatternBuildResult = BuilidFilenameFilterPattern();
            MatchPatternBuilderResult itemForImageFolderPatternBuildResult = BuilidFilenameFilterPattern();
            MatchPatternBuilderResult imagePatternBuildResult = BuildImageTempPattern();
            // One result per folder level; the list is empty when neither image path yields folder
            // names.
            IReadOnlyList<MatchPatternBuilderResult> imageFolderPatternBuildResults = BuildImageFolderTempPatterns();

            // && binds tighter than ||, so the run is invalid when the item pattern failed, or
            // when the image pattern failed and at least one folder result also failed. A failed
            // image pattern with every folder result OK, or with none, is let through, and
            // GenerateImagePattern then gives an always-passing pattern.
            if (itemPatternBuildResult.Status != PatternBuilderResultStatus.OK
                || imagePatternBuildResult.Status != PatternBuilderResultStatus.OK
                    && imageFolderPatternBuildResults.Any(p => p.Status != PatternBuilderResultStatus.OK))
            {
                return PreviewMatchPatternPairResult.Invalid;
            }
            
            // The image pattern is generated before the item's number entries are made
            // unclassified, so the numbering alignment still sees the item's numbers.
            FilenameAnalizer.IMatchPattern imagePattern = GenerateImagePattern(itemPatternBuildResult, imagePatternBuildResult);

            // Each flag is set together with the matching conversion of both item patterns, so the
            // options passed to the result describe the same treatment the patterns received:
            // numbers are no longer classified, and neighbouring unclassified tokens are merged.
            mFilenameAnalizerOptions.AssetFilenameOptions.DisableNumberClassification = true;
            mFilenameAnalizerOptionsForFolder.AssetFilenameOptions.DisableNumberClassification = true;
            itemPatternBuildResult.MatchPattern.ConvertNumberPatternEntriesToUnclassified();
            itemForImageFolderPatternBuildResult.MatchPattern.ConvertNumberPatternEntriesToUnclassified();
            
            mFilenameAnalizerOptions.AssetFilenameOptions.MergeUnclassifiedTokens = true;
            mFilenameAnalizerOptionsForFolder.AssetFilenameOptions.MergeUnclassifiedTokens = true;
            itemPatternBuildResult.MatchPattern.MergeConsecutiveUnclassifiedPatternEntries();
            itemForImageFolderPatternBuildResult.MatchPattern.MergeConsecutiveUnclassifiedPatternEntries();
            
            // Unlike the image pattern above, folder patterns are aligned against the item pattern
            // after its number conversion and merge.
            IReadOnlyList<AutoAssignFolderLevelDataWithMatchPattern> folderPatterns = GetFolderPatterns(itemPatternBuildResult.FilenameTokens, itemForImageFolderPatternBuildResult, imageFolderPatternBuildResults);
            
            // This runs after the folder patterns. With isForFolder false it may also turn off
            // number classification in PreviewFilenameOptions.
            imagePattern = HandleEdgeCase(itemPatternBuildResult.FilenameTokens, imagePattern, false);
            if (imagePattern is AlwaysPassingMatchPattern)
            {
                // All over an empty list is true, so with no folder patterns an always-passing
                // image pattern alone makes the pair Invalid: nothing would restrict which images
                // match.
                if (folderPatterns.All(p => p.AdjustedFolderTempPattern is AlwaysPassingMatchPattern))
                {
                    return PreviewMatchPatternPairResult.Invalid;
                }
            }

            var result = new PreviewsMatchPatternPair(itemPatternBuildResult.MatchPattern, itemForImageFolderPatternBuildResult.MatchPattern,
                imagePattern, folderPatterns, mFilenameAnalizerOptions, mFilenameAnalizerOptionsForFolder);
            return PreviewMatchPatternPairResult.Valid(result);
        }
        
        /// <summary>
        /// Analyzes the item's file name with the asset options as they stand at the call. Execute
        /// makes both calls before changing those options, so both results come from the same
        /// settings.
        /// </summary>
        private MatchPatternBuilderResult BuilidFilenameFilterPattern()
        {
            IReadOnlyList<Token> tokens = mFilenameAnalizer.Analize(mFileWithImagesPair.FilePath.FileName, mFilenameAnalizerOptions.AssetFilenameOptions);
            MatchPatternBuilderResult itemForImageFolderPatternBuildResult = MatchPatternBuilder.Build(tokens);

            return itemForImageFolderPatternBuildResult;
        }

        /// <summary>
        /// Check whether item match pattern is directly under directories which contains images files
        /// </summary>
        private IReadOnlyList<AutoAssignFolderLevelDataWithMatchPattern> GetFolderPatterns(IReadOnlyList<Token> itemTokenSequence, MatchPatternBuilderResult itemForImageFolderPatternBuildResult,
            IReadOnlyList<MatchPatternBuilderResult> imageFolderPatternBuildResults)
        {
            // If either image lies in the item's own directory, no folder-level patterns are
            // returned at all, even when folder results were built.
            if (mFileWithImagesPair.ImageFilePath1.IsNotNullOrEmpty()
                && mFileWithImagesPair.FilePath.IsFromSameDirectoryAs(mFileWithImagesPair.ImageFilePath1))
            {
                return ImmutableArray<AutoAssignFolderLevelDataWithMatchPattern>.Empty;
            }

            if (mFileWithImagesPair.ImageFilePath2.IsNotNullOrEmpty()
                && mFileWithImagesPair.FilePath.IsFromSameDirectoryAs(mFileWithImagesPair.ImageFilePath2))
            {
                return ImmutableArray<AutoAssignFolderLevelDataWithMatchPattern>.Empty;
            }

            var folderPatterns = new List<AutoAssignFolderLevelDataWithMatchPattern>();
            for (int i = 0; i < imageFolderPatternBuildResults.Count; i++)
            {
                var imageFolderPatternBuildResult = imageFolderPatternBuildResults[i];
                // The same item pattern object is passed for every level, so classifier changes
                // made while aligning one level are still in place for the next.
                FilenameAnalizer.IMatchPattern adjustedFolderTempPattern = GenerateImageFolderPattern(itemForImageFolderPatternBuildResult, imageFolderPatternBuildResult);

                adjustedFolderTempPattern = HandleEdgeCase(itemTokenSequence, adjustedFolderTempPattern, true);
                // Levels are numbered from 1 in result order: three folder results give levels 1,
                // 2 and 3.
                folderPatterns.Add(new AutoAssignFolderLevelDataWithMatchPattern(i + 1, adjustedFolderTempPattern));
            }

            return folderPatterns;
        }

        private FilenameAnalizer.IMatchPattern GenerateImageFolderPattern(MatchPatternBuilderResult itemPatternBuildResult, MatchPatternBuilderResult imageFolderPatternBuildResult)
        {
            // A folder result that failed to build gives an always-passing pattern instead of
            // failing the run.
            FilenameAnalizer.IMatchPattern adjustedFolderTempPattern = AlwaysPassingMatchPattern.Instance;

            if (imageFolderPatternBuildResult.Status == PatternBuilderResultStatus.OK)
            {
                // this is necessary, because items and image files/ folders might have a sequential numbers which are not in use
                // there should be always at least one number in the build pattern
                // this is not necessary when the pattern is for the Image1 or Image2
                AdjustNumbering(itemPatternBuildResult.MatchPatternEntries, imageFolderPatternBuildResult.MatchPatternEntries);
                // Adjustment runs only after the numbering alignment, against a list copy of the
                // item's tokens.
                adjustedFolderTempPattern = MatchPatternAdjuster.Adjust(imageFolderPatternBuildResult.MatchPattern, itemPatternBuildResult.FilenameTokens.ToList());
            }

            return adjustedFolderTempPattern;
        }

        private FilenameAnalizer.IMatchPattern GenerateImagePattern(MatchPatternBuilderResult itemPatternBuildResult, MatchPatternBuilderResult imagePatternBuildResult)
        {
            // A failed image build gives an always-passing pattern; Execute then decides, together
            // with the folder patterns, whether the pair is still valid.
            FilenameAnalizer.IMatchPattern result = AlwaysPassingMatchPattern.Instance;
            if (imagePatternBuildResult.Status == PatternBuilderResultStatus.OK)
            {
                // this is necessary, because items and image files/ folders might have a sequential numbers which are not in use
                // there should be always at least one number in the build pattern
                // this is not necessary when the pattern is for the Image1 or Image2
                AdjustNumbering(itemPatternBuildResult.MatchPattern.MatchPatternEntries, imagePatternBuildResult.MatchPattern.MatchPatternEntries);
                result = MatchPatternAdjuster.Adjust(imagePatternBuildResult.MatchPattern, itemPatternBuildResult.FilenameTokens.ToList());
            }
            return result;
        }
        
        /// <summary>
        /// The status from ProcessPotentialSequentialNumbers is dropped; only its changes to the
        /// entries' classifier types are used.
        /// </summary>
        private void AdjustNumbering(IReadOnlyList<FilenameAnalizer.MatchPatternEntry> itemMatchPatternEntries, IReadOnlyList<FilenameAnalizer.MatchPatternEntry> imageMatchPatternEntries)
        {
            ProcessPotentialSequentialNumbers(itemMatchPatternEntries, imageMatchPatternEntries);
        }
        
        private IReadOnlyList<Components.FilenameAnalizer.MatchPatternBuilderResult> BuildImageFolderTempPatterns()
        {
            // folderNames1 starts as null so the code can tell whether the first image supplied a
            // list. If only the second image exists, its names take the first slot and
            // folderNames2 stays empty.
            IReadOnlyList<string> folderNames1 = null;
            IReadOnlyList<string> folderNames2 = ImmutableArray<string>.Empty;
            FilePath imageFilePath1 = mFileWithImagesPair.ImageFilePath1;
            FilePath imageFilePath2 = mFileWithImagesPair.ImageFilePath2;
            if (imageFilePath1.IsNotNullOrEmpty())
            {
                folderNames1 = GetFolderNames(imageFilePath1);
            }
            if (imageFilePath2.IsNotNullOrEmpty())
            {
                if (folderNames1 == null)
                {
                    folderNames1 = GetFolderNames(imageFilePath2);    
                }
                else
                {
                    folderNames2 = GetFolderNames(imageFilePath2);
                }
            }
           
            // With no image paths at all the list is empty, so no folder results are built.
            if (folderNames1 == null)
            {
                folderNames1 = ImmutableArray<string>.Empty;
            }

            var result = new List<MatchPatternBuilderResult>();
            // The loop length comes from folderNames1 alone. Names are paired by position, a
            // shorter folderNames2 leaves fileName2 null, and a longer one has its extra names
            // ignored. Example: [a, b] and [c] give patterns for (a, c) and (b, null). When the
            // first image yields an empty list, none are built even if the second yields names.
            for (int i = 0; i < folderNames1.Count; i++)
            {
                string fileName1 = folderNames1[i];
                string fileName2 = null;

                if (i < folderNames2.Count)
                {
                    fileName2 = folderNames2[i];
                }

                result.Add(BuildImageTempPattern(fileName1, fileName2));
            }

            return result;
        }

       private IReadOnlyList<string> GetFolderNames(FilePath imageFilePath)
        {
            FilePath itemFilePath = mFileWithImagesPair.FilePath;
            // Where the image directory sits relative to the item's directory decides which folder
            // names become levels.
            RelativeDirectoryPosition position = itemFilePath.GetRelativeDirectoryPositionOf(imageFilePath);
            // Images on the same level or in a different hierarchy give no folder names.
            if (position == RelativeDirectoryPosition.SameLevel
                || position == RelativeDirectoryPosition.DifferentHierarchy)
            {
                return ImmutableArray<string>.Empty;
            }

            IReadOnlyList<string> folderNames = ImmutableArray<string>.Empty;
            switch (position)
            {
                case RelativeDirectoryPosition.Subdirectory:
                    // Gives the names of the directories on the sub-path from the item's directory
                    // to the image's directory.
                    folderNames = itemFilePath.DirectoryPath.GetDirectoryNamesInChildSubPath(imageFilePath.DirectoryPath);
                    break;
                case RelativeDirectoryPosition.SameDirectory:
                    // Gives a single name: the image directory's own name.
                    folderNames = imageFilePath.DirectoryPath.Name.Value.ToArrayWithSingleElement();
                    break;
                case RelativeDirectoryPosition.ParentDirectory:
                    DirectoryPath parentDirectoryPath = itemFilePath.DirectoryPath;
                    DirectoryPath childDirectoryPath = imageFilePath.DirectoryPath;
                    // The image directory is asked for the names on its sub-path relative to the
                    // item's directory, as the called method computes them.
                    folderNames = childDirectoryPath.GetDirectoryNamesInSubPathToChildIncludingThisDirectoryName(parentDirectoryPath);
                    break;
            }

            // Any position not handled above yields an empty list.
            return folderNames;
        }

        private MatchPatternBuilderResult BuildImageTempPattern()
        {
            // Only names without extension are analyzed; a missing path becomes null and is
            // skipped by the overload below.
            string fileName1 = mFileWithImagesPair.ImageFilePath1.IsNotNullOrEmpty() ? mFileWithImagesPair.ImageFilePath1.FileName.NameWithoutExtension : null;
            string fileName2 = mFileWithImagesPair.ImageFilePath2.IsNotNullOrEmpty() ? mFileWithImagesPair.ImageFilePath2.FileName.NameWithoutExtension : null;
            return BuildImageTempPattern(fileName1, fileName2);
        }

        // only a single number must be in a pair, the other ones must have either string or a logic equal to placeholder
        private PatternsNumberedStatus ProcessPotentialSequentialNumbers(IReadOnlyList<FilenameAnalizer.MatchPatternEntry> itemMatchPatternEntries, IReadOnlyList<FilenameAnalizer.MatchPatternEntry> otherMatchPatternEntries)
        {
            PatternsNumberedStatus result;

            // Finds one potential sequential number entry in each list. From their positions and
            // values it decides whether the image-side entry, and in one case the item entry as
            // well, becomes a sequential number. Entries change only through
            // TryChangeClassifierTypeToSequentialNumber, and the lists keep their order.
            FilenameAnalizer.MatchPatternEntry itemMatchPatternEntry = itemMatchPatternEntries.FindPotentialSequentialNumber();
            FilenameAnalizer.MatchPatternEntry otherMatchPatternEntry = otherMatchPatternEntries.FindPotentialSequentialNumber();
            if (itemMatchPatternEntry != null && otherMatchPatternEntry != null)
            {
                // Positions come from IndexOf on list copies, so each is the first position
                // holding the found entry.
                int itemMatchPatternEntryIndex = itemMatchPatternEntries.ToList().IndexOf(itemMatchPatternEntry);
                int otherMatchPatternEntryIndex = otherMatchPatternEntries.ToList().IndexOf(otherMatchPatternEntry);

                // they are adjacent
                if (itemMatchPatternEntryIndex == otherMatchPatternEntryIndex)
                {
                    // both can have numbers, but could have a different one
                    if (itemMatchPatternEntry.HasSameIntegerNumberAs(otherMatchPatternEntry))
                    {
                        // there is no point to verify colliding names - items should not have da same name as the other assets
                        result = PatternsNumberedStatus.PatternsHaveSameNumber;
                    }
                    else
                    {
                        // Same position, different values: with the item holding 12 and the image
                        // 13, the image entry is turned into a sequential number while the item
                        // entry keeps its value.
                        otherMatchPatternEntry.TryChangeClassifierTypeToSequentialNumber();
                        result = PatternsNumberedStatus.PatternsHaveDifferentNumbers;
                    }
                }
                else if (itemMatchPatternEntryIndex > otherMatchPatternEntryIndex)
                {
                    // The image number comes before the item's. If the item already has a
                    // sequential-number entry with the same token name at the image number's
                    // position, the two already line up and neither is changed.
                    if (itemMatchPatternEntries[otherMatchPatternEntryIndex].ClassifierType.Type == ClassifierTypeID.SequentialNumber
                        && itemMatchPatternEntries[otherMatchPatternEntryIndex].TokenName == otherMatchPatternEntry.TokenName)
                    {
                        // other is a placeholder, and item is a number - this is okay, let them be as they are
                        result = PatternsNumberedStatus.PatternsHaveDifferentNumbers;
                    }
                    else
                    {
                        // item one is a number, while other pattern is a number or something else which is not a number placeholder
                        if (itemMatchPatternEntry.HasSameIntegerNumberAs(otherMatchPatternEntry))
                        {
                            // The same value at different positions needs no change.
                            result = PatternsNumberedStatus.PatternsHaveSameNumber;
                        }
                        else
                        {
                            // Otherwise only the image entry is turned into a sequential number.
                            otherMatchPatternEntry.TryChangeClassifierTypeToSequentialNumber();
                            result = PatternsNumberedStatus.PatternsHaveDifferentNumbers;
                        }

                    }
                }
                else
                {
                    // otherMatchPatternEntryIndex can not be less than 0
                    if (otherMatchPatternEntries[itemMatchPatternEntryIndex].ClassifierType.Type == ClassifierTypeID.SequentialNumber
                        && otherMatchPatternEntries[itemMatchPatternEntryIndex].TokenName == itemMatchPatternEntry.TokenName)
                    {
                        // The item number comes before the image's. If the image already has a
                        // matching sequential-number entry at the item number's position, the
                        // image's own number entry is turned sequential as well.
                        otherMatchPatternEntry.TryChangeClassifierTypeToSequentialNumber();
                        result = PatternsNumberedStatus.PatternsHaveDifferentNumbers;
                    }
                    else
                    {
                        if (itemMatchPatternEntry.HasSameIntegerNumberAs(otherMatchPatternEntry))
                        {
                            result = PatternsNumberedStatus.PatternsHaveSameNumber;
                        }
                        else
                        {
                            // Different values and no matching placeholder: both entries are
                            // turned into sequential numbers.
                            itemMatchPatternEntry.TryChangeClassifierTypeToSequentialNumber();
                            otherMatchPatternEntry.TryChangeClassifierTypeToSequentialNumber();
                            result = PatternsNumberedStatus.PatternsHaveDifferentNumbers;
                        }
                    }
                }
            }
            else if (itemMatchPatternEntry != null)
            {
                // it could be assumed it is okay - filename filter pattern and image filter pattern are equal
                result = PatternsNumberedStatus.PatternsHaveDifferentNumbers;
            }
            else if (otherMatchPatternEntry != null)
            {
                // Only the image has a number, so it becomes a sequential number and the item side
                // is left unchanged.
                otherMatchPatternEntry.TryChangeClassifierTypeToSequentialNumber();
                result = PatternsNumberedStatus.PatternsHaveDifferentNumbers;
            }
            else
            {
                // Neither side has a potential sequential number, so nothing is changed.
                result = PatternsNumberedStatus.PatternsDoNotContainNumbers;
            }

            return result;
        }

        private MatchPatternBuilderResult BuildImageTempPattern(string fileName1, string fileName2)
        {
            // Each name is analyzed with the preview options only when it is non-empty; otherwise
            // its token list stays empty.
            IReadOnlyList<Components.FilenameAnalizer.Token> tokens1 = ImmutableArray<Components.FilenameAnalizer.Token>.Empty;
            if (StringUtil.IsNotNullOrEmpty(fileName1))
            {
                tokens1 = mFilenameAnalizer.Analize(fileName1, mFilenameAnalizerOptions.PreviewFilenameOptions);
            }

            IReadOnlyList<Components.FilenameAnalizer.Token> tokens2 = ImmutableArray<Components.FilenameAnalizer.Token>.Empty;
            if (StringUtil.IsNotNullOrEmpty(fileName2))
            {
                tokens2 = mFilenameAnalizer.Analize(fileName2, mFilenameAnalizerOptions.PreviewFilenameOptions);
            }

            MatchPatternBuilderResult imagePatternBuildResult = new MatchPatternBuilderResult();
            imagePatternBuildResult.Status = PatternBuilderResultStatus.PatternNotFound;
            // Two token lists give a combined pattern and one list gives a single-name pattern.
            // When both lists are empty, the else branch builds from the empty second list, so the
            // status is whatever MatchPatternBuilder reports for no tokens.
            if (tokens1.IsNotEmpty() && tokens2.IsNotEmpty())
            {
                imagePatternBuildResult = MatchPatternBuilder.Build(tokens1.ToList(), tokens2.ToList());
            }
            else if (tokens1.IsNotEmpty())
            {
                imagePatternBuildResult = MatchPatternBuilder.Build(tokens1);
            }
            else
            {
                imagePatternBuildResult = MatchPatternBuilder.Build(tokens2);
            }

            return imagePatternBuildResult;
        }

        private FilenameAnalizer.IMatchPattern HandleEdgeCase(IReadOnlyList<Components.FilenameAnalizer.Token> itemTokenSequence, FilenameAnalizer.IMatchPattern imagePattern, bool isForFolder)
        {
            // A pattern made only of loose unclassified entries restricts nothing, so it becomes
            // always-passing.
            if (imagePattern.MatchPatternEntries.AreAllEntriesUnclassifiedLoose())
            {
                return AlwaysPassingMatchPattern.Instance;
            }
            IReadOnlyList<Components.FilenameAnalizer.Token> imagePatternTokenSequence = imagePattern.GetTokenSequence();

            // The comparer is built with a filter taken from the pattern and compares the item's
            // token sequence with the pattern's.
            ItemToPreviewTokenSequenceComparer comparer = new ItemToPreviewTokenSequenceComparer(imagePattern.CreateTokenSequenceFilter());
            ItemNamePreviewNameCompareResult compareResult = comparer.Compare(itemTokenSequence, imagePatternTokenSequence);
            // Image names that do not match the item name give an always-passing pattern.
            if (compareResult == ItemNamePreviewNameCompareResult.NoMatch)
            {
                return AlwaysPassingMatchPattern.Instance;
            }
            // very special case
            if (isForFolder && compareResult == ItemNamePreviewNameCompareResult.PartialMatch)
            {
                // A partly matching folder pattern is kept only when its tokens include preview
                // tokens. It returns here, so no preview entry is added or changed.
                if (imagePatternTokenSequence.ContainsPreviewTokens())
                {
                    imagePattern.ItemNameToPreviewNameMatch = ItemNameToPreviewNameMatch.Partial;
                    return imagePattern;
                }
                return AlwaysPassingMatchPattern.Instance;

            }

            if (compareResult == ItemNamePreviewNameCompareResult.FullMatch)
            {
                // This case is limited to the file pattern: a full match whose only entry is a
                // number.
                if (!isForFolder && imagePattern.HasNumberEntries() && imagePattern.HasOnlySingleMatchPatternEntry())
                {
                    // make sure to prevent a duplicate error if it is for the single file which contains only single number,
                    // otherwise this image would not be processed at all
                    imagePattern.ConvertNumberPatternEntriesToUnclassified();
                    // Preview names are then no longer classified as numbers either, in the
                    // options object that goes to the result.
                    mFilenameAnalizerOptions.PreviewFilenameOptions.DisableNumberClassification = true;
                }
                imagePattern.ItemNameToPreviewNameMatch = ItemNameToPreviewNameMatch.Full;
            }
            else if (compareResult == ItemNamePreviewNameCompareResult.PartialMatch)
            {
                imagePattern.ItemNameToPreviewNameMatch = ItemNameToPreviewNameMatch.Partial;
            }
            else
            {
                // Any other compare result marks the pattern as having no preview name.
                imagePattern.ItemNameToPreviewNameMatch = ItemNameToPreviewNameMatch.NoPreviewName;
            }

            // Every pattern that reaches this point leaves with a preview entry: an optional loose
            // one is appended when none exists, and an existing one is made required and loose.
            FilenameAnalizer.MatchPatternEntry previewEntry = imagePattern.GetPreviewEntry();
            if (previewEntry == null)
            {
                previewEntry = new FilenameAnalizer.MatchPatternEntry("preview", ClassifierTypes.Preview, ExistenceMode.Optional, ComparisonMode.Loose);
                imagePattern.AppendEntry(previewEntry);
            }
            else
            {
                // it does not matter if it was Any, because how it would already pass the result, instead
                previewEntry.ExistenceMode = ExistenceMode.Required;
                previewEntry.ComparisonMode = ComparisonMode.Loose;
            }
            return imagePattern;
        }
    }
}
