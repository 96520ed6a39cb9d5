/*
 * Exposes clipboard reads and writes as a MEF-exported IClipboardService, passing each call to the
 * ClipboardService member of a base class built on the injected dispatcher service.
 */
using Connecter.Services;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Windows
{
/// <summary>
/// The Shared creation policy means every importer of IClipboardService in a container gets the
/// same instance.
/// </summary>
[Export(typeof(IClipboardService))]
[PartCreationPolicy(CreationPolicy.Shared)]
public class ClipboardServiceImpl : DispatcherObjectBase<IClipboardService>, IClipboardService
{
	[ImportingConstructor]
	public ClipboardServiceImpl (IDispatcherService dispatcher) : base (dispatcher)
	{
	}

	public string GetText()
	{
		return ClipboardService.GetText ();
	}

	public bool ContainsFilesDropList()
	{
		return ClipboardService.ContainsFilesDropList ();
	}

	public bool CopyStringToClipboard(string value)
	{
		return ClipboardService.CopyStringToClipboard (value);
	}
}
}
