/*
 * The three states a feature's UI can show: active, empty or disabled.
 */
namespace Connecter.ViewModels
{
    public enum FeatureUIState
    {
        Active,
        Empty,
        Disabled
    }
}
