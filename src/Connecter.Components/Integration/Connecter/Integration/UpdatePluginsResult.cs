/*
 * Reports the outcome of updating a set of plugins. It is either a whole-operation failure with no
 * per-plugin entries, or a success wrapping one UpdatePluginResult per plugin. The constructors
 * are private, so the only instances come from Failed and Successful, and Status is always one of
 * those two values. Every summary property enumerates PluginStatusList again on each access. Those
 * that check HasFailed first return a fixed answer for a failed result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Integration
{
    internal class UpdatePluginsResult
    {
        public static readonly UpdatePluginsResult Failed = new UpdatePluginsResult(CommonStatus.Failed);

        public static UpdatePluginsResult Successful(IEnumerable<UpdatePluginResult> pluginStatusList)
        {
            return new UpdatePluginsResult(CommonStatus.Successful, pluginStatusList);
        }

        public bool IsSuccessful
        {
            get { return Status == CommonStatus.Successful; }
        }

        public bool HasFailed
        {
            get { return Status == CommonStatus.Failed; }
        }

        public bool HasUpdates
        {
            get
            {
                // For statuses [Updated, UpdateFailed] this returns true and UpdatesPluginsCount
                // is 1; an empty successful list gives false.
                if (HasFailed == false && PluginStatusList.Any())
                    return PluginStatusList.Any(s => s.Status == UpdatePluginStatus.Updated);
                return false;
            }
        }

        public bool HaveAllUpdatesFailed
        {
            get
            {
                // An overall failure counts as all updates failed, but an empty successful list
                // does not, so a success with no plugins returns false.
                if (HasFailed == false)
                {
                    if (PluginStatusList.Any())
                        return PluginStatusList.All(s => s.Status == UpdatePluginStatus.UpdateFailed);
                    return false;
                }
                return true;
            }
        }

        public bool AreAllPluginUpToDate
        {
            get
            {
                if (HasFailed == false && PluginStatusList.Any())
                    return PluginStatusList.All(s => s.Status == UpdatePluginStatus.AlreadyUpToDate);
                return false;
            }
        }

        public int UpdatesPluginsCount
        {
            get { return PluginStatusList.Count(s => s.Status == UpdatePluginStatus.Updated); }
        }

        public CommonStatus Status { get; private set; }

        public IEnumerable<UpdatePluginResult> PluginStatusList { get; private set; }

        private UpdatePluginsResult(CommonStatus status)
        {
            Status = status;
            PluginStatusList = Enumerable.Empty<UpdatePluginResult>();
        }

        private UpdatePluginsResult(CommonStatus status, IEnumerable<UpdatePluginResult> statuses)
        {
            Status = status;
            PluginStatusList = statuses;
        }
    }
}
