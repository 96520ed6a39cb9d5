/*
 * Holds one tag's setting for showing files in subtags as two flags, IsEnabled and
 * ApplyOnChildren, and limits it to their four combinations. Each change method returns one of the
 * shared static instances and leaves the current one untouched. The tag helpers read these values
 * in two places: an ancestor passes its setting down only when ApplyOnChildren is set, and a tag
 * inherits only while it holds Default.
 */
using sybelio;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// The constructor is private, so these four static instances are the only values. That lets ==
    /// against them work even by reference, as in GetShowFilesInSubtagsDataToUseWhenSupplying.
    /// </summary>
    public class ShowFilesInSubtagsData : ValueObject<ShowFilesInSubtagsData>
    {
        //CONSTANTS

        public static ShowFilesInSubtagsData Default = new ShowFilesInSubtagsData(isEnabled: true, applyOnChildren: false);
        public static ShowFilesInSubtagsData Disabled = new ShowFilesInSubtagsData(isEnabled: false, applyOnChildren: false);
        /// <summary>
        /// Ancestor lookup stops at the first instance with ApplyOnChildren, so this one makes a
        /// disabled state reach descendants that still hold Default.
        /// </summary>
        public static ShowFilesInSubtagsData DisabledWithApplyOnChildren = new ShowFilesInSubtagsData(isEnabled: false, applyOnChildren: true);
        public static ShowFilesInSubtagsData EnabledWithApplyOnChildren = new ShowFilesInSubtagsData(isEnabled: true, applyOnChildren: true);

        //PROPERTIES

        public bool IsEnabled { get; private set; }
        /// <summary>
        /// Read on ancestors when looking up an inherited setting; it has no effect on the tag's
        /// own use of the value.
        /// </summary>
        public bool ApplyOnChildren { get; private set; }

        //CONSTRUCTORS

        private ShowFilesInSubtagsData(bool isEnabled, bool applyOnChildren)
        {
            IsEnabled = isEnabled;
            ApplyOnChildren = applyOnChildren;
        }

        //METHODS

        public ShowFilesInSubtagsData Disable()
        {
            // Both branches give the same result: IsEnabled becomes false and ApplyOnChildren is
            // kept.
            if (IsEnabled)
            {
                if (ApplyOnChildren)
                    return DisabledWithApplyOnChildren;
                else
                    return Disabled;
            }
            else
            {
                if (ApplyOnChildren)
                    return DisabledWithApplyOnChildren;
                else
                    return Disabled;
            }
        }

        /// <summary>
        /// Clears ApplyOnChildren and keeps IsEnabled. An enabled value becomes Default and a
        /// disabled one becomes Disabled; the inner branches return the same thing either way.
        /// </summary>
        public ShowFilesInSubtagsData DisableApplyOnChildren()
        {
            if (IsEnabled)
            {
                if (ApplyOnChildren)
                    return Default;
                else
                    return Default;
            }
            else
            {
                if (ApplyOnChildren)
                    return Disabled;
                else
                    return Disabled;
            }
        }

        /// <summary>
        /// Flips IsEnabled and keeps ApplyOnChildren.
        /// </summary>
        public ShowFilesInSubtagsData ToggleIsEnabled()
        {
            if (IsEnabled)
            {
                if (ApplyOnChildren)
                    return DisabledWithApplyOnChildren;
                else
                    return Disabled;
            }
            else
            {
                if (ApplyOnChildren)
                    return EnabledWithApplyOnChildren;
                else
                    return Default;
            }
        }

        /// <summary>
        /// Flips ApplyOnChildren and keeps IsEnabled.
        /// </summary>
        public ShowFilesInSubtagsData ToggleApplyOnChildren()
        {
            // Example: Default gives EnabledWithApplyOnChildren, and toggling that again gives
            // Default back.
            if (IsEnabled)
            {
                if (ApplyOnChildren)
                    return Default;
                else
                    return EnabledWithApplyOnChildren;
            }
            else
            {
                if (ApplyOnChildren)
                    return Disabled;
                else
                    return DisabledWithApplyOnChildren;
            }
        }

        //EQUALS

        protected override bool EqualsCore(ShowFilesInSubtagsData other)
        {
            // Only the two flags are compared, so any two values with the same flags are equal.
            return IsEnabled == other.IsEnabled && ApplyOnChildren == other.ApplyOnChildren;
        }

        protected override int GetHashCodeCore()
        {
            unchecked
            {
                int result = IsEnabled.GetHashCode();
                // Bools hash to 1 or 0, giving four distinct codes: Default 397,
                // EnabledWithApplyOnChildren 396, DisabledWithApplyOnChildren 1, Disabled 0.
                result = (result * 397) ^ ApplyOnChildren.GetHashCode();
                return result;
            }
        }
    }
}
