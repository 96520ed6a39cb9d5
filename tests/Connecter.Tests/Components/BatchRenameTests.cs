using System.Threading.Tasks;
using Connecter.Components.BatchRenameAssets;
using Connecter.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    // The batch-rename chain (replace, remove, add, numbering, case, clean-up) as the rename window
    // runs it: one context per asset through AssetsNameTransformer.
    public class BatchRenameTests
    {
        private static async Task<AssetsNameTransformContext> RenameAsync(string fileName, int number, BatchRenameAssetsTransformationSettings settings)
        {
            var context = new AssetsNameTransformContext(FileName.Create(fileName), number, settings);
            await new AssetsNameTransformer().TransformAsync(context);
            return context;
        }

        [Fact]
        public async Task Chain_replaces_numbers_and_changes_case_on_the_name_without_extension()
        {
            var settings = new BatchRenameAssetsTransformationSettings
            {
                ReplaceTransformationFindString = "OLD_",
                ReplaceTransformationIsCaseSensitive = false,
                NumberingTransformationIsEnabled = true,
                NumberingTransformationAtPosition = 0,
                NumberingTransformationDirection = Direction.RightToLeft,
                CaseTransformationType = CaseOptions.UpperCase
            };

            var context = await RenameAsync("old_box_v1.max", 7, settings);

            Assert.Equal("BOX_V107", context.TransformedFileName);
            Assert.Same(BatchRenameAssetsResultType.TransformationAppliedSuccessfully, context.ResultType);
        }

        [Theory]
        // Right to left: four characters counted from the end.
        [InlineData(RemoveFromOptions.Position, 0, RemoveUntilOptions.Count, 4, null, null, Direction.RightToLeft, "chair_final")]
        // From after the first "_" up to the next "_".
        [InlineData(RemoveFromOptions.After, 0, RemoveUntilOptions.Before, 0, "_", "_", Direction.LeftToRight, "chair__v02")]
        // A count past the end stops at the end.
        [InlineData(RemoveFromOptions.Position, 5, RemoveUntilOptions.Count, 99, null, null, Direction.LeftToRight, "chair")]
        // A start past the end removes nothing.
        [InlineData(RemoveFromOptions.Position, 40, RemoveUntilOptions.Count, 2, null, null, Direction.LeftToRight, "chair_final_v02")]
        public async Task Remove_takes_the_stretch_its_options_name(RemoveFromOptions from, int fromPosition, RemoveUntilOptions until, int count,
            string afterString, string beforeString, Direction direction, string expected)
        {
            var settings = new BatchRenameAssetsTransformationSettings
            {
                RemoveTransformationFromOption = from,
                RemoveTransformationFromPosition = fromPosition,
                RemoveTransformationAfterString = afterString ?? string.Empty,
                RemoveTransformationUntilOption = until,
                RemoveTransformationCount = count,
                RemoveTransformationBeforeString = beforeString ?? string.Empty,
                RemoveTransformationDirection = direction
            };

            var context = await RenameAsync("chair_final_v02.fbx", 1, settings);

            Assert.Equal(expected, context.TransformedFileName);
        }

        [Fact]
        public async Task Deleting_the_name_warns_until_insert_gives_a_new_one()
        {
            var settings = new BatchRenameAssetsTransformationSettings { RemoveTransformationIsDeleteName = true };

            var emptied = await RenameAsync("lamp.obj", 1, settings);
            Assert.Equal(string.Empty, emptied.TransformedFileName);
            Assert.Same(BatchRenameAssetsResultType.TransformationWarningEmptyName, emptied.ResultType);

            settings.InsertTransformationInsertString = "light";
            var renamed = await RenameAsync("lamp.obj", 1, settings);
            Assert.Equal("light", renamed.TransformedFileName);
            Assert.Same(BatchRenameAssetsResultType.TransformationAppliedSuccessfully, renamed.ResultType);
        }

        [Fact]
        public async Task Find_text_is_literal_unless_marked_as_a_pattern()
        {
            var settings = new BatchRenameAssetsTransformationSettings
            {
                ReplaceTransformationFindString = ".",
                ReplaceTransformationWithString = "$1"
            };
            Assert.Equal("a$1b$1c", (await RenameAsync("a.b.c.png", 1, settings)).TransformedFileName);

            settings.ReplaceTransformationFindString = @"\d+";
            settings.ReplaceTransformationWithString = "#";
            settings.ReplaceTransformationIsRegex = true;
            Assert.Equal("tile#_#", (await RenameAsync("tile12_3.png", 1, settings)).TransformedFileName);
        }

        [Fact]
        public async Task Clean_up_replaces_separators_splits_words_and_fixes_spaces()
        {
            var settings = new BatchRenameAssetsTransformationSettings
            {
                CleanUpTransformationIsReplaceUnderscore = true,
                CleanUpTransformationIsReplaceMinus = true,
                CleanUpTransformationIsInsertSpace = true,
                CleanUpTransformationIsFixSpaces = true,
                CleanUpTransformationReplaceString = " "
            };

            var context = await RenameAsync("_OldTree__model-02_.fbx", 1, settings);

            Assert.Equal("Old Tree model 02", context.TransformedFileName);
        }

        [Theory]
        [InlineData(Direction.LeftToRight, "chairX_final_v02")]
        // Right to left the first "_" met is the last one, and "before" it is on its right.
        [InlineData(Direction.RightToLeft, "chair_final_Xv02")]
        public async Task Insert_before_a_text_goes_at_the_first_one_met_in_the_direction(Direction direction, string expected)
        {
            var settings = new BatchRenameAssetsTransformationSettings
            {
                InsertTransformationInsertString = "X",
                InsertTransformationAtOption = InsertAtOptions.Before,
                InsertTransformationBeforeString = "_",
                InsertTransformationDirection = direction
            };

            var context = await RenameAsync("chair_final_v02.fbx", 1, settings);

            Assert.Equal(expected, context.TransformedFileName);
        }

        [Fact]
        public async Task Insert_outside_the_name_leaves_it_as_it_was()
        {
            var settings = new BatchRenameAssetsTransformationSettings
            {
                InsertTransformationInsertString = "x",
                InsertTransformationAtPosition = 9
            };

            var context = await RenameAsync("box.max", 1, settings);

            Assert.Equal("box", context.TransformedFileName);
        }
    }
}
