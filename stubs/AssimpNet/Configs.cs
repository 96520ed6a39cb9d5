// Stand-in for AssimpNet: the importer settings (Assimp.Configs), each handed to the native
// property store under its name.
using System;

namespace Assimp.Configs
{
    /// <summary>
    /// An importer setting, handed to the native property store under its name.
    /// </summary>
    public abstract class PropertyConfig
    {
        public string Name { get; private set; }

        protected PropertyConfig(string name)
        {
            Name = name;
        }

        internal abstract void ApplyValue(IntPtr propertyStore);
    }

    public class FloatPropertyConfig : PropertyConfig
    {
        public float Value { get; set; }

        public FloatPropertyConfig(string name, float value) : base(name)
        {
            Value = value;
        }

        internal override void ApplyValue(IntPtr propertyStore)
        {
            NativeMethods.aiSetImportPropertyFloat(propertyStore, Name, Value);
        }
    }

    /// <summary>
    /// The largest angle, in degrees, between faces whose normals are smoothed together when
    /// smooth normals are generated.
    /// </summary>
    public class NormalSmoothingAngleConfig : FloatPropertyConfig
    {
        public const string NormalSmoothingAngleConfigName = "PP_GSN_MAX_SMOOTHING_ANGLE";

        public NormalSmoothingAngleConfig(float maxAngle) : base(NormalSmoothingAngleConfigName, maxAngle) { }
    }
}
