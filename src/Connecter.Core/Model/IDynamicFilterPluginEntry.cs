/*
 * Describes one entry of a dynamic filter, with its active and valid state, item count, display
 * data and ordering priority, and property change notification.
 */
using System.ComponentModel;

namespace Connecter.Model
{
    public interface IDynamicFilterPluginEntry : INotifyPropertyChanged
    {
        bool IsActive { get; }
        bool IsValid { get; }
        int ItemsCount { get; }
        string DisplayName { get; }
        double OrderingPriority { get; }
        DynamicFilterIconData IconData { get; }

        void Activate();
        bool Deactivate();
    }
}
