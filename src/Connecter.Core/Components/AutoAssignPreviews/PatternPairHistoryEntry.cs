/*
 * History entry that holds a file-with-images pair under a name, which raises change notification
 * when it changes.
 */
using sybelio.ComponentModel;

namespace Connecter.Components.AutoAssignPreviews
{
	public class PatternPairHistoryEntry : NotifyingPropertyChangeObject
	{
		private string mName;

		public string Name
		{
			get { return mName; }
			set
			{
				if (mName == value)
					return;

				mName = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		public FileWithImagesPair FilenameWithImagesPair { get; set; }

		/// <summary>
		/// Names the entry from an index; 3 gives "Pattern 3".
		/// </summary>
		public void UpdateName(int index)
		{
			Name = $"{@"Pattern"} {index}";
		}

		public bool IsEmpty()
		{
			// Empty when the pair is null or itself empty. A new entry starts with a blank pair,
			// so it is empty.
			return FilenameWithImagesPair == null || FilenameWithImagesPair.IsEmpty;
		}

		public bool IsNotEmpty()
		{
			return !IsEmpty();
		}

		public PatternPairHistoryEntry()
		{
			FilenameWithImagesPair = new FileWithImagesPair();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
