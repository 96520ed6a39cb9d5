/*
 * Carries the outcome of starting a process: Successful keeps the started Process, Failed keeps
 * only a status, and success is judged by whether a Process is present.
 */
using System.Diagnostics;

namespace Connecter.Components.Integration
{
    internal class StartDedicatedInstanceResult
    {
        public static StartDedicatedInstanceResult Successful(Process process)
            => new StartDedicatedInstanceResult
            {
                Process = process,
                Status = StartDedicatedInstanceStatus.Successful
            };

        public static StartDedicatedInstanceResult Failed(StartDedicatedInstanceStatus status)
            => new StartDedicatedInstanceResult
            {
                Status = status
            };

        public Process Process { get; private set; }

        /// <summary>
        /// Judged from Process alone, not from Status, so passing null to Successful gives a result
        /// that counts as failed.
        /// </summary>
        public bool IsSuccessful
            => Process != null;

        public bool HasFailed
            => ! IsSuccessful;

        public StartDedicatedInstanceStatus Status { get; private set; }

        private StartDedicatedInstanceResult()
        {
        }
    }
}
