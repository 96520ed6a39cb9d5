using System;
using System.Collections.Generic;
using System.Linq;
using Sybelio.Graphics;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Base node implementation of an ISceneNode.
    /// </summary>
    /// <remarks>Non-standard class: using TNode instead of ISceneNode</remarks>
    internal abstract class SceneNodeBase<TNode>: ISceneNode
    where TNode : class, ISceneNode
    {
        #region Fields

        private readonly List<TNode> mChildren = new List<TNode>();
        private readonly List<ISceneNodeRenderer> mRenderers = new List<ISceneNodeRenderer>();
        private ISceneNodeRenderer mActiveRenderer;

        #endregion Fields

        #region Properties

        #region ISceneNode Implementation

        /// <summary>
        /// Gets or sets the active renderer.
        /// </summary>
        /// <value>The renderer.</value>
        public ISceneNodeRenderer ActiveRenderer
        {
            get { return mActiveRenderer; }
            // Setting the active renderer also registers it in Renderers, once only; a null value
            // is registered too.
            set
            {
                mActiveRenderer = value;
                if (!mRenderers.Contains(mActiveRenderer))
                    mRenderers.Add(mActiveRenderer);
            }
        }

        /// <summary>
        /// Gets the renderers.
        /// </summary>
        /// <value>The renderers.</value>
        public IReadOnlyList<ISceneNodeRenderer> Renderers { get { return mRenderers; } }

        #endregion ISceneNode Implementation

        /// <summary>
        /// Gets or sets the local to parent transformation matrix.
        /// </summary>
        /// <value>The local to parent matrix.</value>
        public Matrix4 LocalToParentMatrix { get; set; }

        /// <summary>
        /// Gets the local to world matrix computed by multiplying together the local matrix
        /// and all ancestor nodes local matrix.
        /// </summary>
        /// <value>The local to world matrix.</value>
        public Matrix4 LocalToWorldMatrix
        {
            // The matrix is recomputed on every read by walking the parent chain; nothing is
            // cached, so parent changes apply at once. With OpenTK's row-vector order, the local
            // transform applies before the parent's. A child translated (1,0,0) under a parent
            // translated (0,2,0) ends up at (1,2,0).
            get { return Parent == null ? LocalToParentMatrix : LocalToParentMatrix * Parent.LocalToWorldMatrix; }
        }

        /// <summary>
        /// Gets or sets the parent node.
        /// </summary>
        public TNode Parent { get; set; }

        /// <summary>
        /// Gets a IEnumerable of this instance children nodes.
        /// </summary>
        /// <value>The child nodes.</value>
        public IReadOnlyList<TNode> Children
        {
            get { return mChildren; }
        }

        /// <summary>
        /// Explicit interface members expose the typed Parent and Children as ISceneNode.
        /// </summary>
        ISceneNode ISceneNode.          Parent => Parent;

        IEnumerable<ISceneNode> ISceneNode.  Children => mChildren.Cast<ISceneNode>();
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneNodeBase{TNode}"/> class.
        /// LocalToParentMatrix is initialized to identity matrix.
        /// </summary>
        public SceneNodeBase()
        {
            LocalToParentMatrix = Matrix4.Identity;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds the specified child.
        /// </summary>
        public void AddChild(TNode child)
        {
            // The child must derive from SceneNodeBase<TNode>. Its parent link is set after it
            // joins this list, and any earlier parent is not detached.
            mChildren.Add(child);
            var node = child as SceneNodeBase<TNode>;
            node.Parent = this as TNode;
        }

        /// <summary>
        /// Adds the specified children.
        /// </summary>
        public void AddChildren(IEnumerable<TNode> children)
        {
            foreach (TNode child in children)
                AddChild(child);
        }

        /// <summary>
        /// Adds a renderer implementation
        /// </summary>
        /// <param name="renderer"></param>
        public void AddRenderer(ISceneNodeRenderer renderer)
        {
            // Unlike the ActiveRenderer setter, this does not check for duplicates.
            mRenderers.Add(renderer);
        }

        /// <summary>
        /// Clears all renderers
        /// </summary>
        public void ClearRenderers()
        {
            // The active renderer is disposed along with all the others before the reference is
            // dropped.
            DisposeRenderers();
            mActiveRenderer = null;
        }

        /// <summary>
        /// Disposes the renderers and the children nodes.
        /// </summary>
        public virtual void Dispose()
        {
            // Renderers are disposed first, then children recursively. The node is not removed
            // from its parent's list.
            DisposeRenderers();
            foreach (TNode child in Children)
                child.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all renderers in the renderer collection.
        /// </summary>
        private void DisposeRenderers()
        {
            foreach (ISceneNodeRenderer r in Renderers)
                r.Dispose();
            // The list is cleared after disposal, so a second call does not dispose the same
            // renderers again.
            mRenderers.Clear();
        }

        public abstract void AssignSingleMaterial(IMaterial material); 
        #endregion Methods
    }
}
