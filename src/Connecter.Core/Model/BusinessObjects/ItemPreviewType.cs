/*
 * Names where a preview comes from; None is the default zero value.
 */
namespace Connecter.Model.BusinessObjects
{
    public enum ItemPreviewType
    {
        None,
        Custom,
        Native
    }
}
