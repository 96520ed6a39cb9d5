/*
 * Renders an Assimp scene with fixed-function OpenGL into an offscreen framebuffer and copies each
 * frame into a WPF bitmap. Calls must come in the order LoadScene, SetupRenderingEnvironment, any
 * number of RenderFrame calls, then UnloadScene. Setup uses the material manager created by
 * LoadScene, and rendering uses the framebuffer and viewport size created by setup. The node tree
 * is walked once and compiled into a GL display list that later frames replay. Projection, light
 * and view matrix are set anew every frame, outside that list.
 */
using System;
using Assimp;
using System.Windows.Media.Imaging;
using System.Drawing;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using Color4 = OpenTK.Graphics.Color4;
using BlendingFactorDest = OpenTK.Graphics.OpenGL.BlendingFactorDest;
using BlendingFactorSrc = OpenTK.Graphics.OpenGL.BlendingFactorSrc;


namespace FilePreviewGeneratorLibrary
{
    internal class SceneRendererGL : ISceneRenderer
    {  
        /// <summary>
        /// Only stores the scene and creates its material manager; no GL resources are made here,
        /// and materials are loaded later in SetupRenderingEnvironment.
        /// </summary>
        public void LoadScene(Scene scene, string sceneFileFullPath)
        {
            mScene = scene;
            mSceneFileFullPath = sceneFileFullPath;
            mMaterialManager = new MaterialManager(mScene);
        }

        public void UnloadScene()
        {
            // A zero id means no display list exists, so nothing is deleted. The id is reset
            // here, so a later render rebuilds the list.
            if (mDisplayListID != 0)
            {
                GL.DeleteLists(mDisplayListID, 1);
                mDisplayListID = 0;
            }

            if (mMaterialManager != null)
            {
                mMaterialManager.Dispose();
                mMaterialManager = null;
            }

            if (mFramebufferHandler != null)
            {
                mFramebufferHandler.Dispose();
                mFramebufferHandler = null;
            }           
        }

        /// <summary>
        /// Calling this again disposes the old framebuffer and makes one of the new size, so it
        /// also serves for resizing. LoadScene must have run first, or mMaterialManager is null and
        /// the LoadMaterials call throws.
        /// </summary>
        public RenderingEnvironmentSetupResult SetupRenderingEnvironment(Size viewportSize)
        {
            mViewportSize = viewportSize;

            if (mFramebufferHandler != null)
            {
                mFramebufferHandler.Dispose();
            }
            
            mFramebufferHandler = new FrameBufferHandler(viewportSize);
            // Activated before the viewport is set and materials load, so later GL drawing in
            // RenderFrame targets this framebuffer.
            mFramebufferHandler.Activate();

            GL.Viewport(0, 0, mViewportSize.Width, mViewportSize.Height);

            TexturesLoadResult loadResult = mMaterialManager.LoadMaterials(mSceneFileFullPath);

            return new RenderingEnvironmentSetupResult(loadResult);
        }
        
