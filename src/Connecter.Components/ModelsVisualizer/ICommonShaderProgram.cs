/*
 * Setters shared by shader programs for material, texture coordinate presence and the
 * model-to-world matrix; IGLPbrShaderProgram and ISingleTextureShader both extend it.
 */
using Sybelio.Graphics;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{                                        
    public interface ICommonShaderProgram    
    {
        void SetMaterial(IMaterial material);
        void SetHasTexCoords(bool hasTexCoords);
        void SetModelToWorldMatrix(Matrix4 modelToWorldMatrix);
    }
}
