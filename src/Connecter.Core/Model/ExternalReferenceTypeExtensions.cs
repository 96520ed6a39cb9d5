/*
 * Only Other and ExternalLink count as proxies; every other value, including an integer cast to
 * the enum, reaches default and returns false.
 */
namespace Connecter.Model
{
    public static class ExternalReferenceTypeExtensions
    {
        #region Public Methods

        public static bool IsClassifiedAsProxy(this ExternalReferenceType type)
        {
            switch (type)
            {
                case ExternalReferenceType.Other:
                case ExternalReferenceType.ExternalLink:
                    return true;
                default:
                    return false;
            }
        }

        #endregion Public Methods
    }
}
