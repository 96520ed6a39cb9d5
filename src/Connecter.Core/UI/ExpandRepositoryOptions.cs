/*
 * Carries two settings for expanding a repository in a view: whether to select it afterwards and
 * which ServiceMode to use.
 */
namespace Connecter.UI
{
    public class ExpandRepositoryOptions
    {
        /// <summary>
        /// Shared instance: select after expanding, Combined mode.
        /// </summary>
        public static readonly ExpandRepositoryOptions Default
            = new ExpandRepositoryOptions(true, ServiceMode.Normal);

        /// <summary>
        /// The private setter means code outside this class cannot change the values, so the shared
        /// Default instance keeps them.
        /// </summary>
        public bool SelectWhenExpanded { get; private set; }

        public ServiceMode Mode { get; private set; }

        public ExpandRepositoryOptions(bool selectWhenExpanded, ServiceMode mode)
        {
            SelectWhenExpanded = selectWhenExpanded;
            Mode = mode;
        }
    }
}
