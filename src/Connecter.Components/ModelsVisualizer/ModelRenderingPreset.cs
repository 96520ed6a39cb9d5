/*
 * A named rendering preset that can serve as a custom enum value, with Name doubling as its ID and
 * display name. Equality and hashing use Name alone, so two presets with the same name but
 * different EnumType compare equal.
 */
using System;
using sybelio;

namespace Connecter.Components.ModelsVisualizer;

public class ModelRenderingPreset : ValueObject<ModelRenderingPreset>, ICustomEnumValue
{
	private const string DefaultPresetName = "Default";

	public static ModelRenderingPreset Default(ICustomEnumType enumType)
		=> new ModelRenderingPreset(enumType, DefaultPresetName);

	string ICustomEnumValue.ID => Name;

	public string Name { get; private set; }

	public ICustomEnumType EnumType { get; private set; }
	

	public string DisplayName => Name;

	/// <summary>
	/// Ordinal, case-sensitive comparison: a preset named "default" is not the default one.
	/// </summary>
	public bool IsDefault => string.Equals(Name, DefaultPresetName);

	public ModelRenderingPreset(ICustomEnumType enumType, string name)
	{
		EnumType = enumType;
		Name = name;
	}

	public override string ToString()
	{
		return Name;
	}

	/// <summary>
	/// EnumType is deliberately left out, so only the name decides equality.
	/// </summary>
	protected override bool EqualsCore(ModelRenderingPreset other)
	{
		return string.Equals(Name, other.Name);
	}

	protected override int GetHashCodeCore()
	{
		return Name.GetHashCode();
	}
}

public static class ModelRenderingPresetExtensions
{
	/// <summary>
	/// As an extension method it can be called on a null reference without throwing.
	/// </summary>
	public static bool IsNull(this ModelRenderingPreset preset)
		=> preset == null;
	
	public static bool IsNotNull(this ModelRenderingPreset preset)
		=> preset != null;
}
