/*
 * Exposes the repository hierarchy to generic tree code through ITreeAdapter, exported for MEF
 * with a new instance per import. Each method casts the node to the concrete Repository, so any
 * other IRepository implementation throws InvalidCastException.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using sybelio.Collections;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    [Export(typeof(ITreeAdapter<IRepository>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RepositoriesTreeAdapter : ITreeAdapter<IRepository>
    {
        public IRepository Parent(IRepository node)
        {
            var repository = (Repository)node;
            return repository.Parent;
        }

        public IEnumerable<IRepository> Children(IRepository node)
        {
            var repository = (Repository)node;
            return repository.GetChildren();
        }

        public int ChildrenCount(IRepository node)
        {
            var repository = (Repository)node;
            return repository.ChildrenCount;
        }

        public IRepository GetChild(IRepository node, int index)
        {
            var repository = (Repository)node;
            // Fetches the whole child collection on every call, then indexes into it.
            return repository.GetChildren()[index];
        }
    }
}
