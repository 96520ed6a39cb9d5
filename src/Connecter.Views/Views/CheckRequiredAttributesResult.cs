/*
 * Holds the display names of required attributes that still lack a value, and reports whether
 * there are any.
 */
using Connecter.Common;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Presentation.WPF;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Views
{
    public class CheckRequiredAttributesResult
    {
        /// <summary>
        /// Returns an empty result, so HasRequiredAttributesWithoutValues is false.
        /// </summary>
        public static CheckRequiredAttributesResult NoRequiredAttributes() => new CheckRequiredAttributesResult(Enumerable.Empty<string>());

        public CheckRequiredAttributesResult(IEnumerable<string> attributeDisplayNames)
        {
            AttributeDisplayNames = attributeDisplayNames;
        }

        /// <summary>
        /// Any() enumerates the stored sequence on each read, so a lazily built sequence is
        /// evaluated again every time.
        /// </summary>
        public bool HasRequiredAttributesWithoutValues => AttributeDisplayNames.Any();

        public IEnumerable<string> AttributeDisplayNames { get; private set; }
    }
}
