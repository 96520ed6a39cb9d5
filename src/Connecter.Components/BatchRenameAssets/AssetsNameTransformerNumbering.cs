using System;

namespace Connecter.Components.BatchRenameAssets
{
    class AssetsNameTransformerNumbering : INameTransformer
    {
        public void Transform(AssetsNameTransformContext context)
        {
            var settings = context.Settings;
            if (!settings.NumberingTransformationIsEnabled)
                return;

            var fileName = context.TransformedFileName ?? string.Empty;
            var insertPosition = GetInsertPosition(fileName, settings);
            if (!CanApplyTransformation(insertPosition, fileName))
                return;

            // The padding is the least count of digits: with 2, number 7 is written "07" and
            // number 123 stays "123".
            var number = context.Number.ToString().PadLeft(Math.Max(0, settings.NumberingTransformationPaddingZeros), '0');
            context.TransformedFileName = fileName.Insert(insertPosition, number);

            context.ResultType = BatchRenameAssetsResultType.TransformationAppliedSuccessfully;
        }

        bool CanApplyTransformation(int position, string fileName)
        {
            // As for insert: a position equal to Length appends, anything outside 0..Length leaves
            // the name unchanged.
            return position >= 0 && position <= fileName.Length;
        }

        int GetInsertPosition(string fileName, BatchRenameAssetsTransformationSettings settings)
        {
            var insertPosition = settings.NumberingTransformationAtPosition;
            // Right-to-left positions count from the end, as in AssetsNameTransformerAdd.
            if (settings.NumberingTransformationDirection == Direction.RightToLeft)
                insertPosition = fileName.Length - insertPosition;
            return insertPosition;
        }
    }
}
