/*
 * Named GroupDescription and ordering values for items-view context-menu commands. The ordering
 * values step by 20, which leaves room for values in between.
 */
namespace Connecter.Model.Items
{
	public	static class ItemsViewContextMenuCommandsGroups
	{
		public	static	GroupDescription	Main	=	new GroupDescription(1, 20);
		public	static	GroupDescription	Additional	=	new GroupDescription(2, 40);
	}

	public	static	class	ItemsViewContextMenuCommandsOrdering
	{
		public	static	double	OpenRepositoryInExplorer	=	20;
		public	static	double	CopyRepositoryPath	=	40;
		public static double PasteFiles = 60;
	}

}
