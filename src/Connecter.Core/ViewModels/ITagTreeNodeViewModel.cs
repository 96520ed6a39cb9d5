/*
 * A tag tree node with its tag, icon geometry and brush, and whether several tags are selected. It
 * raises requests to focus it or bring it into view, has drag flags and a data object, and handles
 * keys.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
    public interface ITagTreeNodeViewModel
    {
        ITag Tag { get; }
        bool HasMultipleSelectedTags { get; }

        Geometry IconGeometry { get; }
        SolidColorBrush IconBrush { get; }

        IViewModelRequest FocusRequest { get; }
        
        IViewModelRequest BringIntoViewRequest { get; }

        bool CanStartDrag { get; }
        bool SupportsDrag { get; }

        DataObject GetDataObject();

        bool OnKeyDown(KeyEventArgs e);


    }
}
