/*
 * Defines the fixed set of sync steps as value objects ordered by priority, and maps each one to
 * the step class that runs it. A run starts at SendTags and follows NextStepType through SendItems
 * to SyncFromEvents. None marks both an unknown code and the end of the chain, and it creates no
 * step.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	internal class StepType : sybelio.ValueObject<StepType>, IOrderable
	{
		public static readonly IReadOnlyList<StepType> AllTypes;

		public static readonly StepType None;
		public static readonly StepType SendTags;
		public static readonly StepType SendItems;
		public static readonly StepType SyncFromEvents;

		static StepType()
		{
			None = new StepType("None", "None", StepTypeCode.None, 0);
			SendTags = new StepType("SendTags", "Sync Tags", StepTypeCode.SendTags, 1);
			SendItems = new StepType("SendItems", "Sync Assets", StepTypeCode.SendItems, 2);
			SyncFromEvents = new StepType("SyncFromEvents", "Synchronizing", StepTypeCode.SyncFromEvents, 3);
			// This list must stay in ascending priority order, because NextStepType takes the
			// first entry with a higher priority.
			AllTypes = new[] { None, SendTags, SendItems, SyncFromEvents };
		}

		public static StepType GetFirstStep()
		{
			// None has the lowest priority but is never used as the start.
			return SendTags;
		}

		public static StepType GetTypeByCode(StepTypeCode code)
		{
			StepType type = AllTypes.FirstOrDefault(t => t.Code == code);
			if (type == null)
				return None;

			return type;
		}

		public string Name { get; private set; }
		public string DisplayName { get; private set; }
		public StepTypeCode Code { get; private set; }
		public double OrderingPriority { get; private set; }

		public StepType NextStepType
		{
			get
			{
				// For example, SendTags (1) yields SendItems (2), while SyncFromEvents (3) has no
				// higher entry and yields None.
				StepType type = AllTypes.FirstOrDefault(t => t.OrderingPriority > this.OrderingPriority);
				if (type == null)
					return None;

				return type;
			}
		}

		private StepType(string name, string displayName, StepTypeCode code, double orderingPriority)
		{
			Name = name;
			DisplayName = displayName;
			Code = code;
			OrderingPriority = orderingPriority;
		}

		public IStep CreateStep(WebCatalogsEventDispatcher dispatcher)
		{
			switch (this.Code)
			{
				case StepTypeCode.SendTags:
					return new SendingTagsStep(dispatcher);
				case StepTypeCode.SendItems:
					return new SendingItemsStep(dispatcher);
				case StepTypeCode.SyncFromEvents:
					return new SyncFromEventsStep(dispatcher);
			}
			// None, or any code without a case, produces no step.
			return null;
		}

		protected override bool EqualsCore(StepType other)
		{
			// Equality compares only the code. The hash also mixes in name and priority, which
			// stays consistent because each code has one fixed name and priority.
			return Code == other.Code;
		}

		protected override int GetHashCodeCore()
		{
			unchecked
			{
				int result = Name.GetHashCode();
				result = (result * 397) ^ Code.GetHashCode();
				result = (result * 397) ^ OrderingPriority.GetHashCode();
				return result;
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
