/*
 * Pairs an outcome status with a value, so ActivityLogger's Measure overloads can log finished,
 * failed or cancelled and still return the value to the caller. The non-generic class only
 * supplies factories that let the type argument be inferred, as in
 * MeasureOperationResult.Failed(0).
 */
namespace Connecter
{
    public class MeasureOperationResult
    {
        public static MeasureOperationResult<TResult> Successful<TResult>(TResult result)
        {
            return new MeasureOperationResult<TResult>(MeasureOperationResultStatus.Successful, result);
        }

        public static MeasureOperationResult<TResult> Cancelled<TResult>(TResult result)
        {
            return new MeasureOperationResult<TResult>(MeasureOperationResultStatus.Cancelled, result);
        }

        public static MeasureOperationResult<TResult> Failed<TResult>(TResult result)
        {
            return new MeasureOperationResult<TResult>(MeasureOperationResultStatus.Failed, result);
        }
    }

    public class MeasureOperationResult<TResult>
    {
        /// <summary>
        /// Both properties are set only here, and their private setters keep them fixed afterwards.
        /// </summary>
        public MeasureOperationResult(MeasureOperationResultStatus status, TResult result)
        {
            this.Status = status;
            this.Result = result;
        }

        public MeasureOperationResultStatus Status
        {
            get;
            private set;
        }

        public TResult Result
        {
            get;
            private set;
        }
    }
}
