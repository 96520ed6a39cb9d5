/*
 * Wraps a Substance input's enum choices as a custom enum type for the parameter system. Wrappers
 * are matched to input enum values by their underlying Value rather than by reference.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	internal class SBSEnumType : ICustomEnumType
	{
		public static SBSEnumTypeValue CreateForInput(SBSMaterialInputMetadata input)
		{
			SBSEnumType type = new SBSEnumType();
			// Deferred Select, so each enumeration of Values creates new wrapper objects, and
			// lookups must compare with IsWapperFor instead of reference equality.
			type.Values = input.EnumValues.Select(i => new SBSEnumTypeValue(type, i));

			SBSMaterialInputEnumValue currentValue = input.EnumValue;

			// Returns null when the input's current value is not among its listed enum values.
			return type.Values.FirstOrDefault(v => v.IsWapperFor(currentValue));
		}

		IEnumerable<ICustomEnumValue> ICustomEnumType.Values => Values;
		public IEnumerable<SBSEnumTypeValue> Values { get; private set; }

		private SBSEnumType()
		{
		}

		public SBSEnumTypeValue FindValueFor(SBSMaterialInputEnumValue value)
		{
			return Values.FirstOrDefault(v => v.IsWapperFor(value));
		}
	}

	internal class SBSEnumTypeValue : ICustomEnumValue
	{
		public SBSEnumType EnumType { get; private set; }
		/// <summary>
		/// The label doubles as the ID, so labels identify values in the generic enum interface.
		/// </summary>
		string ICustomEnumValue.ID => this.DisplayName;
		ICustomEnumType ICustomEnumValue.EnumType => EnumType;
		public string DisplayName => this.InputEnumValue.Label;
		public SBSMaterialInputEnumValue InputEnumValue { get; private set; }

		public SBSEnumTypeValue(SBSEnumType enumType, SBSMaterialInputEnumValue inputEnumValue)
		{
			EnumType = enumType;
			InputEnumValue = inputEnumValue;
		}

		public bool IsWapperFor(SBSMaterialInputEnumValue value)
		{
			return this.InputEnumValue.Value == value.Value;
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
