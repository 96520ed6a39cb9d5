using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;

namespace sybelio.Diagnostics
{
    public static class DiagnosticUtils
    {
        /// <summary>
        /// Because of Conditional("DEBUG"), calls are compiled out of release builds, and so is the
        /// evaluation of their arguments.
        /// </summary>
        [Conditional("DEBUG")]
        public static void VerifyPropertyExists(string propertyName, object instance)
        {
        }


        /// <summary>
        /// Return true if the current managed thread has the specified unique ID.
        /// </summary>
        public static bool IsCalledOnThread(int id)
        {
            return Thread.CurrentThread.ManagedThreadId == id;
        }

        /// <summary>
        /// Gets true if the call originated from a system framework (MS.* or System.*).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCalledByFramework()
        {
            StackTrace stackTrace = new StackTrace();
            StackFrame[] frames = stackTrace.GetFrames();
            // frames[0] is this method and frames[1] its caller, so frames[2] is the caller's
            // caller. NoInlining keeps this method's own frame in the stack.
            Type callerType = frames[2].GetMethod().DeclaringType;
            return callerType.FullName.StartsWith("System.") || callerType.FullName.StartsWith("MS.");
        }

        /// <summary>
        /// Returns true if the last method call from local code came from a type of the specified Type.
        /// </summary>
        /// <param name="t">A type to test on.</param>
        /// <returns>
        /// true if the last call from local code was from a type of type t.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLastLocalCallFrom(Type t)
        {
            StackTrace stackTrace = new StackTrace();
            StackFrame[] frames = stackTrace.GetFrames();

            // Starts at 2 to skip this method and its direct caller. Only the nearest frame from a
            // sybelio type is compared.
            for (int i = 2; i < frames.Length; ++i)
            {
                Type callerType = frames[i].GetMethod().DeclaringType;
                if (callerType.FullName.StartsWith("sybelio."))
                    return callerType == t;
            }
            // Reached only when no frame belongs to a sybelio type.
            return false;
        }
    }
}
