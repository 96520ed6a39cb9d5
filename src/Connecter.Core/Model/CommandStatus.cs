namespace Connecter.Model
{
    /// <summary>
    /// A command's display title and availability; built through Enabled, Disabled or the shared
    /// NotAvailable instance, or directly (enabled unless told otherwise).
    /// </summary>
    public sealed class CommandStatus
    {
        public static CommandStatus Enabled(string title)
        {
            return new CommandStatus(title, CommandAvailability.Enabled);
        }

        public static CommandStatus Disabled(string title)
        {
            return new CommandStatus(title, CommandAvailability.Disabled);
        }

        public static readonly CommandStatus NotAvailable = new CommandStatus(string.Empty, CommandAvailability.NotAvailable);

        public string Title { get; private set; }

        public CommandAvailability Availability { get; private set; }

        public CommandStatus(string title, CommandAvailability availability = CommandAvailability.Enabled)
        {
            Title = title;
            Availability = availability;
        }
    }

    /// <summary>
    /// The status of a checkable command: title, availability and whether it is checked.
    /// </summary>
    public sealed class CheckableCommandStatus
    {
        public static CheckableCommandStatus Enabled(string title, bool isChecked)
        {
            return new CheckableCommandStatus(title, CommandAvailability.Enabled, isChecked);
        }

        public static CheckableCommandStatus Disabled(string title, bool isChecked)
        {
            return new CheckableCommandStatus(title, CommandAvailability.Disabled, isChecked);
        }

        public static readonly CheckableCommandStatus NotAvailable = new CheckableCommandStatus(string.Empty, CommandAvailability.NotAvailable, false);

        public string Title { get; private set; }

        public CommandAvailability Availability { get; private set; }

        public bool IsChecked { get; private set; }

        public CheckableCommandStatus(string title, CommandAvailability availability, bool isChecked)
        {
            Title = title;
            Availability = availability;
            IsChecked = isChecked;
        }
    }
}
