/*
 * Wraps three clipboard operations as lambdas handed to SendWorkAsync at Normal dispatcher
 * priority, and returns the task that carries each result.
 */
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter
{
	public static class IClipboardServiceExtensions
	{
		public static Task<string> GetTextAsync(this IClipboardService service)
		{
			return service.SendWorkAsync(s => s.GetText(), DispatcherPriority.Normal);
		}

		public static Task<bool> ContainsFilesDropListAsync(this IClipboardService service)
		{
			return service.SendWorkAsync(s => s.ContainsFilesDropList(), DispatcherPriority.Normal);
		}

		public static Task<bool> CopyStringToClipboardAsync(this IClipboardService service, string value)
		{
			// The lambda captures value and reads it when the work runs.
			return service.SendWorkAsync(s => s.CopyStringToClipboard(value), DispatcherPriority.Normal);
		}
	}
}
