/*
 * Attaches to a TextBox and passes each preview key press, with its event args, to
 * TextConfirmationWithKeyFunction.Execute, which decides what the key does. The handler is added
 * in OnAttached and removed in OnDetaching, so it lives only as long as one attachment.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Connecter.Controls;

namespace Connecter.Interactivity
{
    class TextBoxConfirmEditBehavior : Behavior <TextBox>
    {
        protected TextBox TextBox { get { return AssociatedObject; } }

        protected override void OnAttached()
        {
            base.OnAttached();
            TextBox.PreviewKeyDown += OnPreviewKeyDownEventHandler;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TextBox.PreviewKeyDown -= OnPreviewKeyDownEventHandler;
        }

        void OnPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            TextConfirmationWithKeyFunction.Execute(TextBox, e);
        }
    }
}
