using Assimp;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// An object holding data for a node part of skeletal hierarchy.
    /// </summary>
    internal class SkeletalNode
    {
        #region Private members

        private readonly List<SkeletalNode> mChildren;

        #endregion

        #region Internal properties

        /// <summary>Gets the scene node associated with this node.</summary>
        public Node SceneNode { get; private set; }

        /// <summary>Gets the name.</summary>
        public string Name { get { return SceneNode.Name; } }

        /// <summary>Gets the bone node.</summary>
        public BoneNode BoneNode { get; private set; }

        /// <summary>Gets a value indicating whether this <see cref="SkeletalNode"/> has a bone assigned.</summary>
        public bool HasBone { get { return BoneNode != null; } }

        /// <summary>Gets the parent.</summary>
        public SkeletalNode Parent { get; private set; }

        /// <summary>Gets a value indicating whether this node has a parent.</summary>
        public bool HasParent { get { return Parent != null; } }

        /// <summary>Gets the children.</summary>
        public IReadOnlyList<SkeletalNode> Children { get { return mChildren; } }

        /// <summary>Gets the transformation.</summary>
        public Transformation Transformation { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SkeletalNode"/> is necessary for calculating transformations.
        /// </summary>
        public bool IsNecessaryForTransformations { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SkeletalNode"/> class.
        /// </summary>
        /// <param name="sceneNode">The Assimp scene node.</param>
        public SkeletalNode(Node sceneNode)
        {
            SceneNode = sceneNode;
            mChildren = new List<SkeletalNode>();
            // Each node owns its Transformation, which starts as identity until the first update.
            Transformation = new Transformation(this);
        }

        #region Internal methods

        /// <summary>
        /// Assigns the given bone to this node
        /// </summary>
        /// <param name="boneNode">The bone node.</param>
        public void AssignBone(BoneNode boneNode)
        {
            BoneNode = boneNode;
        }

        /// <summary>
        /// Returns an enumerator for all the node's ancestors.
        /// </summary>
        public IEnumerable<SkeletalNode> Ancestors()
        {
            // A root node yields nothing.
            if (Parent == null) {
                yield break;
            }
            // The stack never holds more than one node, so this climbs parent by parent: nearest
            // parent first, root last.
            var stack = new Stack<SkeletalNode>();
            stack.Push(this);
            while (stack.IsNotEmpty()) {
                var first = stack.Pop();
                var parent = first.Parent;
                if (parent != null) {
                    yield return parent;
                    stack.Push(parent);
                }
            }
        }

        /// <summary>
        /// Returns an enumerator of all of the current node's descendents, starting with itself.
        /// </summary>
        public IEnumerable<SkeletalNode> DescendantsAndSelf()
        {
            // Breadth-first, yielding itself first, then all children before any grandchildren.
            var queue = new Queue<SkeletalNode>();
            queue.Enqueue(this);
            while (queue.IsNotEmpty()) {
                var item = queue.Dequeue();
                yield return item;
                foreach (var child in item.Children) {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Finds the first node that matches the given name.
        /// </summary>
        /// <param name="name">The nodes' name.</param>
        /// <returns>The node that matches the given name, or null if none is found.</returns>
        public SkeletalNode FindByName(string name)
        {
            // string.Equals here is ordinal and case-sensitive.
            if (string.Equals(Name, name)) {
                return this;
            }

            // The search is depth-first in child order, so with duplicate names the first match in
            // that order wins, which is not necessarily the one nearest the root.
            SkeletalNode result = null;
            foreach (var child in Children) {
                result = child.FindByName(name);
                if (result != null) {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a new child node based on the scene node passed in.
        /// </summary>
        /// <param name="node">The scene node.</param>
        public SkeletalNode AddChildForSceneNode(Node node)
        {
            var child = new SkeletalNode(node);
            AddChild(child);
            return child;
        }

        /// <summary>
        /// Call this on the root. Recursing parent before child guarantees each parent's world
        /// matrix is fresh when its children read it.
        /// </summary>
        public void Update(global::Assimp.Animation animation, int timeValue)
        {
            // A node with no bone and no flag keeps its last world matrix, or identity if it was
            // never updated. Any updated descendant combines with that matrix, so ancestors of
            // updated nodes must carry a bone or the flag.
            if (HasBone || IsNecessaryForTransformations) {
                Transformation.Update(animation, timeValue);
            }
            foreach (var child in Children) {
                child.Update(animation, timeValue);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds a child.
        /// </summary>
        /// <param name="child">The child.</param>
        private void AddChild(SkeletalNode child)
        {
            // Parent is set even when the child is already listed. Adding the same child twice
            // leaves a single entry.
            child.Parent = this;
            if (!mChildren.Contains(child)) {
                mChildren.Add(child);
            }
        }

        #endregion
    }
}
