/*
 * Converts ItemsFilterStates to the text ApplyOnChildren=<bool>|<states> and back, delegating the
 * states part to ItemsFilterStateSerializer. Deserialize also accepts text without the prefix; it
 * then reads all of the text as states and leaves the flag false.
 */
using System.Collections.Generic;

namespace Connecter.Model.Repositories
{
    public static class ItemsFilterStatesSerializer
    {
        const char Separator = '|';

        const string ApplyOnChildrenPropertyName = "ApplyOnChildren";

        public static ItemsFilterStates Deserialize(string value)
        {
            var appyOnChildren = false;
            IEnumerable<ItemsFilterState> states = null;

            if (ContainsApplyOnChildrenProperty(value))
            {
                // Starts just past '=' (index 16) and takes 5 characters: "True|..." yields
                // "True|" and trims to "True", while "False|..." yields "False". Substring throws
                // if fewer than 5 characters follow the '='.
                var applyOnChildrenValue = value.Substring(ApplyOnChildrenPropertyName.Length + 1, length: 5).Trim(new [] { Separator });
                // An unparsable value leaves the flag false instead of throwing.
                bool.TryParse(applyOnChildrenValue, out appyOnChildren);

                // Skips the prefix, the value and one character: for "ApplyOnChildren=True|x" it
                // starts at index 20, so statesValue is "|x" and still begins with the separator.
                var statesValue = value.Substring(ApplyOnChildrenPropertyName.Length + applyOnChildrenValue.Length + 1);
                states = ItemsFilterStateSerializer.Deserialize(statesValue);
            }
            else
            {
                states = ItemsFilterStateSerializer.Deserialize(value);
            }

            return new ItemsFilterStates(appyOnChildren, states);            
        }

        public static string Serialize(ItemsFilterStates states)
        {
            // Interpolation writes the bool as True or False, and the separator is always added
            // even when the states part is empty.
            return $"{ApplyOnChildrenPropertyName}={states.ApplyOnChildren}{Separator}{ItemsFilterStateSerializer.Serialize(states.States)}";
        }

        static bool ContainsApplyOnChildrenProperty(string value)
        {
            // Shorter text cannot hold the prefix, and this check keeps Substring from throwing.
            if (value.Length < ApplyOnChildrenPropertyName.Length)
            {
                return false;
            }

            var applyOnChildrenValue = value.Substring(0, ApplyOnChildrenPropertyName.Length);
            // An ordinal, case-sensitive match on the prefix only; the '=' after it is not
            // checked.
            return string.Equals(ApplyOnChildrenPropertyName, applyOnChildrenValue);
        }

    }
}