        public void RenderFrame(PreviewGenerationContext context, ref WriteableBitmap bitmap)
        {
            SetActiveCamera(context.ActiveCamera);

            // The display list bakes in mode-specific state: polygon mode, texture enables,
            // lighting and the wireframe color. It must therefore be recompiled when the mode
            // differs from the previous frame, for example Smooth last frame and Wireframe now.
            // The flag is compared with == rather than tested as a bit.
            bool needsModelInvalidate = RendererFlagsInvalidate.RebuildModel == context.RendererInvalidateFlags ||
                mRenderMode != context.RenderMode;

            if (needsModelInvalidate)
            {
                InvalidateModel();
            }

            // Stored only after the comparison above, so the next frame compares against this
            // frame's mode.
            mRenderMode = context.RenderMode;
            mWireframeColor = context.WireframeColor;

            GL.ClearColor(context.BackgroundColor.R, context.BackgroundColor.G, context.BackgroundColor.B, context.BackgroundColor.A);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            GL.Enable(EnableCap.DepthTest);

            if (RenderMode.Wireframe != mRenderMode)
            {
                GL.Enable(EnableCap.Normalize);
                GL.Enable(EnableCap.Lighting);
                GL.Enable(EnableCap.Light0);
            }
            else
            {
                // Wireframe also turns off 2D texturing, so lines are drawn in the plain wireframe
                // color.
                GL.Disable(EnableCap.Normalize);
                GL.Disable(EnableCap.Lighting);
                GL.Disable(EnableCap.Light0);
                GL.Disable(EnableCap.Texture2D);
            }
            
            GL.FrontFace(FrontFaceDirection.Ccw);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            // With an identity modelview, SetLight gives the light position in eye coordinates,
            // because GL transforms a light position by the modelview current when it is set. The
            // light therefore stays fixed relative to the camera. PushMatrix pairs with the
            // PopMatrix after CallList.
            GL.LoadIdentity();

            if (RenderMode.Wireframe != mRenderMode)
            {
                SetLight(context.ActiveLight);
            }

            if (RenderMode.Flat == mRenderMode)
            {
                GL.ShadeModel(ShadingModel.Flat);
            }
            else
            {
                GL.ShadeModel(ShadingModel.Smooth);
            }
            
            Matrix4 viewMatrix = context.ActiveCamera.ViewMatrix;
            // Replaces the identity only after the light is set, so the view transform applies to
            // the geometry and not to the light.
            GL.LoadMatrix(ref viewMatrix);
            
            // An id of 0 means no list exists. The texture enables, material activations and every
            // draw call made during the traversal are recorded into the list. Frames in between
            // only replay it with CallList.
            if (0 == mDisplayListID)
            {
                mDisplayListID = GL.GenLists(1);

                GL.NewList(mDisplayListID, ListMode.Compile);

                if (RenderMode.Wireframe != mRenderMode)
                {
                    if (mMaterialManager.HasTextures)
                    {
                        GL.Enable(EnableCap.Texture1D);
                        GL.Enable(EnableCap.Texture2D);
                    }
                    else
                    {
                        GL.Disable(EnableCap.Texture1D);
                        GL.Disable(EnableCap.Texture2D);
                    }
                }

                RecursiveRender(mScene, mScene.RootNode);

                GL.EndList();
            }

            GL.CallList(mDisplayListID);
            
            GL.PopMatrix();

            // Copies the rendered pixels out of the framebuffer into the caller's bitmap.
            mFramebufferHandler.WriteTo(ref bitmap);
        }

        /// <summary>
        /// Aspect ratio is width over height from the size given to SetupRenderingEnvironment, for
        /// example 800x600 gives 1.333. This leaves the matrix mode at Projection; RenderFrame
        /// switches back to Modelview afterwards.
        /// </summary>
        private void SetActiveCamera(ICamera camera)
        {
            float aspectRatio = (float)mViewportSize.Width / mViewportSize.Height;
            Matrix4 perpective = Matrix4.CreatePerspectiveFieldOfView(
                camera.FieldOfview, aspectRatio, camera.ClipPlaneNear, camera.ClipPlaneFar);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref perpective);
        }

        /// <summary>
        /// Everything goes to Light0 only. Color alphas are forced to 1. The fourth position
        /// component picks the light kind in GL: w = 0 makes the vector a direction, w = 1 a point
        /// in space.
        /// </summary>
        private void SetLight(ILight light)
        {
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.Light0);

            Color4 diffuse = light.ColorDiffuse;
            Color4 specular = light.ColorSpecular;
            Color4 ambient = light.ColorAmbient;
            Vector3 position = light.Position;
            Vector3 direction = light.Direction;
            
            // Ambient is applied as the scene-wide light model ambient, not as Light0's own
            // ambient term.
            GL.LightModel(LightModelParameter.LightModelAmbient, new float[] { 
                ambient.R,
                ambient.G,
                ambient.B,
                1.0f
            });
           
            GL.Light(LightName.Light0, LightParameter.Diffuse, new float[] { 
                diffuse.R,
                diffuse.G,
                diffuse.B,
                1.0f });

