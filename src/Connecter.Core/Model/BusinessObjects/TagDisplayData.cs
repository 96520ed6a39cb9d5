/*
 * Immutable value object bundling an optional TagColor and an optional TagIcon, compared by value.
 */
using System;
using sybelio;

namespace Connecter.Model.BusinessObjects
{
    public class TagDisplayData : ValueObject<TagDisplayData>
    {
        public TagColor Color { get; private set; }
        public TagIcon Icon { get; private set; }

        public TagDisplayData(TagColor color, TagIcon icon)
        {
            Color = color;
            Icon = icon;
        }

        //EQUALS

        protected override bool EqualsCore(TagDisplayData other)
        {
            // Two null colors match, while a null and a non-null color never do. Non-null colors
            // compare through TagColor equality, and icons follow the same rule.
            if (Color != null)
            {
                if (!Color.Equals(other.Color))
                    return false;
            }
            else
            {
                if (other.Color != null)
                    return false;
            }

            if (Icon != null)
            {
                if (!Icon.Equals(other.Icon))
                    return false;
            }
            else
            {
                if (other.Icon != null)
                    return false;
            }

            return true;
        }

        protected override int GetHashCodeCore()
        {
            unchecked
            {
                // A null member contributes 0, so data with neither color nor icon hashes to 0,
                // and equal instances hash alike.
                int result = Color == null ? 0 : Color.GetHashCode();
                result = (result * 397) ^ (Icon == null ? 0 : Icon.GetHashCode());
                return result;
            }
        }
    }
}
