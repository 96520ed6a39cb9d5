/*
 * Moves values between Substance material inputs and a generic parameter set. Inputs become typed,
 * grouped parameter descriptors through MapInputsToParametersAction, while CreateInputs and
 * UpdateParams copy values in either direction between existing inputs and parameters. Enum values
 * travel wrapped as SBSEnumTypeValue, and errors are either collected per input or turned into
 * skipped entries instead of stopping the whole batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	internal static class SBSARParamMapper
	{
		public static bool ContainsParametersForAnyInput(IParameterSet parameterSet, IEnumerable<SBSMaterialInputMetadata> inputs)
		{
			// Matching is by the input ID rendered as a string against descriptor Name. An empty
			// input sequence gives false.
			HashSet<string> ids = inputs.Select(i => i.ID.ToString()).ToHashSet();
			return parameterSet.Descriptors.Any(d => ids.Contains(d.Name));
		}

		/// <summary>
		/// Maps every input of the material and returns one error per input that threw.
		/// </summary>
		public static IEnumerable<ParameterMapError> MapInputsToParameters(SBSMaterialMetadata material, ParameterSet parameterSet)
		{
			MapInputsToParametersAction action = new MapInputsToParametersAction(material, parameterSet);
			return action.Execute();
		}

		/// <summary>
		/// Maps only the given inputs. Any per-input errors are discarded.
		/// </summary>
		public static void MapInputsToParameters(SBSMaterialMetadata material, IEnumerable<SBSMaterialInputMetadata> inputs, ParameterSet parameterSet)
		{
			MapInputsToParametersAction action = new MapInputsToParametersAction(material, inputs, parameterSet);
			action.Execute();
		}
		
		public static IEnumerable<SBSMaterialInput> CreateInputs(IParameterSet parameterSet, IEnumerable<SBSMaterialInputMetadata> inputs)
		{
			// Inputs whose value cannot be read or converted become null and are filtered out.
			// ToArray makes each parameter lookup run once, at call time.
			return inputs.Select(i => TryCreateInputWithValueFromParamSet(parameterSet, i)).Where(i => i != null).ToArray();
		}

		public static void UpdateParams(IParameterSet paramSet, IEnumerable<SBSMaterialInputMetadata> modifiedInputs)
		{
			foreach (SBSMaterialInputMetadata inputMeta in modifiedInputs)
			{
				inputMeta.TryFixInvalidTypeAndInputWidgetCombination();

				ParamType paramType = InputTypeMapper.MapToParamType(inputMeta);

				// Descriptors are matched by display name equal to the input label and by mapped
				// type, not by ID. The first match wins, and inputs with no match are skipped.
				ParameterDescriptor paramDesc = paramSet.Descriptors.FirstOrDefault(d =>
					d.DisplayName == inputMeta.Label && d.Type == paramType);

				if (paramDesc == null)
				{
					continue;
				}

				object value = GetValue(paramSet, inputMeta, paramDesc);
				paramSet.TrySetValue(paramDesc, value);
			}
		}

		private static SBSMaterialInput TryCreateInputWithValueFromParamSet(IParameterSet paramSet, SBSMaterialInputMetadata inputMeta)
		{
			try
			{
				return paramSet.OnValue(inputMeta.ID.ToString(), value =>
					{
						if (inputMeta.IsEnum)
						{
							// Enum parameters hold the wrapper type, so the underlying input enum
							// value is unwrapped before the input is created.
							SBSEnumTypeValue enumValue = (SBSEnumTypeValue)value;
							return inputMeta.CreateInput(enumValue.InputEnumValue);
						}
						else
						{
							return inputMeta.CreateInput(value);
						}
					});
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static object GetValue(IParameterSet paramSet, SBSMaterialInputMetadata inputMeta, ParameterDescriptor descriptor)
		{
			// For enums, the parameter's current enum type is searched for the wrapper whose
			// underlying Value matches the input's value. The result is null if the type has no
			// such entry.
			if (descriptor.Type == ParamType.Enum)
			{
				SBSMaterialInputEnumValue inputValue = inputMeta.EnumValue;
				SBSEnumTypeValue value = paramSet.GetValue<SBSEnumTypeValue>(descriptor);
				return value.EnumType.FindValueFor(inputValue);
			}

			return inputMeta.GetValueAsObject(SBSValueMappingOptions.MapAll);
		}

	}

	/// <summary>
	/// Builds descriptors for a set of inputs and adds them to the parameter set in a single
	/// AddRange after all inputs are processed. The pending list is never cleared, so a second
	/// Execute would add the earlier entries again.
	/// </summary>
	internal class MapInputsToParametersAction
	{
		private readonly SBSMaterialMetadata mMaterial;
		private readonly IEnumerable<SBSMaterialInputMetadata> mInputsToMap;
		private readonly ParameterSet mParameterSet;
		private readonly GroupDefinitionsBuilder mBuilder = new GroupDefinitionsBuilder(orderingPriority: 1);
		private readonly List<KeyValuePair<ParameterDescriptor, object>> mParamtersToAdd = new List<KeyValuePair<ParameterDescriptor, object>>();
		/// <summary>
		/// Pre-incremented per created descriptor, so the first mapped input gets 1 and the second
		/// gets 2, following input order.
		/// </summary>
		private double mParameterOrderingPriority = 0;

		public MapInputsToParametersAction(SBSMaterialMetadata material, ParameterSet parameterSet)
			: this(material, material.Inputs, parameterSet) { }

		public MapInputsToParametersAction(SBSMaterialMetadata material, IEnumerable<SBSMaterialInputMetadata> inputsToMap, ParameterSet parameterSet)
		{
			mMaterial = material;
			mInputsToMap = inputsToMap;
			mParameterSet = parameterSet;
		}

		public IEnumerable<ParameterMapError> Execute()
		{
			List<ParameterMapError> errors = new List<ParameterMapError>();

			foreach (SBSMaterialInputMetadata input in mInputsToMap)
			{
				// A failing input is recorded and the loop continues, so one bad input does not
				// block the others.
				try
				{
					TryMapInputToParameter(input);
				}
				catch (Exception ex)
				{
					errors.Add(CreateError(input, ex));
				}
			}

			// Nothing is added to the parameter set when every input was skipped or failed.
			if (mParamtersToAdd.Any())
			{
				mParameterSet.AddRange(mParamtersToAdd);
			}

			return errors;
		}

		private void TryMapInputToParameter(SBSMaterialInputMetadata input)
		{
			if (!InputMappingService.ShouldIncludeInput(input))
			{
				return;
			}

			// Invalid combinations are repaired when possible. Unrepairable ones are skipped
			// silently, without an error entry.
			if (!input.IsTypeAndInputWidgetCombinationValid)
			{
				if (!input.TryFixInvalidTypeAndInputWidgetCombination())
				{
					return;
				}
			}

			// Map type
			ParamType paramType = InputTypeMapper.MapToParamType(input);
			// Invalid types, like the combinations that cannot be fixed above, are skipped without
			// an error entry.
			if (paramType == ParamType.None)
			{
				return;
			}

			// Create descriptor
			MapInputToParameter(input, paramType);
		}

		private void MapInputToParameter(SBSMaterialInputMetadata input, ParamType paramType)
		{
			ParameterDescriptor descriptor = CreateDescriptor(input, paramType);
			this.mParamtersToAdd.Add(new KeyValuePair<ParameterDescriptor, object>(descriptor, InputMappingService.GetValue(input)));
		}

		private ParameterDescriptor CreateDescriptor(SBSMaterialInputMetadata input, ParamType paramType)
		{
			string groupName = null;
			double orderingPriority = 0;
			GroupCollapseOptions collapseOptions;
			// Ungrouped inputs share a group named after the material label, with priority 1 and
			// undefined collapse. Named groups start collapsed and draw a new priority from the
			// builder for each input.
			if (StringUtil.IsNullOrEmpty(input.Group))
			{
				groupName = mMaterial.Label;
				orderingPriority = 1;
				collapseOptions = GroupCollapseOptions.Undefined;
			}
			else
			{
				groupName = input.Group;
				orderingPriority = mBuilder.IncrementOrderingPriority();
				collapseOptions = GroupCollapseOptions.Collapsed;
			}
			GroupDescription groupDescription = mBuilder.GetOrCreate(groupName, orderingPriority, collapseOptions);

			return InputMappingService.CreateDescriptor(input, paramType, groupDescription, ++this.mParameterOrderingPriority);
		}

		private ParameterMapError CreateError(SBSMaterialInputMetadata input, Exception ex)
		{
			return new ParameterMapError(input, ex);
		}
	}

	/// <summary>
	/// Pairs an input that could not be mapped with the exception it raised.
	/// </summary>
	internal class ParameterMapError
	{
		public SBSMaterialInputMetadata Input { get; private set; }
		public Exception Exception { get; private set; }

		public ParameterMapError(SBSMaterialInputMetadata input, Exception exception)
		{
			this.Input = input;
			Exception = exception;
		}
	}

}
