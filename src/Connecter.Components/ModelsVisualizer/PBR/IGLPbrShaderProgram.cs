/*
 * Disposable PBR shader program that adds image-based lighting maps, height map scale, camera, PBR
 * material, lights and environment rotation to ICommonShaderProgram, with Activate and Deactivate.
 */
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK;
using System;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal interface IGLPbrShaderProgram : ICommonShaderProgram, IDisposable
    {
        bool UseIBL { get; set; }
        float HeightMapScale { get; set; }
        
        IGLTexture EnvironmentMap { get; set; }
        IGLTexture IrradianceMap { get; set; }
        IGLTexture PrefilterMap { get; set; }
        IGLTexture BrdfIntegrationMap { get; set; }

        void Activate();
        void Deactivate();                                 
        void SetCamera(ICamera camera);
        /// <summary>
        /// Overloads the inherited SetMaterial(IMaterial); the compiler picks which one to call
        /// from the argument's static type.
        /// </summary>
        void SetMaterial(IGLPbrMaterial material);
        void SetLights(IReadOnlyList<PbrLight> lights);
        void SetEnvironmentRotation(Matrix4 environmentRotation);
    }
}
