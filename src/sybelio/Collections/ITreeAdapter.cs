/*
 * Lets tree code walk any node type through parent, child and child-count lookups.
 */
namespace sybelio.Collections
{
    using System.Collections.Generic;

    public interface ITreeAdapter<T>
    {
        T Parent(T node);

        IEnumerable<T> Children(T node);

        int ChildrenCount(T node);

        T GetChild(T node, int index);
    }
}
