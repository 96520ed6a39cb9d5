using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer
{
	/// <summary>
	/// An enum whose values are known only at run time, such as the presets a substance file
	/// names. Values keep the order they are added in.
	/// </summary>
	public class CustomEnumType : ICustomEnumType
	{
		private readonly List<ICustomEnumValue> mValues = new List<ICustomEnumValue>();

		public IEnumerable<ICustomEnumValue> Values
		{
			get { return mValues; }
		}

		public void AddValue(ICustomEnumValue value)
		{
			mValues.Add(value);
		}

		public void AddValues(IEnumerable<ICustomEnumValue> values)
		{
			mValues.AddRange(values);
		}
	}
}
