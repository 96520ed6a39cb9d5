/*
 * Builds an in-memory glTF scene ready for OpenGL drawing from a file read through a
 * GltfFileReader. Run and RunAsync read the metadata and reject unsupported versions, invalid
 * formats and unsupported extensions. They then walk each scene's root nodes depth first, turning
 * every referenced mesh primitive into a GL vertex buffer with an optional material. Vertex
 * attributes are bound to shader slots taken from the load parameters, and normals and white
 * colors are generated when the file lacks them. Meshes are cached by index so nodes that share a
 * mesh share one GltfMesh, and a camera and main light are fitted to the bounding box once all
 * roots are added.
 */
using Connecter;
using Connecter.Components.ModelsVisualizer;
using Connecter.Components.ModelsVisualizer.Gltf;
using Sybelio.Graphics;
using sybelio.IO;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    using Boolean = System.Boolean;
    /// <summary>
    /// Per-load state lives in instance fields (Scene, the mesh cache and the recursion path set),
    /// and the sync and async paths read and write the same fields.
    /// </summary>
    internal class GltfSceneLoader
    {
        /// <summary>
        /// Pairs the vertex buffer slots built for one primitive with its POSITION data, which the
        /// mesh chunk keeps next to the GPU buffer. Vertices is null when the primitive has no
        /// POSITION attribute.
        /// </summary>
        private class GetSlotsResult
        {
            public readonly List<GLVertexBufferSlot> Slots;
            public readonly IReadOnlyList<Vector3> Vertices;

            public GetSlotsResult(List<GLVertexBufferSlot> slots, IReadOnlyList<Vector3> vertices)
            {
                Slots = slots;
                Vertices = vertices;
            }
        }

        private readonly GltfFileReader mGltfFileReader;
        /// <summary>
        /// Created in the constructor from the same reader, so materials resolve against the same
        /// file as the geometry.
        /// </summary>
        private readonly GltfPbrMaterialLoader mMaterialLoader;

        /// <summary>
        /// Supplies the file path, the cancellation token, the viewport, the load options and the
        /// slot location each vertex attribute is bound to.
        /// </summary>
        private readonly GltfSceneLoadParams mParams;
        /// <summary>
        /// Mesh cache keyed by glTF mesh index and filled during node loading. A mesh referenced by
        /// several nodes is read and turned into vertex buffers only once, and every such node
        /// receives the same GltfMesh instance.
        /// </summary>
        private readonly Dictionary<Int32, GltfMesh> mLoadedMeshes = new Dictionary<Int32, GltfMesh>();
        /// <summary>
        /// Indices of nodes on the current recursion path that have a Children array. Reaching one
        /// of them again while it is still on the path means the hierarchy loops.
        /// </summary>
        private readonly HashSet<Int32> mNodesBeingLoaded = new HashSet<Int32>();

        /// <summary>
        /// Replaced with a fresh GltfScene at the start of each load and null before the first one.
        /// </summary>
        public GltfScene Scene { get; private set; }
        public AnimationInfo AnimationInfo { get; private set; }

        /// <summary>
        /// Overload that creates the reader itself from the file system and the FilePath in the
        /// parameters.
        /// </summary>
        public GltfSceneLoader(IFileSystem fileSystem, GltfSceneLoadParams prms)
            : this(new GltfFileReader(fileSystem, prms.FilePath), prms)
        {
        }

        public GltfSceneLoader(GltfFileReader gltfFileReader, GltfSceneLoadParams prms)
        {
            mGltfFileReader = gltfFileReader;
            mParams = prms;
            mMaterialLoader = new GltfPbrMaterialLoader(mGltfFileReader);

            AnimationInfo = AnimationInfo.None;
        }

        /// <summary>
        /// A metadata failure or an unsupported extension comes back as a failed result rather than
        /// an exception. Exceptions raised while loading the scene, including cancellation, reach
        /// the caller unchanged.
        /// </summary>
        public GltfSceneLoadResult Run()
        {
            try
            {
                GltfSceneLoadResult result = null;

                ReadGltfMetadataResult readGltfMetadataResult = mGltfFileReader.ReadGltfMetadata();
                if (readGltfMetadataResult.IsSuccessful)
                {
                    GltfMetadata gltfMetadata = readGltfMetadataResult.GltfMetadata;

                    // A non-empty string from the validator marks unsupported extensions in use,
                    // and it becomes the detail of the failed result.
                    string unsupportedExtensionsUsed = GltfValidator.ValidateGltfExtensionsUsed(gltfMetadata);
                    if (StringUtil.IsNotNullOrEmpty(unsupportedExtensionsUsed))
                    {
                        result = GltfSceneLoadResult.Failed(GltfSceneLoadStatus.UnsupportedExtension, unsupportedExtensionsUsed);
                    }
                    else
                    {
                        // LoadScene assigns Scene, which the success result then wraps, so this
                        // order must hold.
                        LoadScene(gltfMetadata);
                        result = GltfSceneLoadResult.Successful(Scene);
                    }
                }
                else
                {
                    result = ReadGltfMetadataFailed(readGltfMetadataResult);
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same sequence as Run, but awaits the metadata read and the node, mesh and
        /// material loads.
        /// </summary>
        public async Task<GltfSceneLoadResult> RunAsync()
        {
            try
            {
                GltfSceneLoadResult result = null;

                ReadGltfMetadataResult readGltfMetadataResult = await mGltfFileReader.ReadGltfMetadataAsync();
                if (readGltfMetadataResult.IsSuccessful)
                {
                    GltfMetadata gltfMetadata = readGltfMetadataResult.GltfMetadata;

                    string unsupportedExtensionsUsed = GltfValidator.ValidateGltfExtensionsUsed(gltfMetadata);
                    if (StringUtil.IsNotNullOrEmpty(unsupportedExtensionsUsed))
                    {
                        result = GltfSceneLoadResult.Failed(GltfSceneLoadStatus.UnsupportedExtension, unsupportedExtensionsUsed);
                    }
                    else
                    {
                        await LoadSceneAsync(gltfMetadata);

                        result = GltfSceneLoadResult.Successful(Scene);
                    }
                }
                else
                {
                    result = ReadGltfMetadataFailed(readGltfMetadataResult);
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps the two recognised metadata failure statuses to results carrying error messages.
        /// Any other status leaves the result null.
        /// </summary>
        private GltfSceneLoadResult ReadGltfMetadataFailed(ReadGltfMetadataResult readGltfMetadataResult)
        {
            GltfSceneLoadResult result = null;

            switch (readGltfMetadataResult.Status)
            {
                case ReadGltfMetadataStatus.UnsupportedVersion:
                    result = GltfSceneLoadResult.UnsupportedVersion(ErrorMessages.InteractiveViewer.UnsupportedGltfVersion(readGltfMetadataResult.GltfVersion));
                    break;

                case ReadGltfMetadataStatus.InvalidFormat:
                    result = GltfSceneLoadResult.InvalidFormat(ErrorMessages.InteractiveViewer.InvalidFormat);
                    break;
            }

            return result;
        }

        private void LoadScene(GltfMetadata gltfMetadata)
        {
            // The scene must exist before any node is loaded, because every GltfNode is
            // constructed with a reference to it.
            Scene = new GltfScene();

            IEnumerable<Int32> rootNodeIndicesToLoad = GetValidRootNodeIndicesToLoad(gltfMetadata);

            // This is the only cancellation check in this class. It runs once, after the root list
            // is built and before any mesh data is read, so a request made during node loading is
            // not observed here.
            mParams.Cancellation.ThrowIfCancellationRequested();

            foreach (Int32 nodeIndex in rootNodeIndicesToLoad)
            {
                GltfNode node = LoadNode(gltfMetadata, nodeIndex);
                Scene.AddRootNode(node);
            }

            // The box is read only after every root has been added, so the camera and light are
            // fitted to everything that was loaded.
            AxisAlignedBoundingBox boundingBox = Scene.BoundingBox;

            Scene.Camera = CameraInitializer.CreateCamera(mParams.Viewport, boundingBox);
            Scene.ChangeMainLight(LightInitializer.CreateLight(boundingBox));
        }

        private async Task LoadSceneAsync(GltfMetadata gltfMetadata)
        {
            Scene = new GltfScene();

            // Root selection itself is synchronous; the async path runs it on the thread pool.
            IEnumerable<Int32> rootNodeIndicesToLoad = await GetValidRootNodeIndicesToLoadAsync(gltfMetadata);

            mParams.Cancellation.ThrowIfCancellationRequested();

            foreach (Int32 nodeIndex in rootNodeIndicesToLoad)
            {
                GltfNode node = await LoadNodeAsync(gltfMetadata, nodeIndex);
                Scene.AddRootNode(node);
            }

            AxisAlignedBoundingBox boundingBox = Scene.BoundingBox;

            Scene.Camera = CameraInitializer.CreateCamera(mParams.Viewport, boundingBox);
            Scene.ChangeMainLight(LightInitializer.CreateLight(boundingBox));
        }

        private void LoadAnimations(GltfMetadata gltfMetadata)
        {
            for (Int32 i = 0; i < gltfMetadata.Animations.Length; i++)
            {
                GltfAnimationMetadata animationMetadata = gltfMetadata.Animations[i];

                LoadAnimation(gltfMetadata, animationMetadata);
            }
        }

        private void LoadAnimation(GltfMetadata gltfMetadata, GltfAnimationMetadata animationMetadata)
        {
            GltfAnimation animation = new GltfAnimation();

            for (Int32 i = 0; i < animationMetadata.Samplers.Length; i++)
            {
                GltfAnimationSamplerMetadata sampler = animationMetadata.Samplers[i];
                GltfAccessorMetadata inputAccessor = gltfMetadata.Accessors[sampler.Input];
                GltfAccessorMetadata outputAccessor = gltfMetadata.Accessors[sampler.Output];

                IReadOnlyList<Single> input = mGltfFileReader.ReadFloats(inputAccessor);   // Time
                IReadOnlyList<Single> output = mGltfFileReader.ReadFloats(outputAccessor);  // Values

                GltfAnimationSampler gltfAnimationSampler = new GltfAnimationSampler()
                {
                    Input = input.ToArray(),
                    Output = output.ToArray()
                };

                animation.Samplers.Add(gltfAnimationSampler);
            }

            for (Int32 i = 0; i < animationMetadata.Channels.Length; i++)
            {
                GltfAnimationChannelMetadata channel = animationMetadata.Channels[i];

                GltfAnimationChannel gltfAnimationChannel = new GltfAnimationChannel()
                {
                    Path = channel.Target.Path,
                    NodeIndex = channel.Target.Node.Value,
                    Sampler = animation.Samplers[channel.Sampler]
                };

                animation.Channels.Add(gltfAnimationChannel);
            }

            Scene.Animations.Add(animation);
        }

        /// <summary>
        /// Collects root nodes from every scene in the file, not just one, keeping only those that
        /// have a mesh or at least one child. For example, scene nodes [0, 3], where node 0 has a
        /// mesh and node 3 has neither a mesh nor children (or an empty Children array), yield [0].
        /// A node listed by two scenes appears twice and is loaded twice.
        /// </summary>
        private IEnumerable<Int32> GetValidRootNodeIndicesToLoad(GltfMetadata gltfMetadata)
        {
            List<Int32> nodeIndicesToLoad = new List<Int32>();

            foreach (GltfSceneMetadata sceneMetadata in gltfMetadata.Scenes)
            {
                foreach (Int32 nodeIndex in sceneMetadata.Nodes)
                {
                    GltfNodeMetadata nodeMetadata = gltfMetadata.Nodes[nodeIndex];

                    if ((nodeMetadata.Mesh != null) || ((nodeMetadata.Children != null) && nodeMetadata.Children.Any()))
                    {
                        nodeIndicesToLoad.Add(nodeIndex);
                    }
                }
            }

            return nodeIndicesToLoad;
        }

        private Task<IEnumerable<Int32>> GetValidRootNodeIndicesToLoadAsync(GltfMetadata gltfMetadata)
        {
            return Task.Run<IEnumerable<Int32>>(() => GetValidRootNodeIndicesToLoad(gltfMetadata));
        }

        /// <summary>
        /// Builds one node and, depth first, its whole subtree, adding children in the order of the
        /// metadata's Children array.
        /// </summary>
        private GltfNode LoadNode(GltfMetadata gltfMetadata, Int32 nodeIndex)
        {
            GltfNodeMetadata nodeMetadata = gltfMetadata.Nodes[nodeIndex];

            Int32? meshIndex = nodeMetadata.Mesh;
            GltfMesh mesh = null;
            // On a cache hit TryGetValue already fills mesh, so the read only runs on a miss. A
            // node without a mesh index keeps a null mesh.
            if ((meshIndex != null) && !mLoadedMeshes.TryGetValue(meshIndex.Value, out mesh))
            {
                GltfMeshMetadata meshMetadata = gltfMetadata.Meshes[meshIndex.Value];

                mesh = LoadMesh(gltfMetadata, meshMetadata);

                mLoadedMeshes.Add(meshIndex.Value, mesh);
            }

            GltfNode node = new GltfNode(nodeIndex, nodeMetadata, Scene, mesh);
            
            // Only nodes with a Children array are tracked, since a node without children cannot
            // close a loop.
            if (nodeMetadata.Children != null)
            {
                // Example: node 0 lists child 1 and node 1 lists child 0. Loading 0 adds 0 and
                // recurses into 1; node 1 adds 1 and recurses into 0, where Add returns false and
                // the FormatException is thrown.
                if (!mNodesBeingLoaded.Add(nodeIndex))
                {
                    throw new FormatException("glTF node hierarchy contains a cycle at node " + nodeIndex + ".");
                }

                try
                {
                    foreach (Int32 childIndex in nodeMetadata.Children)
                    {
                        GltfNode childNode = LoadNode(gltfMetadata, childIndex);
                        node.AddChild(childNode);
                    }
                }
                finally
                {
                    // Removing the node in finally limits the set to the current path, even when a
                    // child throws. A subtree reached through two different parents without a loop
                    // therefore loads again as a separate GltfNode instead of being reported as a
                    // cycle.
                    mNodesBeingLoaded.Remove(nodeIndex);
                }
            }

            return node;
        }

        /// <summary>
        /// Async counterpart of LoadNode. Children are awaited one after another, so the mesh cache
        /// and the path set are used in the same order as on the sync path.
        /// </summary>
        private async Task<GltfNode> LoadNodeAsync(GltfMetadata gltfMetadata, Int32 nodeIndex)
        {
            GltfNodeMetadata nodeMetadata = gltfMetadata.Nodes[nodeIndex];

            Int32? meshIndex = nodeMetadata.Mesh;
            GltfMesh mesh = null;
            if ((meshIndex != null) && !mLoadedMeshes.TryGetValue(meshIndex.Value, out mesh))
            {
                GltfMeshMetadata meshMetadata = gltfMetadata.Meshes[meshIndex.Value];

                mesh = await LoadMeshAsync(gltfMetadata, meshMetadata);

                mLoadedMeshes.Add(meshIndex.Value, mesh);
            }

            GltfNode node = new GltfNode(nodeIndex, nodeMetadata, Scene, mesh);

            if (nodeMetadata.Children != null)
            {
                if (!mNodesBeingLoaded.Add(nodeIndex))
                {
                    throw new FormatException("glTF node hierarchy contains a cycle at node " + nodeIndex + ".");
                }

                try
                {
                    foreach (Int32 childIndex in nodeMetadata.Children)
                    {
                        GltfNode childNode = await LoadNodeAsync(gltfMetadata, childIndex);
                        node.AddChild(childNode);
                    }
                }
                finally
                {
                    mNodesBeingLoaded.Remove(nodeIndex);
                }
            }

            return node;
        }

        /// <summary>
        /// Produces one chunk per primitive. Indices are read first because normal generation
        /// inside GetSlots needs them; then come the slots, the optional material and a static-draw
        /// vertex buffer built from the indices and slots.
        /// </summary>
        private GltfMesh LoadMesh(GltfMetadata gltfMetadata, GltfMeshMetadata meshMetadata)
        {
            GltfMesh mesh = new GltfMesh();
            // Morph weights are taken directly from the mesh metadata.
            mesh.Weights = meshMetadata.Weights;

            foreach (GltfPrimitiveMetadata primitiveMetadata in meshMetadata.Primitives)
            {
                IReadOnlyList<Int32> indices = mGltfFileReader.ReadIndices(primitiveMetadata);

                GetSlotsResult result = GetSlots(gltfMetadata, primitiveMetadata, indices);

                IMaterial material = null;
                // When the load options skip materials, the chunk is created with a null material.
                if (mParams.LoadOptions.ShouldLoadMaterial())
                {
                    material = mMaterialLoader.LoadMaterial(primitiveMetadata);
                }

                GLVertexBuffer buffer = new GLVertexBuffer(
                    GetPrimitiveType(primitiveMetadata),
                    BufferUsageHint.StaticDraw,
                    indices,
                    result.Slots
                );

                Boolean usesMorphTargets = result.Slots.Any(s => s.SlotType == GLVertexBufferSlotType.TextureCoords);
                mesh.AddChunk(new GltfMeshChunk(material, buffer, result.Vertices, usesMorphTargets));
            }

            return mesh;
        }

        /// <summary>
        /// Async counterpart of LoadMesh, with the same per-primitive order.
        /// </summary>
        private async Task<GltfMesh> LoadMeshAsync(GltfMetadata gltfMetadata, GltfMeshMetadata meshMetadata)
        {
            GltfMesh mesh = new GltfMesh();
            mesh.Weights = meshMetadata.Weights;

            foreach (GltfPrimitiveMetadata primitiveMetadata in meshMetadata.Primitives)
            {
                IReadOnlyList<Int32> indices = await mGltfFileReader.ReadIndicesAsync(primitiveMetadata);

                GetSlotsResult result = await GetSlotsAsync(gltfMetadata, primitiveMetadata, indices);

                IMaterial material = null;
                if (mParams.LoadOptions.ShouldLoadMaterial())
                {
                    material = await mMaterialLoader.LoadMaterialAsync(primitiveMetadata);
                }

                GLVertexBuffer buffer = new GLVertexBuffer(
                    GetPrimitiveType(primitiveMetadata),
                    BufferUsageHint.StaticDraw,
                    indices,
                    result.Slots
                );

                Boolean usesMorphTargets = result.Slots.Any(s => s.SlotType == GLVertexBufferSlotType.TextureCoords);
                mesh.AddChunk(new GltfMeshChunk(material, buffer, result.Vertices, usesMorphTargets));
            }

            return mesh;
        }

        private void AddMorphTargets(GltfMetadata gltfMetadata, GltfPrimitiveMetadata primitiveMetadata, List<GLVertexBufferSlot> slots)
        {
            Int32 targetsPositionIndex = 3;

            foreach (Dictionary<String, Int32> target in primitiveMetadata.Targets)
            {
                foreach (KeyValuePair<String, Int32> entry in target)
                {
                    String attributeType = entry.Key;
                    Int32 accessorIndex = entry.Value;
                    GltfAccessorMetadata accessor = gltfMetadata.Accessors[accessorIndex];

                    if (String.Equals(attributeType, "POSITION"))
                    {
                        IReadOnlyList<Vector3> data = mGltfFileReader.ReadVector3s(accessor);
                        slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Other, targetsPositionIndex++, data));
                    }
                }
            }
        }

        /// <summary>
        /// Maps each recognised attribute to a slot at the location given by SlotsConfiguration.
        /// Names are compared with ordinal, case-sensitive equality, and any other attribute, for
        /// example TANGENT, is ignored. TEXCOORD_1 and COLOR_0 are not even read unless the
        /// configuration provides a slot for them.
        /// </summary>
        private GetSlotsResult GetSlots(GltfMetadata gltfMetadata, GltfPrimitiveMetadata primitiveMetadata, IReadOnlyList<Int32> indices)
        {
            IReadOnlyList<Vector3> positions = null;
            List<GLVertexBufferSlot> slots = new List<GLVertexBufferSlot>();

            foreach (KeyValuePair<String, Int32> entry in primitiveMetadata.Attributes)
            {
                String attributeType = entry.Key;
                Int32 accessorIndex = entry.Value;

                GltfAccessorMetadata accessor = gltfMetadata.Accessors[accessorIndex];

                // Positions are kept separately as well, because the result hands them to the mesh
                // chunk along with the slot.
                if (String.Equals(attributeType, "POSITION"))
                {
                    positions = mGltfFileReader.ReadVector3s(accessor);
                    slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, mParams.SlotsConfiguration.Position, positions));
                }
                else if (String.Equals(attributeType, "NORMAL"))
                {
                    IReadOnlyList<Vector3> normals = mGltfFileReader.ReadVector3s(accessor);
                    slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, mParams.SlotsConfiguration.Normal, normals));
                }
                else if (String.Equals(attributeType, "TEXCOORD_0"))
                {
                    IReadOnlyList<Vector2> texCoords0 = mGltfFileReader.ReadVector2s(accessor);
                    slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, mParams.SlotsConfiguration.TexCoords0, texCoords0));
                }
                else if (String.Equals(attributeType, "TEXCOORD_1"))
                {
                    if (mParams.SlotsConfiguration.SupportsTexCoords1)
                    {
                        IReadOnlyList<Vector2> texCoords1 = mGltfFileReader.ReadVector2s(accessor);
                        slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, mParams.SlotsConfiguration.TexCoords1, texCoords1));
                    }
                }
                else if (String.Equals(attributeType, "COLOR_0"))
                {
                    if (mParams.SlotsConfiguration.SupportsColors)
                    {
                        slots.Add(LoadColorSlot(accessor));
                    }
                }
            }

            // Runs after all attributes so it can see whether NORMAL or COLOR_0 produced slots.
            // The POSITION slot must already be in the list at this point.
            AddMissingSlots(indices, slots);

            return new GetSlotsResult(slots, positions);
        }

        /// <summary>
        /// Async counterpart of GetSlots, with the same attribute rules.
        /// </summary>
        private async Task<GetSlotsResult> GetSlotsAsync(GltfMetadata gltfMetadata, GltfPrimitiveMetadata primitiveMetadata, IReadOnlyList<Int32> indices)
        {
            IReadOnlyList<Vector3> positions = null;
            List<GLVertexBufferSlot> slots = new List<GLVertexBufferSlot>();

            foreach (KeyValuePair<String, Int32> entry in primitiveMetadata.Attributes)
            {
                String attributeType = entry.Key;
                Int32 accessorIndex = entry.Value;

                GltfAccessorMetadata accessor = gltfMetadata.Accessors[accessorIndex];

                if (String.Equals(attributeType, "POSITION"))
                {
                    // ConfigureAwait(false) lets the remaining reads continue without returning to
                    // the caller's synchronization context.
                    positions = await mGltfFileReader.ReadVector3sAsync(accessor).ConfigureAwait(false);
                    slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, mParams.SlotsConfiguration.Position, positions));
                }
                else if (String.Equals(attributeType, "NORMAL"))
                {
                    IReadOnlyList<Vector3> normals = await mGltfFileReader.ReadVector3sAsync(accessor).ConfigureAwait(false);
                    slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, mParams.SlotsConfiguration.Normal, normals));
                }
                else if (String.Equals(attributeType, "TEXCOORD_0"))
                {
                    IReadOnlyList<Vector2> texCoords0 = await mGltfFileReader.ReadVector2sAsync(accessor).ConfigureAwait(false);
                    slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, mParams.SlotsConfiguration.TexCoords0, texCoords0));
                }
                else if (String.Equals(attributeType, "TEXCOORD_1"))
                {
                    if (mParams.SlotsConfiguration.SupportsTexCoords1)
                    {
                        IReadOnlyList<Vector2> texCoords1 = await mGltfFileReader.ReadVector2sAsync(accessor).ConfigureAwait(false);
                        slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, mParams.SlotsConfiguration.TexCoords1, texCoords1));
                    }
                }
                else if (String.Equals(attributeType, "COLOR_0"))
                {
                    if (mParams.SlotsConfiguration.SupportsColors)
                    {
                        GLVertexBufferSlot slot = await LoadColorSlotAsync(accessor).ConfigureAwait(false);
                        slots.Add(slot);
                    }
                }
            }

            AddMissingSlots(indices, slots);

            return new GetSlotsResult(slots, positions);
        }

        /// <summary>
        /// Completes the attribute set so every primitive has normals and, when the configuration
        /// has a color slot, colors. Both generators take vertices from the Vertices slot, and
        /// First throws InvalidOperationException if the primitive had no POSITION attribute.
        /// </summary>
        private void AddMissingSlots(IReadOnlyList<Int32> indices, List<GLVertexBufferSlot> slots)
        {
            Boolean hasNormals = slots.Any(s => s.SlotType == GLVertexBufferSlotType.Normals);
            if (!hasNormals)
            {
                AddNormals(slots, indices);
            }

            if (mParams.SlotsConfiguration.SupportsColors)
            {
                Boolean hasColors = slots.Any(s => s.SlotType == GLVertexBufferSlotType.Colors);
                if (!hasColors)
                {
                    AddDefaultColors(slots);
                }
            }
        }

        /// <summary>
        /// Reads COLOR_0 as RGB or RGBA depending on the accessor's element type and binds it to
        /// the configured color slot. For any other element type the returned slot is null.
        /// </summary>
        private GLVertexBufferSlot LoadColorSlot(GltfAccessorMetadata accessor)
        {
            GLVertexBufferSlot slot = null;

            if (accessor.Type == GltfElementDataType.VEC3)
            {
                IReadOnlyList<Vector3> colors = mGltfFileReader.ReadVector3s(accessor);
                slot = GLVertexBufferSlot.Create(GLVertexBufferSlotType.Colors, mParams.SlotsConfiguration.Colors, colors);

            }
            else if (accessor.Type == GltfElementDataType.VEC4)
            {
                IReadOnlyList<Vector4> colors = mGltfFileReader.ReadVector4s(accessor);
                slot = GLVertexBufferSlot.Create(GLVertexBufferSlotType.Colors, mParams.SlotsConfiguration.Colors, colors);
            }

            return slot;
        }

        /// <summary>
        /// Async counterpart of LoadColorSlot, with the same element-type rule.
        /// </summary>
        private async Task<GLVertexBufferSlot> LoadColorSlotAsync(GltfAccessorMetadata accessor)
        {
            GLVertexBufferSlot slot = null;

            if (accessor.Type == GltfElementDataType.VEC3)
            {
                IReadOnlyList<Vector3> colors = await mGltfFileReader.ReadVector3sAsync(accessor);
                slot = GLVertexBufferSlot.Create(GLVertexBufferSlotType.Colors, mParams.SlotsConfiguration.Colors, colors);

            }
            else if (accessor.Type == GltfElementDataType.VEC4)
            {
                IReadOnlyList<Vector4> colors = await mGltfFileReader.ReadVector4sAsync(accessor);
                slot = GLVertexBufferSlot.Create(GLVertexBufferSlotType.Colors, mParams.SlotsConfiguration.Colors, colors);
            }

            return slot;
        }

        private void AddTexCoords(List<GLVertexBufferSlot> slots, IReadOnlyList<Int32> indices)
        {
            IReadOnlyList<Vector3> vertices = ((GLVertexBufferSlot<Vector3>)slots.First(s => s.SlotType == GLVertexBufferSlotType.Vertices)).Data;

            int index = 0;
            int indicesCount = indices.Count > 0 ? indices.Count / 3 : vertices.Count / 3;

            List<Vector2> texCoords = new List<Vector2>();
            for (int i = 0; i < vertices.Count; ++i)
            {
                texCoords.Add(new Vector2(0));
            }

            for (int i = 0; i < indicesCount; ++i)
            {
                int v1Index, v2Index, v3Index;
                if (indices.Count > 0)
                {
                    v1Index = indices[index++];
                    v2Index = indices[index++];
                    v3Index = indices[index++];
                }
                else
                {
                    v1Index = index++;
                    v2Index = index++;
                    v3Index = index++;
                }

                Vector3 v1 = vertices[v1Index];
                Vector3 v2 = vertices[v2Index];
                Vector3 v3 = vertices[v3Index];

                Vector3 u = v2 - v1;
                Vector3 v = v3 - v1;
                Vector3.Cross(u, v).Normalize();

                texCoords[v1Index] = new Vector2(0);
                texCoords[v2Index] = new Vector2(0);
            }

            slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, mParams.SlotsConfiguration.TexCoords0, texCoords));
        }

        /// <summary>
        /// Generates flat per-face normals. Indices are read three at a time as independent
        /// triangles, or, when the index list is empty, consecutive vertices are grouped in threes.
        /// </summary>
        private void AddNormals(List<GLVertexBufferSlot> slots, IReadOnlyList<Int32> indices)
        {
            // The Vertices slot is cast to its Vector3 form to reach the positions read from
            // POSITION.
            IReadOnlyList<Vector3> vertices = ((GLVertexBufferSlot<Vector3>)slots.First(s => s.SlotType == GLVertexBufferSlotType.Vertices)).Data;

            int index = 0;
            // Leftover indices or vertices are ignored. For example, 7 vertices with no indices
            // give 2 triangles, and the seventh vertex keeps a zero normal.
            int indicesCount = indices.Count > 0 ? indices.Count / 3 : vertices.Count / 3;

            List<Vector3> normals = new List<Vector3>();
            // Pre-filled with zeros so the list matches the vertex count and can be written by
            // index.
            for (int i = 0; i < vertices.Count; ++i)
            {
                normals.Add(new Vector3(0));
            }

            for (int i = 0; i < indicesCount; ++i)
            {
                int v1Index, v2Index, v3Index;
                if (indices.Count > 0)
                {
                    v1Index = indices[index++];
                    v2Index = indices[index++];
                    v3Index = indices[index++];
                }
                else
                {
                    v1Index = index++;
                    v2Index = index++;
                    v3Index = index++;
                }

                Vector3 v1 = vertices[v1Index];
                Vector3 v2 = vertices[v2Index];
                Vector3 v3 = vertices[v3Index];

                Vector3 u = v2 - v1;
                Vector3 v = v3 - v1;
                // Example: v1 = (0,0,0), v2 = (1,0,0) and v3 = (0,1,0) give u = (1,0,0) and v =
                // (0,1,0), whose cross product is (0,0,1). Counter-clockwise winding therefore
                // yields a normal facing the viewer.
                Vector3 normal = Vector3.Cross(u, v);
                normal.Normalize();

                // A vertex shared by several triangles keeps the normal of the last triangle
                // processed, not an average.
                normals[v1Index] = normal;
                normals[v2Index] = normal;
                normals[v3Index] = normal;
            }

            slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, mParams.SlotsConfiguration.Normal, normals));
        }

        /// <summary>
        /// Adds one opaque white (1,1,1,1) RGBA entry per vertex, so the color slot has the same
        /// count as the positions.
        /// </summary>
        private void AddDefaultColors(List<GLVertexBufferSlot> slots)
        {
            IReadOnlyList<Vector3> vertices = ((GLVertexBufferSlot<Vector3>)slots.First(s => s.SlotType == GLVertexBufferSlotType.Vertices)).Data;

            List<Vector4> colors = new List<Vector4>();
            for (int i = 0; i < vertices.Count; ++i)
            {
                colors.Add(new Vector4(1.0f));
            }

            slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Colors, mParams.SlotsConfiguration.Colors, colors));
        }

        /// <summary>
        /// Translates the glTF primitive mode into an OpenTK PrimitiveType. Any mode not listed,
        /// including TRIANGLES, becomes Triangles.
        /// </summary>
        private PrimitiveType GetPrimitiveType(GltfPrimitiveMetadata primitiveMetadata)
        {
            switch (primitiveMetadata.Mode)
            {
                case GltfPrimitiveMode.LINES:
                    return PrimitiveType.Lines;

                case GltfPrimitiveMode.LINE_LOOP:
                    return PrimitiveType.LineLoop;

                case GltfPrimitiveMode.LINE_STRIP:
                    return PrimitiveType.LineStrip;

                case GltfPrimitiveMode.TRIANGLE_STRIP:
                    return PrimitiveType.TriangleStrip;

                case GltfPrimitiveMode.TRIANGLE_FAN:
                    return PrimitiveType.TriangleFan;

                default:
                    return PrimitiveType.Triangles;
            }
        }
    }
}
