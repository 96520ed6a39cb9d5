using System;

namespace Connecter.Teamwork
{
    internal static class GuidExtensions
    {
        /// <summary>
        /// A Guid holds no value when it is Guid.Empty (a Guid cannot be null).
        /// </summary>
        public static bool IsNullOrEmpty(this Guid guid)
        {
            return guid == Guid.Empty;
        }
    }
}
