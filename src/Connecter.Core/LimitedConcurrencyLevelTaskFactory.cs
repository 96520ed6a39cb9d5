/*
 * Tasks started by this factory run on a LimitedConcurrencyLevelTaskScheduler, so at most
 * maxDegreeOfParallelism of them execute at once.
 */
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;

namespace Connecter
{
    public class LimitedConcurrencyLevelTaskFactory : TaskFactory
    {
        public LimitedConcurrencyLevelTaskFactory(int maxDegreeOfParallelism)
            : base(new LimitedConcurrencyLevelTaskScheduler(maxDegreeOfParallelism)) { }
    }
}
