/*
 * Shows a modal message dialog built from MessageDialogOptions and returns the user's choice,
 * optionally closing it by itself after a set duration. CreateDialog copies the options onto a
 * MessageDialogView owned by the main window, using GetHorizontalAlignment for the flag position.
 * ShowDialog starts the delay before it blocks on the modal dialog. The delay callback and the
 * code after the modal call share two flags, so only one of them decides the result. A dialog
 * closed by the timeout yields None.
 */
using Connecter.Composition;
using Connecter.Views;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using MessageDialog = Connecter.Views.MessageDialogView;

namespace Connecter.Services
{
    /// <summary>
    /// Shared creation policy means the container hands the same presenter instance to every
    /// importer.
    /// </summary>
    [ExportService(ServiceType.Runtime, typeof(IMessageDialog))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageDialogPresenter : DispatcherObjectBase<IMessageDialog>, IMessageDialog
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        [ImportingConstructor]
        public MessageDialogPresenter(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Zeigt einen Dialog an.
        /// </summary>
        public MessageDialogResult ShowDialog(MessageDialogOptions options)
        {
            var dialog = CreateDialog(options);
            // None stays the result whenever the timeout closes the dialog.
            var result = MessageDialogResult.None;
            // These flags are captured by the delay callback. A Duration of Zero or MaxValue
            // starts no timer, so the dialog waits for the user.
            var durationElapsed = false;
            var closedByUser = false;

            // Abbruch bei Zeitablauf?
            if (options.Duration != TimeSpan.Zero && options.Duration != TimeSpan.MaxValue)
            {
                // Warten bis Zeitpunktablauf und Dialog schließen, wenn Benutzer nicht schon selber
                // hat.
                Task.Delay(options.Duration).CaptureContext().WhenDone(() =>
                {
                    // The delay may run out after the user has already closed the dialog, and then
                    // there is nothing left to close.
                    if (closedByUser)
                    {
                        return;
                    }

                    // This is set before Close, so the code after the modal call skips reading a
                    // result and returns None.
                    durationElapsed = true;
                    dialog.Close();
                });
            }

            // Dialog anzeigen und auf schließen (durch Benutzeraktion) warten.
            var dialogResult = dialog.ShowDialog();

            // Ergebnis holen wenn Dialog durch Benutzer 
            if (!durationElapsed)
            {
                // Marks the dialog as closed by the user, so a delay that is still pending does
                // not close it again.
                closedByUser = true;

                // Only an explicit false from the dialog means cancel. For example, a dialog
                // result of true or null falls through to dialog.Result.
                if ((dialogResult.HasValue) && (dialogResult.Value == false))
                {
                    // Cancel war eine noch aktive Variante (welcher Buttons das im Dialog
                    // waren ist nicht wichtig).
                    result = MessageDialogResult.Cancel;
                }
                else
                {
                    // Cancel nicht möglich
                    result = dialog.Result;
                }

                dialog.Close();
            }
            return result;
        }

        /// <summary>
        /// Erzeugt den anzuzeigenden Dialog.
        /// </summary>
        /// <param name="options">Zu verwendende Optionen.</param>
        /// <returns>Verwendeter Dialog.</returns>
        private MessageDialog CreateDialog(MessageDialogOptions options)
        {
            // The dialog is centred over the application's main window.
            var dialog = new MessageDialog
            {
                Owner = EvleVolication.CurrentDCApp.MainWindow,
                Message = options.Message,
                MessageType = options.MessageType,
                CustomIconID = (string)options.CustomIconID,
                UseCustomIcon = options.CustomIconID.IsNotNullOrNone(),
                Options = options.ButtonOptions,
                EscapeButtonTarget = options.EscapeButtonTarget,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Button- oder Oberflächenbesonderheiten setzen.
            if (options.FlagOptions != null)
            {
                // Flag settings are applied only when FlagOptions is given, and the flag starts at
                // its default value.
                dialog.FlagOptions = options.FlagOptions;
                dialog.Flag = options.FlagOptions.DefaultValue;
                dialog.FlagAlignment = GetHorizontalAlignment(options.FlagOptions.Alignment);
            }

            // A caption replaces the dialog's own button text only when it is non-empty, and the
            // same applies to the next two captions.
            if (!options.YesButtonCaption.IsNullOrEmpty())
            {
                dialog.YesButtonCaption = options.YesButtonCaption;
            }

            if (!options.NoButtonCaption.IsNullOrEmpty())
            {
                dialog.NoButtonCaption = options.NoButtonCaption;
            }

            if (!options.CancelButtonCaption.IsNullOrEmpty())
            {
                dialog.CancelButtonCaption = options.CancelButtonCaption;
            }

            return dialog;
        }


        /// <summary>
        /// Ermittelt die entsprechende Horizontale Ausrichtung für <see cref="UIControlHorizontalAlignment"/>.
        /// </summary>
        private static HorizontalAlignment GetHorizontalAlignment(UIControlHorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case UIControlHorizontalAlignment.Left:
                    return HorizontalAlignment.Left;

                case UIControlHorizontalAlignment.Right:
                    return HorizontalAlignment.Right;
            }

            // Any alignment other than Left or Right, including values not listed, maps to Center.
            return HorizontalAlignment.Center;
        }
    }
}
