/*
 * Persists model viewer options and named parameter sets through a plugin settings store,
 * addressing each value by a small numeric key. Initialize passes the store its name and seeds a
 * default for the navigation panel. Save and Load copy rendering options between an
 * IModelRenderingSettings object and the store. Both log failures instead of throwing. Parameter
 * sets are kept together as one JSON list, keyed by GUID string. MEF creates a new instance for
 * each import, and every instance wraps whichever IPluginSettingsProvider it is given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using sybelio.Diagnostics;

namespace Connecter.Model.ModelsVisualizer
{
    [Export(typeof(IModelVisualizerSettingsProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ModelVisualizerSettingsProvider : IModelVisualizerSettingsProvider
    {
        private readonly IPluginSettingsProvider mSettingsProvider;

        public int AssimpVisualizerVersion
        {
            get { return mSettingsProvider.TryGetIntValue(SettingsKeys.AssimpVisualizerVersion); }
            set { mSettingsProvider.SetIntValue(SettingsKeys.AssimpVisualizerVersion, value); }
        }

        public int SubstanceVisualizerVersion
        {
            get { return mSettingsProvider.TryGetIntValue(SettingsKeys.SubstanceVisualizerVersion); }
            set { mSettingsProvider.SetIntValue(SettingsKeys.SubstanceVisualizerVersion, value); }
        }
        

        public bool ShowNavigationInfoPanel
        {
            get { return mSettingsProvider.TryGetBoolValue(SettingsKeys.ShowNavigationInfoPanel); }
            set { mSettingsProvider.SetBoolValue(SettingsKeys.ShowNavigationInfoPanel, value); }
        }

        #region Keys

        /// <summary>
        /// These numbers identify stored values. Changing or reusing one would make data already
        /// saved under it be read with a different meaning.
        /// </summary>
        private static class SettingsKeys
        {
            public const ushort AssimpVisualizerVersion = 0;
            public const ushort ShowNavigationInfoPanel = 1;
            public const ushort CameraFOV = 2;
            public const ushort WireframeColor = 3;
            public const ushort BackgroundColor = 4;
            public const ushort AmbientColor = 5;
            public const ushort ShadingMode = 6;
            public const ushort FlipYZAxes = 7;
            public const ushort SubstanceVisualizerVersion = 8;
            public const ushort ParameterSets = 9;
        }

        #endregion

        #region Ctor

        [ImportingConstructor]
        public ModelVisualizerSettingsProvider(IPluginSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        #endregion

        public void Initialize()
        {
            try
            {
                // Also writes ShowNavigationInfoPanel as true when the store has no value for it
                // yet, so the panel is shown by default. Any failure is only logged.
                mSettingsProvider.Initialize("ModelsVisualizer");
                if (!mSettingsProvider.Exists(SettingsKeys.ShowNavigationInfoPanel))
                    mSettingsProvider.SetBoolValue(SettingsKeys.ShowNavigationInfoPanel, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while initializing settings");
            }
        }

        public void SaveRenderingSettings(IModelRenderingSettings renderingSettings)
        {
            try
            {
                // The field of view is written as a double but read back with GetFloatValue. The
                // shading mode is stored as its enum name and parsed back with TryGetEnumValue.
                mSettingsProvider.SetDoubleValue(SettingsKeys.CameraFOV, renderingSettings.CameraFOV);
                mSettingsProvider.SetColorValue(SettingsKeys.WireframeColor, renderingSettings.WireframeColor);
                mSettingsProvider.SetColorValue(SettingsKeys.BackgroundColor, renderingSettings.BackgroundColor);
                mSettingsProvider.SetColorValue(SettingsKeys.AmbientColor, renderingSettings.AmbientColor);
                mSettingsProvider.SetStringValue(SettingsKeys.ShadingMode, renderingSettings.ShadingMode.ToString());
                mSettingsProvider.SetBoolValue(SettingsKeys.FlipYZAxes, renderingSettings.FlipYZAxes);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving rendering settings");
            }
        }

        public void LoadRenderingSettings(IModelRenderingSettings renderingSettings)
        {
            // Keys that are absent leave the target's current values in place, for example the
            // constructor defaults. Each color and shading read has its own try block, so one bad
            // value is logged and the remaining keys still load. CameraFOV and FlipYZAxes have no
            // inner guard. A failure reading CameraFOV, which comes first, jumps to the outer
            // catch and skips every later key.
            try
            {
                if (mSettingsProvider.Exists(SettingsKeys.CameraFOV))
                    renderingSettings.CameraFOV = mSettingsProvider.GetFloatValue(SettingsKeys.CameraFOV);

                if (mSettingsProvider.Exists(SettingsKeys.WireframeColor))
                {
                    // An exception from the read or from .Value is caught just below, leaving
                    // WireframeColor unchanged.
                    try { renderingSettings.WireframeColor = mSettingsProvider.TryGetColorValue(SettingsKeys.WireframeColor).Value; }
                    catch (Exception ex) { Log.Error(ex, "Error while loading WireframeColor from settings"); }
                }
                if (mSettingsProvider.Exists(SettingsKeys.BackgroundColor))
                {
                    try { renderingSettings.BackgroundColor = mSettingsProvider.TryGetColorValue(SettingsKeys.BackgroundColor).Value; }
                    catch (Exception ex) { Log.Error(ex, "Error while loading BackgroundColor from settings"); }
                }
                if (mSettingsProvider.Exists(SettingsKeys.AmbientColor))
                {
                    try { renderingSettings.AmbientColor = mSettingsProvider.TryGetColorValue(SettingsKeys.AmbientColor).Value; }
                    catch (Exception ex) { Log.Error(ex, "Error while loading AmbientColor from settings"); }
                }
                if (mSettingsProvider.Exists(SettingsKeys.ShadingMode))
                {
                    try { renderingSettings.ShadingMode = mSettingsProvider.TryGetEnumValue<ShadingMode>(SettingsKeys.ShadingMode); }
                    catch (Exception ex) { Log.Error(ex, "Error while loading ShadingMode from settings"); }
                }

                if (mSettingsProvider.Exists(SettingsKeys.FlipYZAxes))
                    renderingSettings.FlipYZAxes = mSettingsProvider.TryGetBoolValue(SettingsKeys.FlipYZAxes);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading rendering settings");
            }

        }


        #region Parameter Sets

        /// <summary>
        /// Matches on the GUID's default string form, the same form SaveParameterSet stores. The
        /// lookup is an exact string comparison.
        /// </summary>
        public bool ExistParameterSet(Guid guid)
        {
            var sets = mSettingsProvider.TryGetListSettingValueJSON<ParameterSetEntry>(SettingsKeys.ParameterSets);

            return sets.Any(e => e.Guid == guid.ToString());
        }

        /// <summary>
        /// Reads the whole list, drops the first entry with this GUID, appends a fresh entry and
        /// rewrites the full list under ParameterSets. Saving the same GUID twice therefore
        /// replaces the entry rather than adding a second one. There is no try/catch, so store
        /// errors reach the caller.
        /// </summary>
        public void SaveParameterSet(Guid guid, ParameterSet paramSet)
        {
            var sets = mSettingsProvider.TryGetListSettingValueJSON<ParameterSetEntry>(SettingsKeys.ParameterSets);

            var entry = sets.FirstOrDefault(e => e.Guid == guid.ToString());
            if (entry != null)
                sets.Remove(entry);

            entry = ParameterSetEntry.For(guid, paramSet);

            sets.Add(entry);

            mSettingsProvider.SetSettingValueJSON(SettingsKeys.ParameterSets, sets);
        }

        /// <summary>
        /// Returns null when no entry carries this GUID. Otherwise it rebuilds a new ParameterSet
        /// by replaying each stored name and value through SetString, so every value comes back as
        /// a string.
        /// </summary>
        public ParameterSet GetParameterSet(Guid guid)
        {
            var sets = mSettingsProvider.TryGetListSettingValueJSON<ParameterSetEntry>(SettingsKeys.ParameterSets);

            var entry = sets.FirstOrDefault(e => e.Guid == guid.ToString());
            if (entry == null)
                return null;

            var res = new ParameterSet();
            foreach (var param in entry.Parameters)
            {
                res.SetString(param.Name, param.Value);
            }


            return res;
        }


        /// <summary>
        /// This is the JSON shape of one stored set: the GUID as text plus its name/value pairs.
        /// </summary>
        private class ParameterSetEntry
        {
            //for serialization
            public ParameterSetEntry()
            {
                
            }

            public ParameterSetEntry(string guid, ParameterDTO[] parameters)
            {
                Guid = guid;
                Parameters = parameters;
            }
            public string Guid { get; set; }

            public ParameterDTO[] Parameters { get; set; }


            public static ParameterSetEntry For(Guid guid, ParameterSet paramSet)
            {
                return new ParameterSetEntry(guid.ToString(), ParameterDTO.Create(paramSet));
            }
        }

        private class ParameterDTO
        {
            public string Name { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// Snapshots the set's current parameters into an array, so later changes to paramSet
            /// do not alter the saved entry.
            /// </summary>
            internal static ParameterDTO[] Create(ParameterSet paramSet)
            {
                return paramSet.GetParameters().Select(p => new ParameterDTO
                {
                    Name = p.Name,
                    Value = p.Value
                }).ToArray();
            }
        }

        #endregion
    }
}
