using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter;
using Connecter.Extensibility;
using Xunit;

namespace Connecter.Tests.App
{
    /// <summary>
    /// The start's actions: startup actions in StartupActionPriorities order, each awaited before
    /// the next; shutdown conditions able to stop the shutdown.
    /// </summary>
    public class AppActionsTests
    {
        private class StartupAction : IStartupAction
        {
            private readonly List<string> mLog;
            private readonly string mName;
            private readonly Task mWork;

            public StartupAction(List<string> log, string name, double priority, Task work)
            {
                mLog = log;
                mName = name;
                OrderingPriority = priority;
                mWork = work;
            }

            public double OrderingPriority { get; private set; }

            public async Task ExecuteAsync()
            {
                mLog.Add(mName + " started");
                await mWork;
                mLog.Add(mName + " done");
            }
        }

        private class Condition : IShutDownCondition
        {
            private readonly ShutdownAction mAnswer;
            public int Asked;

            public Condition(ShutdownAction answer) { mAnswer = answer; }

            public Task<ShutdownAction> ExecuteAsync()
            {
                Asked++;
                return Task.FromResult(mAnswer);
            }
        }

        [Fact]
        public async Task Startup_actions_run_by_priority_each_awaited_before_the_next()
        {
            var log = new List<string>();
            var whatsNewWork = new TaskCompletionSource<bool>();
            var actions = new IStartupAction[]
            {
                new StartupAction(log, "Rating", StartupActionPriorities.Rating, Task.FromResult(true)),
                new StartupAction(log, "WhatsNew", StartupActionPriorities.WhatsNew, whatsNewWork.Task),
                new StartupAction(log, "AskForAnalytics", StartupActionPriorities.AskForAnalytics, Task.FromResult(true)),
            };

            var running = AppActions.ExecuteStartupActionsAsync(actions);
            Assert.Equal(new[] { "WhatsNew started" }, log);

            whatsNewWork.SetResult(true);
            await running;
            Assert.Equal(new[] { "WhatsNew started", "WhatsNew done", "AskForAnalytics started", "AskForAnalytics done", "Rating started", "Rating done" }, log);
        }

        [Fact]
        public async Task A_condition_answering_StopShutdown_stops_the_shutdown_and_the_later_ones_are_not_asked()
        {
            var later = new Condition(ShutdownAction.ContinueShutdown);
            Assert.Equal(ShutdownAction.StopShutdown, await AppActions.ExecuteShutdownConditionsAsync(
                new IShutDownCondition[] { new Condition(ShutdownAction.ContinueShutdown), new Condition(ShutdownAction.StopShutdown), later }));
            Assert.Equal(0, later.Asked);

            Assert.Equal(ShutdownAction.ContinueShutdown, await AppActions.ExecuteShutdownConditionsAsync(
                new IShutDownCondition[] { new Condition(ShutdownAction.ContinueShutdown), later }));
            Assert.Equal(1, later.Asked);
        }
    }
}
