/*
 * Builds a second tree over the Assimp nodes for animation. Each node may carry a bone and owns a
 * Transformation holding its matrices for the current frame. Update walks down from this node and
 * refreshes a node's matrices only if it has a bone or is flagged as needed. It visits the node
 * before its children, so a parent's world matrix is ready when the children read it. Children are
 * added only through AddChildForSceneNode, which also sets the parent link.
 */
using System;
using System.Collections.Generic;
using Assimp;

namespace Connecter.Components.ModelsVisualizer
{
	internal class SkeletalNode
	{
		private readonly List<SkeletalNode> mChildren;

		public Node SceneNode { get; private set; }
		public string Name => SceneNode.Name;
		public BoneNode BoneNode { get; private set; }
		public bool HasBone => BoneNode != null;
		public SkeletalNode Parent { get; private set; }
		public bool HasParent => Parent != null;
		public IReadOnlyList<SkeletalNode> Children => mChildren;
		public Transformation Transformation { get; private set; }
		public bool IsNecessaryForTransformations { get; set; }

		public SkeletalNode(Node sceneNode)
		{
			SceneNode = sceneNode;
			mChildren = new List<SkeletalNode>();
			Transformation = new Transformation(this);
		}

		public void AssignBone(BoneNode boneNode)
		{
			BoneNode = boneNode;
		}

		/// <summary>
		/// Yields the parent, then the grandparent and so on up to the root. The stack holds at
		/// most one node at a time, so this is a plain climb up the chain. It yields nothing for a
		/// root.
		/// </summary>
		public IEnumerable<SkeletalNode> Ancestors()
		{
			if (Parent != null)
			{
				Stack<SkeletalNode> stack = new Stack<SkeletalNode>();
				stack.Push(this);

				while (stack.IsNotEmpty())
				{
					SkeletalNode current = stack.Pop();
					SkeletalNode parent = current.Parent;
					if (parent != null)
					{
						yield return parent;
						stack.Push(parent);
					}
				}
			}
		}

		/// <summary>
		/// Breadth-first, starting with this node itself.
		/// </summary>
		public IEnumerable<SkeletalNode> DescendantsAndSelf()
		{
			Queue<SkeletalNode> queue = new Queue<SkeletalNode>();
			queue.Enqueue(this);

			while (queue.IsNotEmpty())
			{
				SkeletalNode current = queue.Dequeue();
				yield return current;

				foreach (SkeletalNode child in current.Children)
				{
					queue.Enqueue(child);
				}
			}
		}

		/// <summary>
		/// Depth-first, with ordinal name comparison. Returns the first match in child order, or
		/// null if the subtree has none.
		/// </summary>
		public SkeletalNode FindByName(string name)
		{
			if (String.Equals(Name, name))
			{
				return this;
			}
			SkeletalNode found = null;
			foreach (SkeletalNode child in Children)
			{
				found = child.FindByName(name);
				if (found != null)
				{
					break;
				}
			}

			return found;
		}

		public SkeletalNode AddChildForSceneNode(Node node)
		{
			SkeletalNode child = new SkeletalNode(node);
			AddChild(child);
			return child;
		}

		public void Update(Animation animation, int timeValue)
		{
			// A skipped node keeps the matrices from its last update, or identity if it was never
			// updated, and its children still combine with them.
			if (HasBone || IsNecessaryForTransformations)
			{
				Transformation.Update(animation, timeValue);
			}

			foreach (SkeletalNode node in Children)
			{
				node.Update(animation, timeValue);
			}
		}

		private void AddChild(SkeletalNode child)
		{
			child.Parent = this;
			// The duplicate check keeps a child from being listed twice, but Parent is set either
			// way.
			if (!mChildren.Contains(child))
			{
				mChildren.Add(child);
			}
		}
	}
}
