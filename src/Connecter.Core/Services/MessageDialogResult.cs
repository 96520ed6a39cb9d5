/*
 * Value object for a message dialog's outcome: the chosen button plus a flag bit, with shared
 * instances for each plain choice whose flag is false.
 */
using sybelio;

namespace Connecter.Services
{
    public class MessageDialogResult
        : ValueObject<MessageDialogResult>
    {
        public static readonly MessageDialogResult None = new MessageDialogResult(MessageDialogUserChoice.None);

        public static readonly MessageDialogResult Yes = new MessageDialogResult(MessageDialogUserChoice.Yes);

        public static readonly MessageDialogResult No = new MessageDialogResult(MessageDialogUserChoice.No);

        public static readonly MessageDialogResult Cancel = new MessageDialogResult(MessageDialogUserChoice.Cancel);

        public MessageDialogUserChoice UserChoice { get; private set; }

        public bool Flag { get; private set; }

        public MessageDialogResult(MessageDialogUserChoice userChoice, bool flag = false)
        {
            this.UserChoice = userChoice;
            this.Flag = flag;
        }

        /// <summary>
        /// Equality and hashing look only at UserChoice. For example, new
        /// MessageDialogResult(MessageDialogUserChoice.Yes, true) equals MessageDialogResult.Yes,
        /// so compare Flag separately when it matters.
        /// </summary>
        protected override bool EqualsCore(MessageDialogResult other)
        {
            return this.UserChoice == other.UserChoice;
        }

        protected override int GetHashCodeCore()
        {
            return this.UserChoice.GetHashCode();
        }
    }
}
