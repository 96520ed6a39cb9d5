/*
 * Extension helpers that unwrap a context's ItemSupplyResult entries into IBaseItem values. They
 * also store or read a context-menu client object in AdditionalData under the fixed key
 * "ContextMenuClient".
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public	static  class ItemsContextMenuCommandContextExtensions
	{
		/// <summary>
		/// The Get variants copy the results into an array once. The Enumerate variants are lazy
		/// and re-read SelectedItems each time they are enumerated.
		/// </summary>
		public static IEnumerable<IBaseItem> GetSelectedItems(this ItemsContextMenuCommandContext ctx)
		{
			return ctx.EnumerateSelectedItems().ToArray();
		}

		public static IEnumerable<IBaseItem> GetAllNonMissingItems(this ItemsContextMenuCommandContext ctx)
		{
			return ctx.EnumerateAllNonMissingItems().ToArray();
		}

		public static IEnumerable<IBaseItem> EnumerateSelectedItems(this ItemsContextMenuCommandContext ctx)
		{
			return ctx.SelectedItems.Select(r => r.Result);
		}

		public static IEnumerable<IBaseItem> EnumerateAllNonMissingItems(this ItemsContextMenuCommandContext ctx)
		{
			// Keeps only unwrapped items whose IsFileMissingInFS is false.
			return ctx.SelectedItems.Select(r => r.Result).Where(r => !r.IsFileMissingInFS);
		}

		public static void SetClient(this ItemsContextMenuCommandContext ctx, object client)
		{
			ctx.AdditionalData.Add("ContextMenuClient", client, true);
		}

		/// <summary>
		/// Reads the same key that SetClient writes, so it only finds a value stored under
		/// "ContextMenuClient".
		/// </summary>
		public static void OnClient(this ItemsContextMenuCommandContext ctx, System.Action<object> action, System.Action onNotFound = null)
		{
			ctx.AdditionalData.OnValue("ContextMenuClient", action, onNotFound);
		}
	}
}
