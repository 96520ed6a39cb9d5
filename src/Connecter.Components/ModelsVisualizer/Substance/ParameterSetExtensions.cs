/*
 * Helpers for the "Channels" group of a parameter set, whose descriptors are read as boolean
 * switches.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    static class ParameterSetExtensions
    {
        public static bool IsChannelsGroup(this GroupDescription group)
        {
            return StringMatcher.ExactMatchNoCase(group.DisplayName, "Channels");
        }

        public static bool IsInChannelsGroup(this ParameterDescriptor descriptor)
        {
            return IsChannelsGroup(descriptor.Group);
        }

        public static string GetOutputTypeNameFromDisplayName(this ParameterDescriptor descriptor)
        {
            // Lower-cases the name and strips its spaces, so "Base Color" becomes "basecolor".
            return descriptor.DisplayName.ToLower().Replace(" ", string.Empty);
        }

        public static IEnumerable<ParameterDescriptor> EnumerateActiveChannelsDescriptors(this IParameterSet parameterSet)
        {
            // Reads each channel descriptor's value as a bool and keeps only those that are true.
            // The query is deferred, so values are read when it is enumerated.
            return parameterSet.Descriptors.Where(d => d.IsInChannelsGroup() && parameterSet.GetValue<bool>(d));
        }
    }
}