           GL.Light(LightName.Light0, LightParameter.Specular, new float[] { 
                specular.R,
                specular.G,
                specular.B,
                1.0f });
           
           GL.Light(LightName.Light0, LightParameter.ConstantAttenuation, new float[] { 
               light.AttenuationConstant
           });

           GL.Light(LightName.Light0, LightParameter.LinearAttenuation, new float[] { 
               light.AttenuationLinear
           });

           GL.Light(LightName.Light0, LightParameter.QuadraticAttenuation, new float[] { 
               light.AttenuationQuadratic
           });

           // Directional lights send their direction with w = 0. Point lights send their position
           // with w = 1.
           if (LightType.Directional == light.LightType)
           {
               GL.Light(LightName.Light0, LightParameter.Position, new float[] {
                   direction.X, 
                   direction.Y, 
                   direction.Z,
                   0.0f
               });
           }
           else if (LightType.Point == light.LightType)
           {
               GL.Light(LightName.Light0, LightParameter.Position, new float[] {
                   position.X, 
                   position.Y, 
                   position.Z, 
                   1.0f
               });
           }
           else
           {
                // Every other type, Spot, Ambient, Area or Undefined, sends the position vector
                // with w = 0, so GL treats it as a direction.
                GL.Light(LightName.Light0, LightParameter.Position, new float[] {
                       position.X, 
                       position.Y, 
                       position.Z,
                       0.0f
               });
           }
        }

        /// <summary>
        /// Deleting the list and zeroing the id makes the next RenderFrame compile a fresh one.
        /// </summary>
        private void InvalidateModel()
        {
            if (0 != mDisplayListID)
            {
                GL.DeleteLists(mDisplayListID, 1);
                mDisplayListID = 0;
            }
        }

        /// <summary>
        /// Each node's transform is pushed onto the modelview stack and popped after its children,
        /// so a child's transform composes with all of its ancestors'. This runs only while the
        /// display list is being compiled, so its GL calls are recorded rather than executed live.
        /// </summary>
        private void RecursiveRender(Scene scene, Node node)
        {
            Matrix4 m = node.Transform.ToOpenTKMatrix();
            // Assimp matrices use the column-vector convention and OpenTK's Matrix4 the row-vector
            // one, so the copied matrix is transposed before being multiplied on.
            m.Transpose();
            
            GL.PushMatrix();
            GL.MultMatrix(ref m);

            if (node.HasMeshes)
            {
                foreach (var meshIndice in node.MeshIndices)
                {
                    var mesh = scene.Meshes[meshIndice];

                    bool applyTexture = false;

                    if (RenderMode.Wireframe != mRenderMode)
                    {
                        // The material state is recorded into the display list. A material change
                        // therefore needs RebuildModel before it shows.
                        LoadMaterialResult result = mMaterialManager.ActivateMeshMaterial(mesh);
                        applyTexture = LoadMaterialResult.TexturesLoaded == result;
                    }
                    
                    // Meshes without normals are drawn unlit, because lighting has no normal to
                    // work with.
                    if (mesh.HasNormals)
                    {
                        GL.Enable(EnableCap.Lighting);
                    }
                    else
                    {
                        GL.Disable(EnableCap.Lighting);
                    }

                    // Only vertex color channel 0 is considered, here and in RenderFace.
                    bool hasVertexColors = mesh.HasVertexColors(0);

                    if (hasVertexColors)
                    {
                        GL.Enable(EnableCap.ColorMaterial);
                    }
                    else
                    {
                        GL.Disable(EnableCap.ColorMaterial);
                    }

                    if (RenderMode.Wireframe == mRenderMode)
                    {
                        GL.Disable(EnableCap.Lighting);
                        GL.Disable(EnableCap.ColorMaterial);
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                        // Set once per mesh. RenderFace sends no per-vertex color in wireframe
                        // mode, so every line takes this color.
                        GL.Color4(mWireframeColor);
                    }
                    else
                    {
                        GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                    }

                    foreach (var face in mesh.Faces)
                    {
                        RenderFace(mesh, face, applyTexture);
                    }
                }
            }

            for (var c = 0; c < node.ChildCount; c++)
            {
                RecursiveRender(mScene, node.Children[c]);
            }
            GL.PopMatrix();
        }

        /// <summary>
        /// Each face gets its own Begin/End pair. Color, normal and texture coordinate are issued
        /// before Vertex3 because GL attaches the current attributes at the vertex call. Texture
        /// coordinates are sent only for meshes that also have normals.
        /// </summary>
        private void RenderFace(Mesh mesh, Face face, bool applyTextureCoordinates)
        {              
            GL.Begin(GetFaceType(face));

            for (int i = 0; i < face.IndexCount; i++)
            {
                var index = face.Indices[i];

                if (RenderMode.Wireframe != mRenderMode && mesh.HasVertexColors(0))
                {
                    var vc = mesh.VertexColorChannels[0][index];
                    GL.Color4(vc.R, vc.G, vc.B, vc.A);
                }

                if (mesh.HasNormals)
                {
                    GL.Normal3(mesh.Normals[index].ToOpenTKVector());

                    if (applyTextureCoordinates && mesh.HasTextureCoords(0))
                    {
                        // V is flipped to 1 - v, for example 0.25 becomes 0.75, to match the
                        // image's row order.
                        GL.TexCoord2(
                            mesh.TextureCoordinateChannels[0][index].X, 
                            1.0f - mesh.TextureCoordinateChannels[0][index].Y);
                    }
                }

                GL.Vertex3(mesh.Vertices[index].ToOpenTKVector());
            }

            GL.End();
        }

        /// <summary>
        /// Primitive type is chosen by index count: 1 gives points, 2 lines, 3 triangles. Any other
        /// count, such as a 4-index quad, or even 0, is drawn as one GL polygon.
        /// </summary>
        private OpenTK.Graphics.OpenGL.PrimitiveType GetFaceType(Face face)
        {
            switch (face.IndexCount)
            {
                case 1:
                    {
                        return OpenTK.Graphics.OpenGL.PrimitiveType.Points;
                    }
                case 2:
                    {
                        return OpenTK.Graphics.OpenGL.PrimitiveType.Lines;
                    }
                case 3:
                    {
                        return OpenTK.Graphics.OpenGL.PrimitiveType.Triangles;
                    }
                default:
                    {
                        return OpenTK.Graphics.OpenGL.PrimitiveType.Polygon;
                    }
            }
        }

        private Vector3D CalculatePolygonNormal(Mesh mesh, Face face)
        {
            Vector3D d = new Vector3D(0.0f, 0.0f, 0.0f);
            for (int i = 0; i < face.IndexCount; i++)
            {
                Vector3D vCurr = mesh.Vertices[face.Indices[i]];
                Vector3D vPlusOne = mesh.Vertices[face.Indices[(i + 1) % face.IndexCount]];

                d.X = d.X + (vCurr.Y - vPlusOne.Y) * (vCurr.Z + vPlusOne.Z);
                d.Y = d.Y + (vCurr.Z - vPlusOne.Z) * (vCurr.X + vPlusOne.X);
                d.Z = d.Z + (vCurr.X - vPlusOne.X) * (vCurr.Y + vPlusOne.Y);
            }
            d.Normalize();
            return d;
        }

        private Color4 mWireframeColor = Color4.Black;

        /// <summary>
        /// Starting at Smooth means a first Smooth frame skips InvalidateModel, but the list is
        /// still compiled because mDisplayListID is 0.
        /// </summary>
        private RenderMode mRenderMode = RenderMode.Smooth;
        private Scene mScene;

        private MaterialManager mMaterialManager;
        private FrameBufferHandler mFramebufferHandler;
        /// <summary>
        /// 0 means no display list exists; any other value is a list owned by this renderer.
        /// </summary>
        private int mDisplayListID;

        /// <summary>
        /// Set by SetupRenderingEnvironment and used for both the viewport and the projection's
        /// aspect ratio.
        /// </summary>
        private Size mViewportSize;
        private string mSceneFileFullPath;
    }
}
