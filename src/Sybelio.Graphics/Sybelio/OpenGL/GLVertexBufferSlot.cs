/*
 * Describes one per-vertex attribute list for GLVertexBuffer. The abstract base exposes the
 * attribute Index, the element DataType and the SlotType, and the generic subclass holds the data
 * and its count. From outside the assembly, slots are created through the Create overloads, which
 * limit the element type to Vector2, Vector3, Vector4 or float.
 */
using System.Collections.Generic;
using OpenTK;

namespace Sybelio.OpenGL
{
    public abstract class GLVertexBufferSlot
    {
        public static GLVertexBufferSlot<Vector2> Create(GLVertexBufferSlotType slotType, int index, IReadOnlyList<Vector2> data)
        {
            return new GLVertexBufferSlot<Vector2>(slotType, index, data);
        }

        public static GLVertexBufferSlot<Vector3> Create(GLVertexBufferSlotType slotType, int index, IReadOnlyList<Vector3> data)
        {
            return new GLVertexBufferSlot<Vector3>(slotType, index, data);
        }

        public static GLVertexBufferSlot<Vector4> Create(GLVertexBufferSlotType slotType, int index, IReadOnlyList<Vector4> data)
        {
            return new GLVertexBufferSlot<Vector4>(slotType, index, data);
        }

        public static GLVertexBufferSlot<float> Create(GLVertexBufferSlotType slotType, int index, IReadOnlyList<float> data)
        {
            return new GLVertexBufferSlot<float>(slotType, index, data);
        }

        /// <summary>
        /// Used by GLVertexBuffer both as the shader attribute location and as the interleave
        /// order.
        /// </summary>
        public int Index { get; private set; }
        /// <summary>
        /// GLVertexBuffer reads this to count components and to choose the cast to the generic
        /// slot.
        /// </summary>
        public System.Type DataType { get; private set; }
        public GLVertexBufferSlotType SlotType { get; private set; }

        protected GLVertexBufferSlot(GLVertexBufferSlotType slotType, int index, System.Type dataType)
        {
            SlotType = slotType;
            Index = index;
            DataType = dataType;
        }

        public abstract int ElementsCount { get; }
    }

    public class GLVertexBufferSlot<TData> : GLVertexBufferSlot
    {
        public IReadOnlyList<TData> Data { get; private set; }

        internal GLVertexBufferSlot(GLVertexBufferSlotType slotType, int index, IReadOnlyList<TData> data)
            : base(slotType, index, typeof(TData))
        {
            // The list reference is kept, not copied, so its contents are read when the buffer is
            // built.
            Data = data;
        }

        public override int ElementsCount { get { return Data.Count; } }
    }
}
