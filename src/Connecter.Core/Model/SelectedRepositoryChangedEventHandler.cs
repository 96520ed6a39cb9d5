/*
 * Declares event delegates for changes to the selected repository, tags, web category and web
 * product, and for state service mode changes, along with the SupplyMode enum. Tag selection has
 * both a changing and a changed delegate. The changing delegate passes plain EventArgs, so its
 * handlers get no details of the pending selection.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Windows.Controls.Primitives;

namespace Connecter.Model
{
    public delegate void SelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs e);
    public delegate void SelectedTagsChangedEventHandler(object sender, SelectedTagsChangedEventArgs e);
    public delegate void SelectedTagsChangingEventHandler(object sernder, System.EventArgs e);
    public delegate void SelectedWebCategoryChangedEventHandler(object sender, SelectedWebCategoryChangedEventArgs e);
    public delegate void SelectedWebProductChangedEventHandler(object sender, SelectedWebProductChangedEventArgs e);

    public delegate void StateServiceModeChangedEventHandler(object sender, StateServiceModeChangedEventArgs e);
    public delegate void StateServiceItemsModeChangedEventHandler(object sender, StateServiceItemsModeChangedEventArgs e);

    /// <summary>
    /// Whether items are supplied normally or from a search; User: the web products of the
    /// logged-in user.
    /// </summary>
    public enum SupplyMode
    {
        Normal,
        Search,
        User
    }
}
