using System;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    /// <summary>
    /// Describes an object containing one ore more meshes
    /// </summary>
    internal class _3mfObject : IDisposable
    {
        #region Fields

        /// <summary>
        /// This flag makes Dispose idempotent: a second call returns before touching the meshes
        /// again.
        /// </summary>
        private bool mIsDisposed;

        /// <summary>
        /// The object owns these meshes. Meshes exposes this same list read-only, so meshes added
        /// later are visible through it.
        /// </summary>
        private readonly List<_3mfMesh> mMeshes = new List<_3mfMesh>();

        /// <summary>
        /// Gets the object id.
        /// Object's ID identify the object, the ID is unique value in the document. It is an integer value, and is REQUIRED for every object
        /// </summary>
        public long ObjectID { get; private set; }

        /// <summary>
        /// Gets the geometry data.
        /// Geometry data is the definition of the shape of the representation. It consists of one or more meshes. A mesh is essentially a vertex list followed by a triangle list, defining a closed manifold polyhedron. At this stage, an object is a single mesh, more than one mesh per object will be supported in the future.
        /// </summary>
        public IReadOnlyList<_3mfMesh> Meshes { get { return mMeshes; } }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="_3mfObject" /> class.
        /// </summary>
        /// <param name="objectID">The object identifier.</param>
        public _3mfObject(Int64 objectID)
        {
            // The id is stored as given; uniqueness is not checked here.
            ObjectID = objectID;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds a <see cref="_3mfMesh" /> to the resource object
        /// </summary>
        /// <param name="mesh">The mesh to add to the object.</param>
        public void AddMesh(_3mfMesh mesh)
        {
            // Null and repeated meshes are accepted as given. Dispose visits every entry in the
            // list.
            mMeshes.Add(mesh);
        }

        #region IDispose [Explicit Interface Implementation]

        public void Dispose()
        {
            if (mIsDisposed)
                return;
            // The flag is set before the meshes are disposed, so a re-entrant call returns early.
            mIsDisposed = true;
            foreach (_3mfMesh m in mMeshes)
                m.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion IDispose [Explicit Interface Implementation]

        #endregion Methods
    }
}
