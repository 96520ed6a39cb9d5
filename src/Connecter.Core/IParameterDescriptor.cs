/*
 * Describes how a parameter is presented: icon ID, labels, separator, required flag, UI mode,
 * range and display modifier, plus its ordering priority.
 */
namespace Connecter
{
    public interface IParameterDescriptor : IOrderable
    {
        string IconID { get; }
        string DisplayName { get; }
        string WatermarkText { get; }
        bool ShowSeparator { get; }
        bool IsRequired { get; }
        ParamUIMode UIMode { get; }
        ParamRange ParamRange { get; }
        object ValueDisplayModifier { get; }
    }
}
