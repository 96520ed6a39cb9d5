/*
 * Declares a folder picker that yields a BrowserDialogResult and is set up by title, selected path
 * and a special-folder root.
 */
using System;

namespace Connecter.Services
{
	public interface IFolderBrowserDialog : IDialog<BrowserDialogResult>, IDispatcherObject
	{
		string Title { get; set; }
		string SelectedPath { get; set; }
		Environment.SpecialFolder RootFolder { get; set; }
	}
}
