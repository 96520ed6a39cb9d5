/*
 * Declares the model visualizer's rendering parameters and typed extension accessors for reading
 * and writing them. Each parameter is a static ParameterDescriptor with a key, a UI label, a
 * group, optional flags and an order value. Most parameters also get an Is... predicate that
 * matches by reference, plus getter and setter extensions over IModelRenderingSettings. Getters
 * handle a missing value in different ways. Those built on GetValue leave it to the parameter set,
 * while those built on TryGetValue either substitute an explicit default or return the type's
 * default value. Groups carry an order and a collapse state, and five fixed GUIDs identify
 * renderer parameter sets.
 */
using System;
using System.Windows.Media;
using Connecter.IO;
using Connecter.Services;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    internal static class ModelRenderingSettingsParams
    {
        /// <summary>
        /// These fixed identifiers are parsed once, when the static class is initialized.
        /// </summary>
        public static readonly Guid AssimpRendererParamSetGuid = Guid.Parse("82f81890-8f90-493b-b71c-afa78c87449f");
        public static readonly Guid SubstanceRendererParamSetGuid = Guid.Parse("98e8f3a5-36e5-48d3-b0f6-8ef30077f2d2");
        public static readonly Guid GltfRendererParamSetGuid = Guid.Parse("a0d3a05c-a767-41f4-8718-be87e6c499fe");
        public static readonly Guid HDRRendererParamSetGuid = Guid.Parse("5e543c64-6126-4292-b50d-f4a92245a86f");
        public static readonly Guid MaterialRendererParamSetGuid = Guid.Parse("ccb7576e-08f1-4f39-b63b-34ba384aa1e8");

        /// <summary>
        /// The number is the group's order, and the groups rise from 10 to 50. ColorsGroup,
        /// ShadingModes, Camera and OtherGroup are created without a title, and only the HDRI and
        /// shader-object groups start collapsed.
        /// </summary>
        public static readonly GroupDescription ColorsGroup = new GroupDescription(10, GroupCollapseOptions.Expanded);
        public static readonly GroupDescription HDREnvironmentGroup = new GroupDescription("HDRI Environment", 20, GroupCollapseOptions.Collapsed);
        public static readonly GroupDescription GeometryGroup = new GroupDescription("Shader Object", 25, GroupCollapseOptions.Collapsed);
        public static readonly GroupDescription ShadingModes = new GroupDescription(30, GroupCollapseOptions.Expanded);
        public static readonly GroupDescription Camera = new GroupDescription(40, GroupCollapseOptions.Expanded);
        public static readonly GroupDescription OtherGroup = new GroupDescription(50, GroupCollapseOptions.Expanded);

        /// <summary>
        /// The arguments are the key, the label, the group, a Persistable flag and the position
        /// within the group; the three colors take positions 1 to 3.
        /// </summary>
        public static readonly ParameterDescriptor BackgroundColorDescriptor =
            ParameterDescriptorFactory.Color("BackgroundColor", "Background Color", ColorsGroup, ParamFlags.Persistable, 1);
        /// <summary>
        /// The match is by reference, so only this exact static instance matches, not another
        /// descriptor with the same key. This works even though the field is declared below,
        /// because the field is set during static initialization, before any call.
        /// </summary>
        public static bool IsAmbientColor(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, AmbientColorDescriptor);
        public static readonly ParameterDescriptor AmbientColorDescriptor = 
            ParameterDescriptorFactory.Color("AmbientColor", "Ambient Color", ColorsGroup, ParamFlags.Persistable, 2);
        public static readonly ParameterDescriptor WireframeColorDescriptor =
            ParameterDescriptorFactory.Color("WireframeColor", "Wireframe Color", ColorsGroup, ParamFlags.Persistable, 3);

        /// <summary>
        /// Uses GetValue, so a missing value is handled by the parameter set, not by this class.
        /// </summary>
        public static Color BackgroundColor(this IModelRenderingSettings settings) => settings.Parameters.GetValue<Color>(BackgroundColorDescriptor);
        public static void SetBackgroundColor(this IModelRenderingSettings settings, Color value) => settings.Parameters.SetValue<Color>(BackgroundColorDescriptor, value);

        public static Color AmbientColor(this IModelRenderingSettings settings) => settings.Parameters.GetValue<Color>(AmbientColorDescriptor);
        public static void SetAmbientColor(this IModelRenderingSettings settings, Color value) => settings.Parameters.SetValue<Color>(AmbientColorDescriptor, value);

        public static bool IsWireframeColorDescriptor(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, WireframeColorDescriptor);
        public static Color WireframeColor(this IModelRenderingSettings settings) => settings.Parameters.GetValue<Color>(WireframeColorDescriptor);
        public static void SetWireframeColor(this IModelRenderingSettings settings, Color value) => settings.Parameters.SetValue<Color>(WireframeColorDescriptor, value);



        /// <summary>
        /// The enum parameter that selects a built-in or a custom HDRI.
        /// </summary>
        public static readonly ParameterDescriptor EnvironmentTypeDescriptor =
            ParameterDescriptorFactory.Enum("EnvironmentType", "Choose HDRI type:", HDREnvironmentGroup, ParamFlags.Persistable, 10);
        public static bool IsEnvironmentType(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, EnvironmentTypeDescriptor);
        public static EnvironmentType EnvironmentType(this IModelRenderingSettings settings)
        {
            // Falls back to BuildIn when the parameter is absent or cannot be read as this enum.
            if (!settings.Parameters.TryGetValue(EnvironmentTypeDescriptor, out EnvironmentType environmentType))
            {
                environmentType = Connecter.Components.ModelsVisualizer.EnvironmentType.BuildIn;
            }

            return environmentType;
        }
        public static void SetEnvironmentType(this IModelRenderingSettings settings, EnvironmentType type) => settings.Parameters.SetValue(EnvironmentTypeDescriptor, type);

        public static readonly ParameterDescriptor BuiltInEnvironmentTypeDescriptor =
            ParameterDescriptorFactory.Enum("BuiltInEnvironmentType", "Preset:", HDREnvironmentGroup, ParamFlags.Persistable, 15, ParamUIControlType.ComboBox);
        public static bool IsBuiltInEnvironmentType(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, BuiltInEnvironmentTypeDescriptor);
        public static BuildInEnvironmentType BuildInEnvironmentType(this IModelRenderingSettings settings)
        {
            // There is no explicit fallback here: an absent value yields
            // default(BuildInEnvironmentType), the member whose value is 0.
            settings.Parameters.TryGetValue(BuiltInEnvironmentTypeDescriptor, out BuildInEnvironmentType result);
            return result;
        }

        public static readonly ParameterDescriptor CustomEnvironmentMapFilePathDescriptor =
            ParameterDescriptorFactory.FilePath("CustomEnvironmentMapFilePath", "Custom:", HDREnvironmentGroup, ParamFlags.Persistable, 20,
                new DialogFilesFilter("HDRI:", HDRLoader.SupportedExtension));
        public static bool IsCustomEnvironmentMapFilePath(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, CustomEnvironmentMapFilePathDescriptor);
        /// <summary>
        /// Returns null when no custom HDRI path is set. The dialog filter accepts only
        /// HDRLoader.SupportedExtension.
        /// </summary>
        public static FilePath CustomEnvironmentMapFilePath(this IModelRenderingSettings settings) 
        {
            FilePath value = null;
            settings.Parameters.TryGetValue(CustomEnvironmentMapFilePathDescriptor, out value);
            return value;
        }
        public static void SetCustomEnvironmentMapFilePath(this IModelRenderingSettings settings, FilePath filePath) => settings.Parameters.SetValue(CustomEnvironmentMapFilePathDescriptor, filePath);

        /// <summary>
        /// This descriptor has no ParamFlags.Persistable, unlike the other entries in this group.
        /// </summary>
        public static readonly ParameterDescriptor ShowEnvironmentParamDescriptor = ParameterDescriptorFactory.Bool("ShowEnvironment", "Show Environment", HDREnvironmentGroup, 30);
        public static bool IsShowEnvironment(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, ShowEnvironmentParamDescriptor);
        /// <summary>
        /// Extends IParameterSet rather than IModelRenderingSettings, so callers pass a parameter
        /// set directly. It returns false when the value is absent.
        /// </summary>
        public static bool ShowEnvironment(this IParameterSet parameters)
        {
            bool value = false;
            parameters.TryGetValue(ShowEnvironmentParamDescriptor, out value);
            return value;
        }
        public static void SetShowEnvironment(this IParameterSet parameters, bool value) => parameters.SetValue(ShowEnvironmentParamDescriptor, value);

        /// <summary>
        /// A slider from 0 to 360 in steps of 1 whose value is stored in degrees. The descriptor
        /// has no Persistable flag.
        /// </summary>
        public static readonly ParameterDescriptor EnvironmentRotationParamDescriptor = ParameterDescriptorFactory.FloatWithSlider("EnvironmentRotation", "Environment Rotation", HDREnvironmentGroup, ParamRange.Float(0, 360, 1f), 40);
        public static bool IsEnvironmentRotation(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, EnvironmentRotationParamDescriptor);
        /// <summary>
        /// Converts the stored degrees into an Angle: a stored 90 gives the angle for 90°, and an
        /// absent value gives 0°.
        /// </summary>
        public static Angle EnvironmentRotation(this IModelRenderingSettings settings)
        {
            settings.Parameters.TryGetValue(EnvironmentRotationParamDescriptor, out float value);
            return Angle.InRadianceFromDegrees(value);
        }
        /// <summary>
        /// Writes the angle back in degrees so it round-trips with the getter. TrySetValue is used,
        /// and its result is ignored.
        /// </summary>
        public static void SetEnvironmentRotation(this IModelRenderingSettings settings, Angle angle) => settings.Parameters.TrySetValue(EnvironmentRotationParamDescriptor, angle.ToDegrees().Value);

        public static readonly ParameterDescriptor GeometrySourceTypeDescriptor =
            ParameterDescriptorFactory.Enum("GeometrySourceType", "Choose Shader Object type:", GeometryGroup, ParamFlags.Persistable, 20);
        public static bool IsGeometrySourceType(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, GeometrySourceTypeDescriptor);
        /// <summary>
        /// Uses GetValue with no fallback, so callers can check HasGeometrySourceTypeParam first.
        /// </summary>
        public static GeometrySourceType GeometrySourceType(this IModelRenderingSettings settings) => settings.Parameters.GetValue<GeometrySourceType>(GeometrySourceTypeDescriptor);
        public static void SetGeometrySourceType(this IModelRenderingSettings settings, GeometrySourceType value) => settings.Parameters.SetValue(GeometrySourceTypeDescriptor, value);
        public static bool HasGeometrySourceTypeParam(this IModelRenderingSettings settings) => settings.Parameters.ContainsParameter(GeometrySourceTypeDescriptor);

        public static readonly ParameterDescriptor BuildInGeometryTypeDescriptor =
            ParameterDescriptorFactory.Enum("BuildInGeometryType", "Preset:", GeometryGroup, ParamFlags.Persistable, 30, ParamUIControlType.ComboBox);
        public static bool IsBuildInGeometryType(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, BuildInGeometryTypeDescriptor);
        /// <summary>
        /// Falls back to Sphere when no preset has been stored.
        /// </summary>
        public static BuildInGeometryType BuildInGeometryType(this IModelRenderingSettings settings)
        {
            if (!settings.Parameters.TryGetValue(BuildInGeometryTypeDescriptor, out BuildInGeometryType result))
            {
                return Connecter.Components.ModelsVisualizer.BuildInGeometryType.Sphere;
            }

            return result;
        }

        /// <summary>
        /// The file dialog filter takes the geometry formats listed in
        /// ModelVisualizerSupportedExtensions.
        /// </summary>
        public static readonly ParameterDescriptor CustomGeometryFilePathDescriptor =
            ParameterDescriptorFactory.FilePath("CustomGeometryFilePath", "Custom:", GeometryGroup, ParamFlags.Persistable, 40,
                new DialogFilesFilter("Shader:", ModelVisualizerSupportedExtensions.SupportedGeometryFormats));
        public static bool IsCustomGeometryFilePath(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, CustomGeometryFilePathDescriptor);
        public static FilePath CustomGeometryFilePath(this IModelRenderingSettings settings)
        {
            FilePath value = null;
            settings.Parameters.TryGetValue(CustomGeometryFilePathDescriptor, out value);
            return value;
        }
        public static void SetCustomGeometryFilePath(this IModelRenderingSettings settings, FilePath filePath) => settings.Parameters.SetValue(CustomGeometryFilePathDescriptor, filePath);

        public static readonly ParameterDescriptor ShadingModeDescriptor =
            ParameterDescriptorFactory.Enum("ShadingMode", "Shaders", ShadingModes, ParamFlags.Persistable, 10);
        /// <summary>
        /// Falls back to DefaultModelRenderingSettings.ShadingMode, so an absent value is not read
        /// as the enum's 0 member. No Is... predicate is declared for this descriptor.
        /// </summary>
        public static ShadingMode ShadingMode(this IModelRenderingSettings settings)
        {
            if (!settings.Parameters.TryGetValue(ShadingModeDescriptor, out ShadingMode value))
            {
                return DefaultModelRenderingSettings.ShadingMode;
            }

            return value;
        }
        public static void SetShadingMode(this IModelRenderingSettings settings, ShadingMode mode) => settings.Parameters.SetValue(ShadingModeDescriptor, mode);

        /// <summary>
        /// No Persistable flag is set, unlike the other camera parameters.
        /// </summary>
        public static readonly ParameterDescriptor CameraModeDescriptor = ParameterDescriptorFactory.Enum("CameraMode", "Camera", Camera, 20);
        public static bool IsCameraMode(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, CameraModeDescriptor);
        /// <summary>
        /// Falls back to Orbit when the parameter is absent.
        /// </summary>
        public static CameraMode CameraMode(this IModelRenderingSettings settings)
        {
            if (!settings.Parameters.TryGetValue(CameraModeDescriptor, out CameraMode value))
            {
                value = Connecter.Components.ModelsVisualizer.CameraMode.Orbit;
            }

            return value;
        }
        public static void SetCameraMode(this IModelRenderingSettings settings, CameraMode value) => settings.Parameters.SetValue(CameraModeDescriptor, value);

        /// <summary>
        /// A slider from 1 to 100 degrees in steps of 1 that is persisted. Its getter below uses
        /// GetValue, with no fallback.
        /// </summary>
        public static readonly ParameterDescriptor CameraFOVDescriptor = ParameterDescriptorFactory.FloatWithSlider("CameraFOV", "Camera FOV (deg)", Camera, ParamRange.Float(1f, 100, 1f), ParamFlags.Persistable, 30);
        public static bool IsCameraFOV(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, CameraFOVDescriptor);
        public static void SetCameraFOV(this IModelRenderingSettings settings, float value) => settings.Parameters.SetValue(CameraFOVDescriptor, value);

        public static float CameraFOV(this IModelRenderingSettings settings) => settings.Parameters.GetValue<float>(CameraFOVDescriptor);

        public static readonly ParameterDescriptor FlipYZAxesDescriptor = ParameterDescriptorFactory.Bool("FlipYZAxes", "Flip YZ Axis", Camera, ParamFlags.Persistable, 40);
        public static bool IsFlipYZAxes(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, FlipYZAxesDescriptor);
        /// <summary>
        /// Returns false when the value is absent. Its setter uses TrySetValue and ignores whether
        /// that succeeds.
        /// </summary>
        public static bool FlipYZAxes(this IModelRenderingSettings settings)
        {
            settings.Parameters.TryGetValue(FlipYZAxesDescriptor, out bool value);
            return value;
        }
        public static void SetFlipYZAxes(this IModelRenderingSettings settings, bool value) => settings.Parameters.TrySetValue(FlipYZAxesDescriptor, value);

        /// <summary>
        /// A slider from 0 to 2 in steps of 0.001, not persisted; no setter is declared for it
        /// here.
        /// </summary>
        public static readonly ParameterDescriptor LightIntensityDescriptor = ParameterDescriptorFactory.FloatWithSlider("LightIntensity", "Light Intensity", OtherGroup, ParamRange.Float(0f, 2f, 0.001f), 8);
        public static bool IsLightIntensity(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, LightIntensityDescriptor);
        public static bool HasLightIntensity(this IModelRenderingSettings settings) => settings.Parameters.ContainsParameter(LightIntensityDescriptor);
        /// <summary>
        /// The 0.0 initializer is always overwritten. An absent value yields 1.0, so a missing
        /// parameter means full intensity, not darkness.
        /// </summary>
        public static float LightIntensity(this IModelRenderingSettings settings)
        {
            float value = 0.0f;
            if (!settings.Parameters.TryGetValue(LightIntensityDescriptor, out value)) {
                value = 1.0f;
            }

            return value;
        }
        /// <summary>
        /// ShowGrid and ShowGeometry share order value 9 within OtherGroup, and neither is
        /// persisted.
        /// </summary>
        public static readonly ParameterDescriptor ShowGridParamDescriptor = ParameterDescriptorFactory.Bool("ShowGrid", "Show Grid", OtherGroup, 9);
        public static bool IsShowGrid(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, ShowGridParamDescriptor);
        public static bool ShowGrid(this IModelRenderingSettings settings)
        {
            settings.Parameters.TryGetValue(ShowGridParamDescriptor, out bool value);
            return value;
        }

        public static readonly ParameterDescriptor ShowGeometryParamDescriptor = ParameterDescriptorFactory.Bool("ShowGeometry", "Show Geometry", OtherGroup, 9);
        /// <summary>
        /// Unlike ShowGrid, this uses GetValue, so an absent value is handled by the parameter set,
        /// not turned into false here.
        /// </summary>
        public static bool ShowGeometry(this IModelRenderingSettings settings) => settings.Parameters.GetValue<bool>(ShowGeometryParamDescriptor);

        /// <summary>
        /// A roughness slider from 0 to 1 in steps of 0.001, read through GetValue.
        /// </summary>
        public static readonly ParameterDescriptor MaterialRoughnessDescriptor = ParameterDescriptorFactory.FloatWithSlider("MaterialRoughness", "Material Roughness", OtherGroup, ParamRange.Float(0f, 1f, 0.001f), 10);
        public static bool IsMaterialRoughness(this ParameterDescriptor descriptor) => ReferenceEquals(descriptor, MaterialRoughnessDescriptor);
        public static float MaterialRoughness(this IModelRenderingSettings settings) => settings.Parameters.GetValue<float>(MaterialRoughnessDescriptor);

        /// <summary>
        /// Built with the constructor directly: it has no group, no flags and an order of
        /// double.MinValue, and it is shown as a combo box.
        /// </summary>
        public static readonly ParameterDescriptor PresetDescriptor =
            new ParameterDescriptor("Preset", "Material Preset:", ParamType.Enum, ParamUIControlType.ComboBox, ParamFlags.None, null, double.MinValue);
        public static ModelRenderingPreset Preset(this IModelRenderingSettings settings)
        {
            // Read from SceneParameters, not Parameters. An absent value yields
            // default(ModelRenderingPreset).
            settings.SceneParameters.TryGetValue(PresetDescriptor, out ModelRenderingPreset preset);
            return preset;
        }
    }
}
