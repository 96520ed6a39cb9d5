using System;
using Sybelio.OpenGL;
using OpenTK.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
	/// <summary>
	/// Each instance of this class cannot be reused after build to create material.
	/// Its behavior is undefined. 
	/// Each instance of this class cannot be reused after dispose its behavior is undefined. 
	/// Create new instance to create other material.
	/// </summary>
	internal class MaterialBuilder : IDisposable
	{
		private GLMaterial mMaterial;
		/// <summary>
		/// Gray unless a diffuse color is set; SetDefaults reuses it for empty diffuse and specular
		/// slots.
		/// </summary>
		private Color4 mDefaultColor = Color4.Gray;

		public MaterialBuilder()
		{
			mMaterial = new GLMaterial();
		}

		/// <summary>
		/// Sets shininess.
		/// </summary>
		/// <param name="shininess">Shininess.</param>
		/// <returns>Returns itself.</returns>
		public MaterialBuilder SetShininess(GLMaterialShininess shininess)
		{
			mMaterial.Shininess = shininess;
			return this;
		}

		/// <summary>
		/// Creates a texture with given color and sets it for passed texture slot type.
		/// </summary>
		/// <param name="slotType">Texture slot type.</param>
		/// <param name="color">Color.</param>
		/// <returns>Returns itself.</returns>
		public MaterialBuilder SetColorForTexture(GLMaterialTextureSlotType slotType, Color4 color)
		{
			// Plain colors are stored as 16x16 solid textures, so every slot holds a texture.
			SetTexture(slotType, GLTexture2DFactory.CreateTextureWithColor(new System.Drawing.Size(16, 16), color));
			if (slotType == GLMaterialTextureSlotType.Diffuse)
			{
				mDefaultColor = color;
			}
			return this;
		}

		/// <summary>
		/// Sets texture to passd texture slot.
		/// </summary>
		/// <param name="slotType">Material texture slot type.</param>
		/// <param name="texture">Texture.</param>
		/// <returns>Return itself.</returns>
		public MaterialBuilder SetTexture(GLMaterialTextureSlotType slotType, GlTexture2D texture)
		{
			// The material takes ownership of the texture.
			GetOrCreateMaterial().FillTextureSlot(slotType, texture, takeOwnership: true);
			return this;
		}

		/// <summary>
		/// After the call of this method the instance of this class can be released.
		/// Instance behavior is undefined. 
		/// </summary>
		/// <returns>Returns material.</returns>
		public GLMaterial Build()
		{
			// Empty slots are filled first. Clearing mMaterial keeps a later Dispose of the
			// builder from disposing the returned material.
			SetDefaults();
			GLMaterial createdMaterial = mMaterial;
			// Instance cannot used after build to create material.
			mMaterial = null;
			return createdMaterial;
		}

		/// <summary>
		/// Releases resources of material in a case when it was not used to build material.
		/// After dispose instance is cannot be used. To create a new material create a new instance of material builder.
		/// </summary>
		public void Dispose()
		{
			// Dispose material if its not used for creating material. 
			if (mMaterial != null)
			{
				// Disposes only a material that Build never handed out.
				mMaterial.Dispose();
				mMaterial = null;
			}
		}

		private GLMaterial GetOrCreateMaterial()
		{
			if (mMaterial == null)
			{
				mMaterial = new GLMaterial();
			}
			return mMaterial;
		}

		/// <summary>
		/// Example: after SetColorForTexture(Diffuse, red), Build gives red diffuse and specular
		/// and black ambient and opacity. With no colors set, diffuse and specular are gray.
		/// </summary>
		private void SetDefaults()
		{
			if (!mMaterial.ContainsSlot(GLMaterialTextureSlotType.Diffuse))
			{
				SetColorForTexture(GLMaterialTextureSlotType.Diffuse, mDefaultColor);
			}
			if (!mMaterial.ContainsSlot(GLMaterialTextureSlotType.Specular))
			{
				SetColorForTexture(GLMaterialTextureSlotType.Specular, mDefaultColor);
			}
			if (!mMaterial.ContainsSlot(GLMaterialTextureSlotType.Ambient))
			{
				SetColorForTexture(GLMaterialTextureSlotType.Ambient, Color4.Black);
			}
			if (!mMaterial.ContainsSlot(GLMaterialTextureSlotType.Opacity))
			{
				SetColorForTexture(GLMaterialTextureSlotType.Opacity, Color4.Black);
			}
		}
	}
}
