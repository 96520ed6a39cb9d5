/*
 * A placeholder dynamic entry that is never active or valid, has no items, an empty name and no
 * icon; Activate does nothing and Deactivate returns false.
 */
using System.ComponentModel;

namespace Connecter.Model.ItemsFilters
{
    internal class DummyDynamicFilterEntry : IDynamicFilterPluginEntry
    {
        public bool IsActive
        {
            get { return false; }
        }

        public bool IsValid
        {
            get { return false; }
        }

        public int ItemsCount
        {
            get { return 0; }
        }

        public string DisplayName
        {
            get { return string.Empty; }
        }

        public double OrderingPriority
        {
            get { return 0; }
        }

        public DynamicFilterIconData IconData
        {
            get { return null; }
        }

        /// <summary>
        /// Required by the interface but never raised, since no property here can change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void Activate() { }

        public bool Deactivate()
        {
            return false;
        }
    }
}
