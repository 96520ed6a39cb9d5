// Stand-in for AssimpNet: materials and their texture slots.
using System.Collections.Generic;
using System.Linq;

namespace Assimp
{
    public enum TextureType
    {
        None = 0,
        Diffuse = 1,
        Specular = 2,
        Ambient = 3,
        Emissive = 4,
        Height = 5,
        Normals = 6,
        Shininess = 7,
        Opacity = 8,
        Displacement = 9,
        Lightmap = 10,
        Reflection = 11,
        BaseColor = 12,
        NormalCamera = 13,
        EmissionColor = 14,
        Metalness = 15,
        Roughness = 16,
        AmbientOcclusion = 17,
        Unknown = 18,
    }

    public enum TextureMapping
    {
        FromUV = 0,
        Sphere = 1,
        Cylinder = 2,
        Box = 3,
        Plane = 4,
        Unknown = 5,
    }

    public enum TextureOperation
    {
        Multiply = 0,
        Add = 1,
        Subtract = 2,
        Divide = 3,
        SmoothAdd = 4,
        SignedAdd = 5,
    }

    public enum TextureWrapMode
    {
        Wrap = 0,
        Clamp = 1,
        Mirror = 2,
        Decal = 3,
    }

    public enum ShadingMode
    {
        None = 0,
        Flat = 1,
        Gouraud = 2,
        Phong = 3,
        Blinn = 4,
        Toon = 5,
        OrenNayar = 6,
        Minnaert = 7,
        CookTorrance = 8,
        NoShading = 9,
        Fresnel = 10,
    }

    /// <summary>
    /// One texture reference of a material: the file path as written in the model ("*N" for
    /// embedded texture N) and how it is applied.
    /// </summary>
    public struct TextureSlot
    {
        public string FilePath;
        public TextureType TextureType;
        public int TextureIndex;
        public TextureMapping Mapping;
        public int UVIndex;
        public float BlendFactor;
        public TextureOperation Operation;
        public TextureWrapMode WrapModeU;
        public TextureWrapMode WrapModeV;
        public int Flags;

        public TextureSlot(string filePath, TextureType typeSemantic, int texIndex, TextureMapping mapping, int uvIndex,
            float blendFactor, TextureOperation texOp, TextureWrapMode wrapModeU, TextureWrapMode wrapModeV, int flags)
        {
            FilePath = filePath;
            TextureType = typeSemantic;
            TextureIndex = texIndex;
            Mapping = mapping;
            UVIndex = uvIndex;
            BlendFactor = blendFactor;
            Operation = texOp;
            WrapModeU = wrapModeU;
            WrapModeV = wrapModeV;
            Flags = flags;
        }
    }

    public class Material
    {
        public string Name { get; set; }
        public bool HasName { get { return Name != null; } }

        private Color4D? mColorDiffuse;
        public Color4D ColorDiffuse { get { return mColorDiffuse ?? new Color4D(0, 0, 0, 1); } set { mColorDiffuse = value; } }
        public bool HasColorDiffuse { get { return mColorDiffuse.HasValue; } }

        private Color4D? mColorAmbient;
        public Color4D ColorAmbient { get { return mColorAmbient ?? new Color4D(0, 0, 0, 1); } set { mColorAmbient = value; } }
        public bool HasColorAmbient { get { return mColorAmbient.HasValue; } }

        private Color4D? mColorSpecular;
        public Color4D ColorSpecular { get { return mColorSpecular ?? new Color4D(0, 0, 0, 1); } set { mColorSpecular = value; } }
        public bool HasColorSpecular { get { return mColorSpecular.HasValue; } }

        private Color4D? mColorEmissive;
        public Color4D ColorEmissive { get { return mColorEmissive ?? new Color4D(0, 0, 0, 1); } set { mColorEmissive = value; } }
        public bool HasColorEmissive { get { return mColorEmissive.HasValue; } }

        private Color4D? mColorTransparent;
        public Color4D ColorTransparent { get { return mColorTransparent ?? new Color4D(0, 0, 0, 1); } set { mColorTransparent = value; } }
        public bool HasColorTransparent { get { return mColorTransparent.HasValue; } }

        private float? mShininess;
        public float Shininess { get { return mShininess ?? 0f; } set { mShininess = value; } }
        public bool HasShininess { get { return mShininess.HasValue; } }

        private float? mShininessStrength;
        public float ShininessStrength { get { return mShininessStrength ?? 1f; } set { mShininessStrength = value; } }
        public bool HasShininessStrength { get { return mShininessStrength.HasValue; } }

        private float? mOpacity;
        public float Opacity { get { return mOpacity ?? 1f; } set { mOpacity = value; } }
        public bool HasOpacity { get { return mOpacity.HasValue; } }

        private ShadingMode? mShadingMode;
        public ShadingMode ShadingMode { get { return mShadingMode ?? ShadingMode.None; } set { mShadingMode = value; } }
        public bool HasShadingMode { get { return mShadingMode.HasValue; } }

        private bool? mIsTwoSided;
        public bool IsTwoSided { get { return mIsTwoSided ?? false; } set { mIsTwoSided = value; } }
        public bool HasTwoSided { get { return mIsTwoSided.HasValue; } }

        private readonly List<TextureSlot> mTextures = new List<TextureSlot>();

        public void AddMaterialTexture(TextureSlot slot)
        {
            mTextures.Add(slot);
        }

        public TextureSlot[] GetAllMaterialTextures()
        {
            return mTextures.ToArray();
        }

        public TextureSlot[] GetMaterialTextures(TextureType type)
        {
            return mTextures.Where(t => t.TextureType == type).ToArray();
        }

        public int GetMaterialTextureCount(TextureType type)
        {
            return mTextures.Count(t => t.TextureType == type);
        }

        public bool GetMaterialTexture(TextureType type, int index, out TextureSlot texture)
        {
            var slots = GetMaterialTextures(type);
            if (index >= 0 && index < slots.Length)
            {
                texture = slots[index];
                return true;
            }
            texture = default(TextureSlot);
            return false;
        }

        public bool HasTextureDiffuse { get { return GetMaterialTextureCount(TextureType.Diffuse) > 0; } }
        public TextureSlot TextureDiffuse { get { TextureSlot t; GetMaterialTexture(TextureType.Diffuse, 0, out t); return t; } }
    }
}
