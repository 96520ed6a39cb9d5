/*
 * Describes one repository context-menu invocation: the node that was clicked plus the full list
 * of selected nodes. Repositories and counts are derived from that list each time they are read.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.UI;

namespace Connecter.Model.Repositories
{
    public class RepositoriesContextMenuCommandContext
    {
        public int RepositoriesCount => RepositoryNodes.Count;

        /// <summary>
        /// An empty node list gives a count of zero, so this is false in that case, just as it is
        /// for two or more nodes.
        /// </summary>
        public bool ContainsSingleRepository => RepositoriesCount == 1;

        /// <summary>
        /// Reads through TargetNode, so it throws a NullReferenceException when the context was
        /// built with a null target node.
        /// </summary>
        public IRepository Target => TargetNode.Repository;

        public IRepositoryTreeNodeView TargetNode { get; private set; }

        public IEnumerable<IRepository> Repositories => RepositoryNodes.Select(n => n.Repository);

        public IReadOnlyList<IRepositoryTreeNodeView> RepositoryNodes { get; private set; }

        public IEnumerable<IRepository> MissingRepositories
            => Repositories.MissingRepositories();

        public IEnumerable<IRepository> NonMissingRepositories
            => Repositories.NonMissingRepositories();

        public RepositoriesContextMenuCommandContext(
            IRepositoryTreeNodeView targetNode,
            IReadOnlyList<IRepositoryTreeNodeView> repositoryNodes)
        {
            TargetNode = targetNode;
            RepositoryNodes = repositoryNodes;
        }
    }
}
