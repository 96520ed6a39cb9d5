/*
 * Pairs a key combination with the way it should be handled. Both values are set once, in the
 * constructor.
 */
namespace Connecter.Model.Items
{
	public	class ItemsContextMenuCommandShortcutConfiguration
	{
		/// <summary>
		/// Gives the same result as the command base classes build from plain KeyCombination
		/// arguments. WithGlobalHandling selects HandleGlobalShortcuts instead.
		/// </summary>
		public static ItemsContextMenuCommandShortcutConfiguration WithNormalHandling(KeyCombination shortcut)
		{
			return new ItemsContextMenuCommandShortcutConfiguration(shortcut, ItemsContextMenuCommandShortcutHandling.Normal);
		}

		public static ItemsContextMenuCommandShortcutConfiguration WithGlobalHandling(KeyCombination shortcut)
		{
			return new ItemsContextMenuCommandShortcutConfiguration(shortcut, ItemsContextMenuCommandShortcutHandling.HandleGlobalShortcuts);
		}

		public KeyCombination Shortcut { get; private set; }

		public ItemsContextMenuCommandShortcutHandling ShortcutHandling { get; private set; }

		/// <summary>
		/// No checks are made; both arguments are stored as given.
		/// </summary>
		public ItemsContextMenuCommandShortcutConfiguration(KeyCombination shortcut, ItemsContextMenuCommandShortcutHandling shortcutsHandling)
		{
			Shortcut = shortcut;
			ShortcutHandling = shortcutsHandling;
		}
	}
}
