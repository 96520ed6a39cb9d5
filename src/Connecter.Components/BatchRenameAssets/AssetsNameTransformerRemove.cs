namespace Connecter.Components.BatchRenameAssets
{
    class AssetsNameTransformerRemove : INameTransformer
    {
        public void Transform(AssetsNameTransformContext context)
        {
            var settings = context.Settings;

            // Deleting the whole name leaves it empty for insert and numbering to fill; until they
            // do, the result is the empty-name warning.
            if (settings.RemoveTransformationIsDeleteName)
            {
                context.TransformedFileName = string.Empty;
                context.ResultType = BatchRenameAssetsResultType.TransformationWarningEmptyName;
                return;
            }

            if (context.TransformedFileName.IsNullOrEmpty())
                return;

            // Right-to-left positions and texts count from the end of the name, so the removal is
            // worked out on the reversed name and the reversed texts: for "model_v02", position 0
            // and count 4 remove "_v02".
            var isBackward = settings.RemoveTransformationDirection == Direction.RightToLeft;
            var fileName = isBackward ? context.TransformedFileName.Reverse() : context.TransformedFileName;

            var startPosition = GetStartPosition(fileName, settings, isBackward);
            var endPosition = GetEndPosition(fileName, startPosition, settings, isBackward);
            if (!CanApplyTransformation(startPosition, endPosition, fileName))
                return;

            // A count running past the end removes up to the end.
            if (endPosition > fileName.Length)
                endPosition = fileName.Length;

            fileName = fileName.Remove(startPosition, endPosition - startPosition);
            context.TransformedFileName = isBackward ? fileName.Reverse() : fileName;

            context.ResultType = context.TransformedFileName.IsNotNullOrEmpty()
                ? BatchRenameAssetsResultType.TransformationAppliedSuccessfully
                : BatchRenameAssetsResultType.TransformationWarningEmptyName;
        }

        bool CanApplyTransformation(int startPosition, int endPosition, string fileName)
        {
            // A start outside the name, a text not found (-1) or an empty stretch leaves the name
            // and ResultType unchanged.
            return startPosition >= 0 && startPosition < fileName.Length && endPosition > startPosition;
        }

        int GetStartPosition(string fileName, BatchRenameAssetsTransformationSettings settings, bool isBackward)
        {
            switch (settings.RemoveTransformationFromOption)
            {
                case RemoveFromOptions.Position:
                    return settings.RemoveTransformationFromPosition;
                case RemoveFromOptions.After:
                    if (settings.RemoveTransformationAfterString.IsNullOrEmpty())
                        return -1;
                    var afterString = isBackward ? settings.RemoveTransformationAfterString.Reverse() : settings.RemoveTransformationAfterString;
                    return BatchRenameAssetsUtility.GetPositionOfStringAfter(fileName, afterString, Direction.LeftToRight);
            }
            return -1;
        }

        int GetEndPosition(string fileName, int startPosition, BatchRenameAssetsTransformationSettings settings, bool isBackward)
        {
            if (startPosition < 0)
                return -1;

            if (settings.RemoveTransformationIsTillTheEnd)
                return fileName.Length;

            switch (settings.RemoveTransformationUntilOption)
            {
                case RemoveUntilOptions.Count:
                    return startPosition + settings.RemoveTransformationCount;
                case RemoveUntilOptions.Before:
                    if (settings.RemoveTransformationBeforeString.IsNullOrEmpty())
                        return -1;
                    // The text is looked for from the start on, so the removal stops at its first
                    // occurrence after the start.
                    var beforeString = isBackward ? settings.RemoveTransformationBeforeString.Reverse() : settings.RemoveTransformationBeforeString;
                    return fileName.IndexOf(beforeString, startPosition);
                case RemoveUntilOptions.TheEnd:
                    return fileName.Length;
            }
            return -1;
        }
    }
}
