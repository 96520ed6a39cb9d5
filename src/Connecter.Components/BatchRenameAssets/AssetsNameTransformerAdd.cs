/*
 * Inserts the configured string into the transformed file name at a position taken either from a
 * fixed index or from where another string is found, optionally counted from the end of the name;
 * positions outside the name leave it unchanged.
 */
namespace Connecter.Components.BatchRenameAssets
{
    class AssetsNameTransformerAdd : INameTransformer
    {
        public void Transform(AssetsNameTransformContext context)
        {
            var insertPosition = GetInsertPosition(context.TransformedFileName, context.Settings);
            if (!CanApplyTransformation(insertPosition, context.TransformedFileName))
                return;

            context.TransformedFileName = context.TransformedFileName
                                                 .Insert(insertPosition, context.Settings.InsertTransformationInsertString);

            if (context.TransformedFileName.IsNotNullOrEmpty())
                context.ResultType = BatchRenameAssetsResultType.TransformationAppliedSuccessfully;
        }

        bool CanApplyTransformation(int startPosition, string fileName)
        {
            bool canApply = true;
            // Valid positions run from 0 to the name's length inclusive, the range String.Insert
            // accepts, so inserting at the length appends.
            if (startPosition < 0 || startPosition > fileName.Length)
                canApply = false;
            return canApply;            
        }

        int GetInsertPosition(string fileName, BatchRenameAssetsTransformationSettings batchRenameAssetsSettings)
        {
            int insertPosition = 0;
            switch (batchRenameAssetsSettings.InsertTransformationAtOption)
            {                
                case (InsertAtOptions.Position):
                    insertPosition = batchRenameAssetsSettings.InsertTransformationAtPosition;                    
                    break;
                case (InsertAtOptions.Before):
                    if (batchRenameAssetsSettings.InsertTransformationBeforeString.IsNullOrEmpty())
                        insertPosition = -1; // non-existing gerbage value so CanApplyTransformation will return false.
                    else
                        insertPosition = BatchRenameAssetsUtility.GetPositionOfString(fileName, batchRenameAssetsSettings.InsertTransformationBeforeString, 
                                                                                                batchRenameAssetsSettings.InsertTransformationDirection);
                    break;
            }                       
            // RightToLeft turns the offset into one counted from the end: "photo" with position 2
            // gives 3, and inserting "X" gives "phoXto". For a Before search the reversed offset
            // becomes the end of the match, so "a_b_c" searched for "_" gives 4 and "a_b_Xc". A -1
            // from a missed search or an empty search string becomes length + 1 and is still
            // rejected.
            if(batchRenameAssetsSettings.InsertTransformationDirection == Direction.RightToLeft)
                insertPosition = (fileName.Length - insertPosition);

            return insertPosition;
        }
    }
}
