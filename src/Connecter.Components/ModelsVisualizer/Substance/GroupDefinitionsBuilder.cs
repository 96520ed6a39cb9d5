using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	/// <summary>
	/// Hands out one parameter group per group name while the inputs of a material are mapped:
	/// the first request for a name makes its group, later requests get the same one. Ordering
	/// priorities for new groups rise from the starting value.
	/// </summary>
	internal class GroupDefinitionsBuilder
	{
		private readonly Dictionary<string, GroupDescription> mGroups = new Dictionary<string, GroupDescription>();
		private double mOrderingPriority;

		public GroupDefinitionsBuilder(double orderingPriority)
		{
			mOrderingPriority = orderingPriority;
		}

		/// <summary>
		/// Starting at 1 gives 2, 3, 4... on successive calls.
		/// </summary>
		public double IncrementOrderingPriority()
		{
			return ++mOrderingPriority;
		}

		/// <summary>
		/// The priority and collapse options count only when the group is made; a name seen before
		/// keeps the group made for it.
		/// </summary>
		public GroupDescription GetOrCreate(string groupName, double orderingPriority, GroupCollapseOptions collapseOptions)
		{
			GroupDescription group;
			if (!mGroups.TryGetValue(groupName, out group))
			{
				group = new GroupDescription(groupName, orderingPriority, collapseOptions);
				mGroups.Add(groupName, group);
			}
			return group;
		}
	}
}
