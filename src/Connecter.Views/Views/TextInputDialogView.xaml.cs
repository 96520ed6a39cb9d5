/*
 * Gives the TextInputDialog base its XAML content; mode, selection range and validator go straight
 * to the base constructor, which runs before InitializeComponent.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using Connecter.Controls;
using Connecter.Services;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for TextInputDialogView.xaml
    /// </summary>
    public partial class TextInputDialogView : TextInputDialog
    {
        public TextInputDialogView(TextInputMode mode, TextSelectionRange selectionRange, ITextValidator textValidator)
            : 
            base(mode, selectionRange, textValidator)

        {
            InitializeComponent();
        }
    }
}
