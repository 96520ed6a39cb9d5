/*
 * Adds shortcuts to IFeedbackToolsSuite: one reports whether any tool is open, and the two
 * overloads build a FeedbackTarget for an item or for one version of it before passing it to the
 * suite's own OpenFeedbackAsync.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;
using System.Linq;

namespace Connecter.Components.Feedback
{
	public static class IFeedbackToolsSuiteExtensions
	{
		public static bool HasVisibleTools(this IFeedbackToolsSuite suite)
		{
			// Returns false when Tools is empty.
			return suite.Tools.Any(t => t.IsToolOpened);
		}

		public static Task OpenFeedbackAsync(this IFeedbackToolsSuite suite, IBaseItem item)
		{
			return suite.OpenFeedbackAsync(FeedbackTarget.ForItem(item));
		}
		public static Task OpenFeedbackAsync(this IFeedbackToolsSuite suite, IBaseItem item, IVersionDetails versionDetails, FilePath versionFilePath)
		{
			return suite.OpenFeedbackAsync(FeedbackTarget.ForVersion(item, versionDetails, versionFilePath));
		}
	}
}
