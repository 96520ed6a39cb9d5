/*
 * Converts ItemsFilterStates to and from text of the form ApplyOnChildren=<bool>|<states>, passing
 * the states part to ItemsFilterStateSerializer. Text without the prefix is read as states only,
 * with ApplyOnChildren false.
 */
using System;
using System.Linq;

using Connecter.Model.Repositories;

namespace Connecter.Model.Repositories
{
    public static class ItemsFilterStatesSerializer
    {
        #region Constants

        const char   Separator                    = '|';
        const string ApplyOnChildrenPropertyName  = "ApplyOnChildren";

        #endregion Constants
        /**************************************************************************************************/

        #region Methods

        public static ItemsFilterStates Deserialize(string value)
        {
            var applyOnChildren = false;
            var states          = Enumerable.Empty<ItemsFilterState>();

            if (ContainsApplyOnChildrenProperty(value))
            {
                // Tracing "ApplyOnChildren=True|s": the 5 characters after '=' are "True|",
                // trimmed to "True". The remainder passed on then starts at index 20, the
                // separator itself, and "False" gives index 21, also the separator. The input
                // needs at least 21 characters, which Serialize always produces.
                var t = value.Substring(ApplyOnChildrenPropertyName.Length + 1, 5).Trim(Separator);

                // An unparsable flag leaves applyOnChildren false.
                Boolean.TryParse(t, out applyOnChildren);

                var filterStateSerializedValue = value.Substring(ApplyOnChildrenPropertyName.Length + t.Length + 1);

                states = ItemsFilterStateSerializer.Deserialize(filterStateSerializedValue);
            }
            else
            {
                states = ItemsFilterStateSerializer.Deserialize(value);
            }

            return new ItemsFilterStates(applyOnChildren, 
                                         states);
        }

        public static string Serialize(ItemsFilterStates states)
        {
            return $@"{ApplyOnChildrenPropertyName}={states.ApplyOnChildren}{Separator}{ItemsFilterStateSerializer.Serialize(states.States)}";
        }

        /// <summary>
        /// Case-sensitive comparison of the first 15 characters with the property name.
        /// </summary>
        static Boolean ContainsApplyOnChildrenProperty(string value)
        {
            if (value.Length < ApplyOnChildrenPropertyName.Length)
                return false;

            var t = value.Substring(0, ApplyOnChildrenPropertyName.Length);

            return ApplyOnChildrenPropertyName.Equals(t);
        }

        #endregion Methods
    }
}
