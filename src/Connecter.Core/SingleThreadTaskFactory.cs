/*
 * Tasks started by this factory run through a SingleThreadTaskScheduler created with threadName.
 */
using System.Threading.Tasks;
using sybelio.Threading;

namespace Connecter
{
    public class SingleThreadTaskFactory : TaskFactory
    {
        public SingleThreadTaskFactory(string threadName)
            : base(new SingleThreadTaskScheduler(threadName))
        { }
    }
}
