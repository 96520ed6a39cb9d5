/*
 * Pairs an availability flag with a float relevance. Because the constructor is private, instances
 * come only from the static factories and the shared instances.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace Connecter.ViewModels
{
    internal class TabViewModelStatus
    {
        /// <summary>
        /// Both shared instances are available and sit at the extreme ends of the float range, so
        /// any other finite relevance falls between them.
        /// </summary>
        public static readonly TabViewModelStatus WithMinRelevance = WithRelevance(float.MinValue);
        public static readonly TabViewModelStatus WithMaxRelevance = WithRelevance(float.MaxValue);

        /// <summary>
        /// Unavailable with the lowest relevance. The next instance is also unavailable but takes
        /// the highest relevance.
        /// </summary>
        public static readonly TabViewModelStatus NotAvailabe =
            new TabViewModelStatus(false, float.MinValue);

        public static readonly TabViewModelStatus NotAvailabeWitHighRelevance =
            new TabViewModelStatus(false, float.MaxValue);

        public static TabViewModelStatus NotAvailableWithRelevance(float relevance)
        {
            return new TabViewModelStatus(false, relevance);
        }

        public static TabViewModelStatus WithRelevance(float relevance)
        {
            return new TabViewModelStatus(true, relevance);
        }

        public bool IsAvailable { get; private set; }
        public float Relevance { get; private set; }

        /// <summary>
        /// Both properties have private setters that are assigned only here, so an instance never
        /// changes after it is built.
        /// </summary>
        private TabViewModelStatus(bool isAvailable, float relevance)
        {
            IsAvailable = isAvailable;
            Relevance = relevance;
        }
    }

}
