using Connecter.Composition;
using Connecter.Controls;
using Connecter.Views;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Services
{
    [Export(typeof(ITextInputDialog))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TextInputDialogPresenterService : DispatcherObjectBase<ITextInputDialog>, ITextInputDialog
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        [ImportingConstructor]
        public TextInputDialogPresenterService(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Zeigt einen Dialog mit eingestellten Optionen an.
        /// </summary>
        public TextInputDialogResult ShowDialog(TextInputDialogOptions options)
        {
            // Funktionsvariablen anlegen und Vorgaben zuordnen.
            TextInputDialogResult result = null;
            // Created outside the try block: if construction throws, there is no window to close.
            var dialog = CreateDialog(options);

            // Mit einen try-finally stellen wir sicher, das der Dialog, der ja ein non-MEF-Objekt
            // ist, auch geschlossen wird.
            try
            {
                // Dialog anzeigen und auf benutzereingabe warten.
                dialog.ShowDialog();

                // Aufgrund der Eingabe ein entsprechendes Ergebnis erstellen.
                switch (dialog.UserChoice)
                {
                    // Only OK yields the entered text. Every other choice yields a cancel result.
                    case DialogUserChoice.OK:
                        result = TextInputDialogResult.WithText(dialog.Text);
                        break;
                    default:
                        result = TextInputDialogResult.Canceled();
                        break;
                }
            }
            finally
            {
                // Runs even when reading the choice or building the result throws, so the window
                // is closed on every path.
                dialog.Close();
            }

            return result;
        }

        /// <summary>
        /// Erstellt einen anzuzeigenden Dialog entsprechend einer <see cref="TextInputDialogOptions"/>-Instanz.
        /// </summary>
        /// <param name="options">Optionen des Dialogs.</param>
        /// <returns>Hergestellter Dialog.</returns>
        private TextInputDialog CreateDialog(TextInputDialogOptions options)
        {
            // Mode, selection and validator go through the constructor. Text and caption are set
            // afterwards.
            var dialog = new TextInputDialogView(options.Mode, options.TextSelection, options.InputValidator)
            {
                Owner = EvleVolication.CurrentDCApp.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Text = options.InitialText,
                Caption = options.Caption
            };

            // Button-Captions neu setzen, sofern jeweils belegt.
            if (!options.OKButtonCaption.IsNullOrEmpty())
            {
                // The OK and Cancel captions map onto the view's Yes and No buttons. A null or
                // empty caption keeps the default.
                dialog.YesButtonCaption = options.OKButtonCaption;
            }

            if (!options.CancelButtonCaption.IsNullOrEmpty())
            {
                dialog.NoButtonCaption = options.CancelButtonCaption;
            }

            return dialog;
        }
    }
}
