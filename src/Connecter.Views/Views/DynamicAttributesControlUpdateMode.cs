/*
 * Selects between deferred updates and updating on every change.
 */
namespace Connecter.Views
{
  public enum DynamicAttributesControlUpdateMode
  {
    Deferred,
    UpdateOnChange,
  }
}
