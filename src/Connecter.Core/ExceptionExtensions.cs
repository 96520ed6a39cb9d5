/*
 * Provides helpers that classify exceptions and see through nested AggregateException wrappers,
 * such as the ones tasks throw.
 */
using System;

namespace Connecter
{
    public static class ExceptionExtensions
    {
        public static int GetErrorCode(this Exception ex)
        {
            // Keeps the low 16 bits of the HRESULT, which form its code field; e.g. 0x80070020
            // gives 0x20, that is 32.
            return ex.HResult & 0xFFFF;
        }

        public static bool IsForUnauthorizedAccess(this Exception ex)
        {
            return (ex is UnauthorizedAccessException || ex is AccessViolationException);
        }

        public static bool IsOperationCanceledException(this Exception ex)
        {
            if (ex is OperationCanceledException)
                return true;
            else
            {
                // Also counts a lone OperationCanceledException inside the deepest single-chain
                // aggregate.
                var agEx = ex.GetLastInnerAggregateException();

                return (agEx != null &&
                        agEx.InnerExceptions.Count == 1 &&
                        agEx.InnerException is OperationCanceledException);
            }
        }

        /// <summary>
        /// Descends while each aggregate holds exactly one inner exception that is itself an
        /// aggregate; e.g. Agg(Agg(IOException)) returns the inner Agg, and a non-aggregate gives
        /// null.
        /// </summary>
        public static AggregateException GetLastInnerAggregateException(this Exception ex)
        {
            var aggEx = ex as AggregateException;

            if (aggEx != null && aggEx.InnerExceptions.Count == 1 && aggEx.InnerException is AggregateException)
                return aggEx.InnerException.GetLastInnerAggregateException();

            return aggEx;
        }

        public static Exception UnwrapAggregateException(this Exception ex)
        {
            var aggEx = ex as AggregateException;

            if (aggEx != null)
            {
                var innerEx = aggEx.GetLastInnerAggregateException();
                // With several inner exceptions, the aggregate itself is returned, since no single
                // cause can be chosen.
                if (innerEx.InnerExceptions.Count == 1)
                    return innerEx.InnerException;
                else
                    return innerEx;
            }
            else
                return ex;
        }
    }
}
