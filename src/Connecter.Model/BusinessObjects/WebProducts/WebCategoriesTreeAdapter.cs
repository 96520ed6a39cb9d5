/*
 * Exposes the Category tree to generic tree code through ITreeAdapter of IWebCategory. It is
 * exported through MEF with a non-shared creation policy, so each import gets a new instance. Each
 * method casts the node to Category with as, so a node of any other IWebCategory type becomes null
 * and the member access then throws NullReferenceException.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared), Export(typeof(sybelio.Collections.ITreeAdapter<IWebCategory>))]
    internal class WebCategoriesTreeAdapter : sybelio.Collections.ITreeAdapter<IWebCategory>
    {
        public IWebCategory Parent(IWebCategory node)
        {
            return (node as Category).Parent;
        }

        public IEnumerable<IWebCategory> Children(IWebCategory node)
        {
            return (node as Category).Children;
        }

        public int ChildrenCount(IWebCategory node)
        {
            return (node as Category).Children.Count;
        }

        public IWebCategory GetChild(IWebCategory node, int index)
        {
            return (node as Category).Children[index];
        }
    }
}
