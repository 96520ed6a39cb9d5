/*
 * Turns one 3MF object element into a _3mfObject whose meshes are split into drawable parts with
 * GPU vertex buffers. For each mesh, triangles are grouped by their property ID into parts that
 * share the mesh's vertex and per-vertex normal arrays but have their own index list, texture
 * coordinates and material. Beams become one extra part drawn as lines. Each vertex normal is the
 * normalized sum of the unit normals of the triangles that touch it. Texture groups come from the
 * caller's map, which must be filled before Execute is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Connecter.IO;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    internal class LoadObjectWithMeshesAction
    {
        #region Fields

        private readonly IActivityLogger mActivityLogger;
        private readonly ObjectHolder mObjectDisposerInCaseOfError;
        private readonly XElement mObjectElement;
        private readonly List<string> mWarnings;
        private readonly Dictionary<long, ColorGroup> mIdToColorGroupMap;
        private readonly Dictionary<long, TextureGroup> mIdToTextureGroupMap;

        #endregion

        #region Constructors

        public LoadObjectWithMeshesAction(IActivityLogger activityLogger, ObjectHolder objectDisposerInCaseOfError, XElement objectElement, List<string> warnings, Dictionary<long, ColorGroup> idToColorGroupMap, Dictionary<long, TextureGroup> idToTextureGroupMap)
        {
            this.mActivityLogger = activityLogger;
            this.mIdToColorGroupMap = idToColorGroupMap;
            this.mObjectDisposerInCaseOfError = objectDisposerInCaseOfError;
            this.mObjectElement = objectElement;
            this.mWarnings = warnings;
            this.mIdToTextureGroupMap = idToTextureGroupMap;
        }

        #endregion

        #region Public methods

        public _3mfObject Execute()
        {
            var id = mObjectElement.TryGetIDAttribute();
            var obj = new _3mfObject(id);
            // Registered before any mesh is read, so the object is already in the holder if a
            // later mesh throws.
            mObjectDisposerInCaseOfError.Add(obj);

            foreach (var meshElement in mObjectElement.EnumerateMeshElements())
            {
                LoadMesh(obj, meshElement);
            }

            return obj;
        }

        #endregion

        #region Private methods

        private void LoadMesh(_3mfObject obj, XElement meshElement)
        {
            var vertices = meshElement.GetVertices();

            // Vertices are read once and passed to each part of this mesh, so parts differ only in
            // indices and attributes.
            var parts = LoadParts(meshElement, vertices);
            var mesh = new _3mfMesh(vertices, parts);
            obj.AddMesh(mesh);
        }

        private List<_3mfMeshPart> LoadParts(XElement meshElement, IReadOnlyList<Vector3> vertices)
        {
            var parts = new List<_3mfMeshPart>();

            // Collects, for each vertex index, the normals of the triangles that use it;
            // LoadTriangles fills it and LoadNormals sums it.
            var vertexIndexTriangleNormalsDictionary = new DictionaryOfList<int, Vector3>(vertices.Count, false);
            IReadOnlyList<int> beamIndices = meshElement.GetBeamIndices();
            IReadOnlyList<TrianglePart> triangleParts = LoadTriangles(meshElement, vertices, vertexIndexTriangleNormalsDictionary);

            // Must run after LoadTriangles, which fills the per-vertex normal lists.
            var normals = LoadNormals(vertices, vertexIndexTriangleNormalsDictionary);

            if (triangleParts.Any())
            {
                foreach (var triangle in triangleParts)
                {
                    var part = new _3mfMeshPart(vertices, normals, triangle.TextCoords, triangle.Colors, triangle.Material);
                    mObjectDisposerInCaseOfError.Add(part);
                    // Each part gets its own vertex buffer over the shared vertex and normal
                    // arrays, drawn with that part's triangle indices.
                    part.VertexBuffer = new GLVertexBuffer(PrimitiveType.Triangles, BufferUsageHint.StaticDraw, triangle.Indices, CreateSlots(part));

                    parts.Add(part);
                }
            }

            if (beamIndices.Any())
            {
                AddBeamLatticeWarnings();

                // Beams have no texture coordinates or colors, so the empty arrays keep those
                // slots out of the buffer; they are drawn as lines with a default material.
                var part = new _3mfMeshPart(vertices, normals, new Vector2[] { }, new Vector4[] { }, MaterialBuilder.BuildDefaultMaterial());
                mObjectDisposerInCaseOfError.Add(part);
                part.VertexBuffer = new GLVertexBuffer(PrimitiveType.Lines, BufferUsageHint.StaticDraw, beamIndices, CreateSlots(part));

                parts.Add(part);
            }

            return parts;
        }

        private IReadOnlyList<TrianglePart> LoadTriangles(XElement meshElement, IReadOnlyList<Vector3> allVertices, DictionaryOfList<int, Vector3> vertexIndexTriangleNormalsDictionary)
        {
            var partsAsDictionary = new Dictionary<int, TrianglePart>();

            foreach (var triangleElement in meshElement.EnumerateTriangleElements())
            {
                var v1 = triangleElement.V1();
                var v2 = triangleElement.V2();
                var v3 = triangleElement.V3();

                // Triangle vertex indices index straight into the mesh vertex list, so an
                // out-of-range index throws here.
                var vv1 = allVertices[v1];
                var vv2 = allVertices[v2];
                var vv3 = allVertices[v3];

                var triangleNormal = CaculateTriangleNormal(vv1, vv2, vv3);

                // Each triangle adds its unit normal once per corner, so all adjacent triangles
                // weigh the same regardless of their area.
                vertexIndexTriangleNormalsDictionary.AddOrUpdate(v1, triangleNormal);
                vertexIndexTriangleNormalsDictionary.AddOrUpdate(v2, triangleNormal);
                vertexIndexTriangleNormalsDictionary.AddOrUpdate(v3, triangleNormal);

                // Triangles are grouped by this ID, so all triangles with the same pid end up in
                // one part.
                var pid = triangleElement.TryGetPID();

                TrianglePart part = null;

                if (!partsAsDictionary.TryGetValue(pid, out part))
                {
                    part = new TrianglePart(pid);
                    partsAsDictionary.Add(pid, part);
                }

                part.Indices.Add(v1);
                part.Indices.Add(v2);
                part.Indices.Add(v3);

                // Add texture coordinates if applicable
                if (pid > -1 && mIdToTextureGroupMap.Count > 0)
                {
                    if (part.TextCoords.Length == 0)
                    {
                        // Coordinates are stored per vertex and sized to the whole vertex list, so
                        // a vertex shared by two triangles of the same part holds the coordinate
                        // written last.
                        part.TextCoords = new Vector2[allVertices.Count];
                    }

                    TextureGroup textureGroup = null;
                    if (mIdToTextureGroupMap.TryGetValue(pid, out textureGroup))
                    {
                        var pindex1 = triangleElement.P1();
                        var pindex2 = triangleElement.P2();
                        var pindex3 = triangleElement.P3();

                        // p1 to p3 index the group's coordinate list; for example, a triangle with
                        // v1=4 and p1=2 sets TextCoords[4] to the group's third coordinate.
                        part.TextCoords[v1] = textureGroup.TextCoords[pindex1];
                        part.TextCoords[v2] = textureGroup.TextCoords[pindex2];
                        part.TextCoords[v3] = textureGroup.TextCoords[pindex3];

                        part.Material = textureGroup.Material;
                    }
                }

                // A default material is built only while the part still has none, so repeated
                // triangles of the same part do not each build one.
                if (part.Material == null)
                {
                    part.Material = MaterialBuilder.BuildDefaultMaterial();
                    mObjectDisposerInCaseOfError.Add(part.Material);
                }
            }

            // One TrianglePart per distinct pid.
            return partsAsDictionary.Values.ToArray();
        }

        private IReadOnlyList<Vector3> LoadNormals(IReadOnlyList<Vector3> vertices, DictionaryOfList<int, Vector3> vertexIndexTriangleNormalsDictionary)
        {
            var vertexNormals = new Vector3[vertices.Count];

            for (int i = 0; i < vertices.Count; i++)
            {
                var normal = new Vector3(0.0f);

                List<Vector3> triangleNormals = null;
                // Vertices used by no triangle, such as beam-only vertices, keep the zero vector.
                if (vertexIndexTriangleNormalsDictionary.TryGetValue(i, out triangleNormals))
                {
                    foreach (var triangleNormal in triangleNormals)
                    {
                        normal += triangleNormal;
                    }
                }
                else
                {
                    normal = new Vector3(0.0f);
                }

                normal.Normalize();

                vertexNormals[i] = normal;
            }

            return vertexNormals;
        }

        private Vector3 CaculateTriangleNormal(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            // Example: v1=(0,0,0), v2=(1,0,0) and v3=(0,1,0) give c=(1,0,0), b=(0,1,0) and cross
            // (0,0,1), so the normal faces the side from which the corners run counter-clockwise.
            var c = v2 - v1;
            var b = v3 - v1;

            var cross = Vector3.Cross(c, b);

            // Normalizing here makes each triangle contribute equally to the vertex normals summed
            // in LoadNormals.
            cross.Normalize();

            return cross;
        }

        private IReadOnlyList<GLVertexBufferSlot> CreateSlots(_3mfMeshPart meshPart)
        {
            var slots = new List<GLVertexBufferSlot>();

            var vertices = meshPart.Vertices;
            // Slot numbers 0 to 3 are fixed per attribute, so a missing attribute leaves a gap
            // rather than shifting the later slots.
            slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, 0, vertices));

            // Empty arrays produce no slot; the beam part, for instance, gets only vertices and
            // normals.
            if (meshPart.Normals.Any())
            {
                slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, 1, meshPart.Normals));
            }

            if (meshPart.TextureCoords.Any())
            {
                slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, 2, meshPart.TextureCoords));
            }

            if (meshPart.Colors.Any())
            {
                slots.Add(GLVertexBufferSlot.Create(GLVertexBufferSlotType.Colors, 3, meshPart.Colors));
            }

            return slots.ToArray();
        }

        private void AddBeamLatticeWarnings()
        {
            var warning = "The Beam Lattice extension is not fully supported";
            this.mWarnings.Add(warning);
            this.mActivityLogger.AddActivity("WARN: {0}", warning);
        }

        #endregion

    }
}
