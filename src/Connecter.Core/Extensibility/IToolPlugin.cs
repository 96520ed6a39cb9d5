using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Extensibility
{
    /// <summary>
    /// A runnable plugin listed under the tools menu; ToolPluginBase is its base class.
    /// </summary>
    public interface IToolPlugin : IRunnablePlugin
    {
    }

    public enum ToolPluginInitResult
    {
        Keep,
        Discard
    }
    /// <summary>
    /// NotAvailable is a separate value from Disabled, and code must not treat the two as the same.
    /// </summary>
    public enum ToolPluginAvailability
    {
        Enabled,
        Disabled,
        NotAvailable,
    }
}
