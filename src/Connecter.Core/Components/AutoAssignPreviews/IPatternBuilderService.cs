/*
 * Builds patterns from files paired with their images and returns a result.
 */
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
    public interface IPatternBuilderService
    {
		PatternBuilderServiceResult Build(IEnumerable<FileWithImagesPair> fileWithImagesPairs);
    }
}
