/*
 * Loads a 3MF model from an open zip archive and its parsed model document into a list of nodes
 * ready for OpenGL rendering. Execute and ExecuteAsync run fixed stages in order. Textures come
 * first, because texture groups look their textures up by ID to build materials. Color and texture
 * groups come next, and their maps are handed to each LoadObjectWithMeshesAction. Build items are
 * last, and they recurse through component references. All stages share the ID-keyed maps, the
 * warnings list and the holder that receives created textures, materials, objects and nodes.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Connecter.IO;
using Connecter.Model;
using Sybelio.OpenGL;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    internal class LoadModelAction
    {
        #region Fields

        private readonly IActivityLogger mActivityLogger;
        private readonly IImagePreviewsGenerator mImagePreviewsGenerator;
        /// <summary>
        /// Receives GL textures, materials, objects and nodes as they are created; the holder is
        /// supplied by the caller.
        /// </summary>
        private readonly ObjectHolder mObjectDisposerInCaseOfError;
        /// <summary>
        /// Shared with each LoadObjectWithMeshesAction, so mesh-level and document-level warnings
        /// end up in the one list the caller passed in.
        /// </summary>
        private readonly List<string> mWarnings;
        private readonly ZipArchive mZipArchive;
        private readonly XDocument mDocument;
        private readonly CancellationToken mCancellation;
        /// <summary>
        /// Caches objects by ID so a build item or component that references an already loaded
        /// object reuses the same _3mfObject instead of loading its meshes again.
        /// </summary>
        private readonly Dictionary<long, _3mfObject> mIdToObjectMap = new Dictionary<long, _3mfObject>();
        /// <summary>
        /// Filled by the texture stage and read only when building texture group materials;
        /// textures whose entry is missing or whose load failed are absent.
        /// </summary>
        private readonly Dictionary<long, GlTexture2D> mIdToTextureMap = new Dictionary<long, GlTexture2D>();
        private readonly Dictionary<long, ColorGroup> mIdToColorGroupMap = new Dictionary<long, ColorGroup>();
        private readonly Dictionary<long, TextureGroup> mIdToTextureGroupMap = new Dictionary<long, TextureGroup>();
        /// <summary>
        /// IDs of the objects on the current recursion path in LoadObject, used to stop cycles in
        /// component references.
        /// </summary>
        private readonly HashSet<long> mObjectIDsBeingLoaded = new HashSet<long>();

        #endregion

        #region Constructors

        public LoadModelAction(IActivityLogger activityLogger, IImagePreviewsGenerator imagePreviewsGenerator, ObjectHolder objectDisposerInCaseOfError, List<string> warnings, ZipArchive zipArchive, XDocument document, CancellationToken cancellation)
        {
            this.mActivityLogger = activityLogger;
            this.mImagePreviewsGenerator = imagePreviewsGenerator;
            this.mObjectDisposerInCaseOfError = objectDisposerInCaseOfError;
            this.mWarnings = warnings;
            this.mZipArchive = zipArchive;
            this.mDocument = document;
            this.mCancellation = cancellation;
        }

        #endregion

        #region Public methods

        public IEnumerable<_3mfNode> Execute()
        {
            mActivityLogger.Measure("Load textures", LoadTextures);
            mActivityLogger.Measure("Load color groups", LoadColorGroups);
            mActivityLogger.Measure("Load texture groups", LoadTextureGroups);

            var listToReturn = mActivityLogger.Measure("Load nodes", () => LoadNodes());
            AddAdditionalWarnings(mDocument);
            return listToReturn;
        }

        /// <summary>
        /// Only the texture stage runs asynchronously; color groups, texture groups and nodes are
        /// still loaded synchronously after the await.
        /// </summary>
        public async Task<IEnumerable<_3mfNode>> ExecuteAsync()
        {
            await mActivityLogger.MeasureAsync("Load textures", LoadTexturesAsync);
            mActivityLogger.Measure("Load color groups", LoadColorGroups);
            mActivityLogger.Measure("Load texture groups", LoadTextureGroups);

            var listToReturn = mActivityLogger.Measure("Load nodes", () => LoadNodes());
            AddAdditionalWarnings(mDocument);
            return listToReturn;
        }

        #endregion

        #region Private methods

        private void LoadTextures()
        {
            foreach (var textureElement in mDocument.EnumerateTexture2DElements())
            {
                // Cancellation is checked once per texture, so a texture load already in progress
                // is not interrupted here.
                mCancellation.ThrowIfCancellationRequested();

                LoadTexture(textureElement);
            }
        }

        private async Task LoadTexturesAsync()
        {
            foreach (var textureElement in mDocument.EnumerateTexture2DElements())
            {
                mCancellation.ThrowIfCancellationRequested();

                await LoadTextureAsync(textureElement);
            }
        }

        private void LoadTextureGroups()
        {
            foreach (var textureGroupElement in mDocument.EnumerateTexture2DGroupElements())
            {
                mCancellation.ThrowIfCancellationRequested();

                // The group is built before the duplicate check, so the coordinates of a group
                // whose ID is already mapped are read and then discarded.
                var textureGroup = new TextureGroup(textureGroupElement.TryGetIDAttribute(), textureGroupElement.TexID());

                foreach (var textureCoordinateElement in textureGroupElement.EnumerateText2CoordElements())
                {
                    // Coordinates are appended in document order; their list index is what the
                    // triangle p1, p2 and p3 attributes refer to in LoadTriangles.
                    textureGroup.TextCoords.Add(new Vector2(textureCoordinateElement.U(), textureCoordinateElement.V()));
                }

                // The first group with a given ID wins; later duplicates get no material and are
                // not stored.
                if (!mIdToTextureGroupMap.ContainsKey(textureGroup.ID))
                {
                    mIdToTextureGroupMap.Add(textureGroup.ID, textureGroup);

                    GLMaterial material = null;

                    GlTexture2D texture2D = null;
                    // When the referenced texture is missing or failed to load, the group still
                    // gets a default material, so its triangles render untextured rather than
                    // being dropped.
                    if (mIdToTextureMap.TryGetValue(textureGroup.TextureID, out texture2D))
                    {
                        material = MaterialBuilder.BuildMaterial(texture2D);
                    }
                    else
                    {
                        material = MaterialBuilder.BuildDefaultMaterial();
                    }

                    textureGroup.Material = material;
                    mObjectDisposerInCaseOfError.Add(textureGroup.Material);
                }
            }
        }

        private void LoadTexture(XElement textureElement)
        {
            var textureEntry = GetTextureEntry(textureElement);

            if (textureEntry != null)
            {
                TextureLoadResult result = null;

                // The entry stream is disposed before FinalizeLoadTexture runs; only the loaded
                // result is kept.
                using (var outputStream = textureEntry.Open())
                {
                    result = CreateTextureLoader().LoadTextureFromStream(outputStream, FileExtensions.JPEG);
                }

                FinalizeLoadTexture(textureElement, result);
            }
        }

        private async Task LoadTextureAsync(XElement textureElement)
        {
            var textureEntry = GetTextureEntry(textureElement);

            if (textureEntry != null)
            {
                TextureLoadResult result = null;

                using (var outputStream = textureEntry.Open())
                {
                    result = await CreateTextureLoader().LoadTextureFromStreamAsync(outputStream, FileExtensions.JPEG);
                }

                FinalizeLoadTexture(textureElement, result);
            }
        }

        private ZipArchiveEntry GetTextureEntry(XElement textureElement)
        {
            var texturePath = textureElement.TryGetPathAttribute();

            // Trimming slashes maps a package path such as "/3D/Texture/a.png" to the zip entry
            // name "3D/Texture/a.png"; GetEntry returns null for a missing entry, and the texture
            // is then skipped.
            return mZipArchive.GetEntry(texturePath.Trim('/'));
        }

        private TextureLoader CreateTextureLoader()
        {
            // A new loader is made per texture; images are flipped vertically because OpenGL
            // texture rows start at the bottom, while image files start at the top.
            return new TextureLoader(mImagePreviewsGenerator, TextureLoadOptions.WithFlipImagesVertically());
        }

        private void FinalizeLoadTexture(XElement textureElement, TextureLoadResult result)
        {
            // Failed loads add no warning; the texture ID simply stays unmapped.
            if (result.IsSuccessful)
            {
                var textureID = textureElement.TryGetIDAttribute();
                mObjectDisposerInCaseOfError.Add(result.Texture);
                mIdToTextureMap.Add(textureID, result.Texture);
            }
        }

        private void LoadColorGroups()
        {
            foreach (var colorGroupElement in mDocument.EnumerateColorGroupElements())
            {
                mCancellation.ThrowIfCancellationRequested();

                LoadColorGroup(colorGroupElement);
            }
        }

        private void LoadColorGroup(XElement colorGroupElement)
        {
            var id = colorGroupElement.TryGetIDAttribute();
            // A repeated color group ID keeps the first group, and the duplicate's colors are not
            // read.
            if (!mIdToColorGroupMap.ContainsKey(id))
            {
                var colorGroup = new ColorGroup(id);

                foreach (var colorElement in colorGroupElement.EnumerateColorElements())
                {
                    var colorAttribute = colorElement.GetColorAttribute();
                    colorGroup.Colors.Add(colorAttribute);
                }

                mIdToColorGroupMap.Add(colorGroup.ID, colorGroup);
            }
        }

        /// <summary>
        /// Each build item becomes one top-level node; items whose object cannot be resolved yield
        /// null and are left out, so the result can be shorter than the build list.
        /// </summary>
        private List<_3mfNode> LoadNodes()
        {
            var nodes = new List<_3mfNode>();

            foreach (var objectReferencingElement in mDocument.EnumerateBuildItemElements())
            {
                mCancellation.ThrowIfCancellationRequested();

                var node = LoadObject(objectReferencingElement);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Resolves one build item or component element into a node, recursing into the object's
        /// components. It returns null when the referenced object is missing, when an external path
        /// has no matching entry, or when the object is already being loaded higher up the same
        /// path.
        /// </summary>
        private _3mfNode LoadObject(XElement objectReferencingElement)
        {
            _3mfNode node = null;

            var objectPath = objectReferencingElement.TryGetPathAttribute();
            var objectID = objectReferencingElement.TryGetObjectIDAttribute();

            // A path attribute means the object lives in another model part of the archive, not in
            // mDocument.
            if (objectPath.IsNotNullOrEmpty())
            {
                node = LoadObjectFromExternalFile(objectReferencingElement, objectPath, objectID);
            }
            else
            {
                var objectElement = mDocument.GetObjectElementByID(objectID);

                // HashSet.Add returns false when the ID is already on the recursion path, for
                // example object 1 with a component pointing back to object 1; the node then stays
                // null and the recursion ends.
                if (objectElement != null && mObjectIDsBeingLoaded.Add(objectID))
                {
                    try
                    {
                        var obj = GetOrLoadObjectWithMeshes(objectElement);
                        // The node carries the referencing element's transform, so one cached
                        // object can be placed several times with different transforms.
                        node = new _3mfNode(obj, objectReferencingElement.GetTransformAttribute());
                        mObjectDisposerInCaseOfError.Add(node);

                        // components
                        foreach (var componentElement in objectElement.EnumerateComponentElements())
                        {
                            // Components are resolved by the same method as build items, reading
                            // the same path, object ID and transform attributes.
                            var childNode = LoadObject(componentElement);
                            node.AddChild(childNode);
                        }
                    }
                    finally
                    {
                        // Removing the ID on exit, even after an exception, limits the guard to
                        // ancestors, so the same object may still appear as a sibling or under
                        // another build item.
                        mObjectIDsBeingLoaded.Remove(objectID);
                    }
                }
            }

            return node;
        }

        private _3mfNode LoadObjectFromExternalFile(XElement objectReferencingElement, string objectPath, long objectID)
        {
            _3mfNode node = null;

            // Same leading-slash trimming as for texture entries.
            var entry = mZipArchive.GetEntry(objectPath.Trim('/'));
            if (entry != null)
            {
                // The external part is parsed anew on each call, and its object is not cached in
                // mIdToObjectMap.
                var document = entry.LoadToXDocument(LoadOptions.PreserveWhitespace | LoadOptions.SetBaseUri);
                var objectElement = document.GetObjectElementByID(objectID);

                if (objectElement != null)
                {
                    // The external object resolves texture group IDs against maps built from the
                    // main document, not from the external part.
                    var action = new LoadObjectWithMeshesAction(this.mActivityLogger, this.mObjectDisposerInCaseOfError, objectElement, mWarnings, mIdToColorGroupMap, mIdToTextureGroupMap);
                    var obj = action.Execute();

                    node = new _3mfNode(obj, objectReferencingElement.GetTransformAttribute());
                    mObjectDisposerInCaseOfError.Add(node);
                }
            }

            return node;
        }

        private _3mfObject GetOrLoadObjectWithMeshes(XElement objectElement)
        {
            var id = objectElement.TryGetIDAttribute();
            _3mfObject obj = null;

            if (!mIdToObjectMap.TryGetValue(id, out obj))
            {
                var action = new LoadObjectWithMeshesAction(this.mActivityLogger, this.mObjectDisposerInCaseOfError, objectElement, mWarnings, mIdToColorGroupMap, mIdToTextureGroupMap);
                obj = action.Execute(); 

                mIdToObjectMap.Add(obj.ObjectID, obj);
            }

            return obj;
        }

        /// <summary>
        /// Runs after the nodes are loaded; each listed feature found in the document adds one
        /// message to the shared warnings list and to the activity log.
        /// </summary>
        private void AddAdditionalWarnings(XDocument document)
        {
            if (document.HasColorGroups())
            {
                var warning = "The color groups feature is not supported";
                mWarnings.Add(warning);
                mActivityLogger.AddActivity("WARN: {0}", warning);
            }

            if (document.HasSliceStacks())
            {
                var warning = "The slice stacks feature is not supported";
                mWarnings.Add(warning);
                mActivityLogger.AddActivity("WARN: {0}", warning);
            }

            if (document.HasBaseMaterial())
            {
                var warning = "The base material feature is not supported";
                mWarnings.Add(warning);
                mActivityLogger.AddActivity("WARN: {0}", warning);
            }
        }

        #endregion
    }
}
