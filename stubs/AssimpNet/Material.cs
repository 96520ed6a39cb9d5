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

    /// <summary>
    /// One texture reference of a material: the file path as written in the model ("*N" for
    /// embedded texture N).
    /// </summary>
    public struct TextureSlot
    {
        public string FilePath;
        public TextureType TextureType;

        public TextureSlot(string filePath, TextureType typeSemantic)
        {
            FilePath = filePath;
            TextureType = typeSemantic;
        }
    }

    public class Material
    {
        public string Name { get; set; }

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

        private float? mShininess;
        public float Shininess { get { return mShininess ?? 0f; } set { mShininess = value; } }
        public bool HasShininess { get { return mShininess.HasValue; } }

        private float? mShininessStrength;
        public float ShininessStrength { get { return mShininessStrength ?? 1f; } set { mShininessStrength = value; } }
        public bool HasShininessStrength { get { return mShininessStrength.HasValue; } }

        private float? mOpacity;
        public float Opacity { get { return mOpacity ?? 1f; } set { mOpacity = value; } }
        public bool HasOpacity { get { return mOpacity.HasValue; } }

        private readonly List<TextureSlot> mTextures = new List<TextureSlot>();

        public void AddMaterialTexture(TextureSlot slot)
        {
            mTextures.Add(slot);
        }

        public TextureSlot[] GetAllMaterialTextures()
        {
            return mTextures.ToArray();
        }

        public bool GetMaterialTexture(TextureType type, int index, out TextureSlot texture)
        {
            var slots = mTextures.Where(t => t.TextureType == type).ToArray();
            if (index >= 0 && index < slots.Length)
            {
                texture = slots[index];
                return true;
            }
            texture = default(TextureSlot);
            return false;
        }
    }
}
