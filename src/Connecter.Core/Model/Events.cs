/*
 * Declares event delegates for item stack changes, for item selection both before and after it
 * changes, and a generic object-change handler whose arguments are typed by T.
 */
using Connecter.Model.BusinessObjects;

using System.Windows.Controls.Primitives;
using System.Security.Principal;

namespace Connecter.Model
{
    public delegate void ItemsStackChangedEventHandler(object sender, ItemsStackChangedEventArgs e);
    public delegate void ItemsSelectionChangingEventHandler(object sender, ItemsSelectionChangingEventArgs e);
    public delegate void ItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e);

    public delegate void ObjectChangeEventHandler<T>(object sender, ObjectChangeEventArgs<T> e);
}
