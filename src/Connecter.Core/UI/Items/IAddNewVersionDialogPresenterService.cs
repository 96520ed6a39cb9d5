/*
 * Defines navigation flags, dialog modes and a presenter whose Show returns the user's
 * DialogUserChoice.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;

namespace Connecter.UI.Items
{
	/// <summary>
	/// Because this is a flags enum, values combine bitwise: None is 0, and
	/// DontAllowVersionHistoryNavigation is 1.
	/// </summary>
	[Flags]
	public enum AddNewVersionDialogNavigationOptions
	{
		None = 0,
		DontAllowVersionHistoryNavigation = 1 << 0,
	}

	public enum AddNewVersionDialogMode
	{
		AddNewVersion,
		AddNewVariant,
		RollbackToVersion,
	}

	public interface IAddNewVersionDialogPresenterService
		: IDispatcherObject<IAddNewVersionDialogPresenterService>, IDialogPresenterService
	{
		DialogUserChoice Show(AddNewVersionDialogOptions options);
	}
}
