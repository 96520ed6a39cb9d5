namespace Connecter.Views
{
    /// <summary>
    /// A setting that can be switched on and off. The settings dialog shows it as a checkbox for
    /// <see cref="IsEnabled"/>; a subclass with a Value property also gets a control for that
    /// value.
    /// </summary>
    public abstract class Option
    {
        public bool IsEnabled { get; set; }
    }
}
