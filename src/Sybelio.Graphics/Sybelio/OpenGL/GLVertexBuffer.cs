/*
 * Builds a shader-pipeline OpenGL vertex buffer from typed slots, each holding one per-vertex
 * attribute list. The constructors take the byte stride from the slots' element types, check that
 * all slots have one element count, and interleave the data vertex by vertex in slot Index order.
 * Inside BindFor they then upload the data and any indices, and set one float attribute pointer
 * per slot at that slot's Index. The slot Index is therefore both the interleave order and the
 * shader attribute location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLVertexBuffer : GLVertexBufferBase
    {
        /// <summary>
        /// Sums the float components of every slot and converts to bytes, so slot order does not
        /// matter: Vector3 positions, Vector3 normals and Vector2 texture coordinates give 3 + 3 +
        /// 2 = 8 floats, a 32-byte stride.
        /// </summary>
        private static int CalculateStride(IReadOnlyList<GLVertexBufferSlot> slots)
        {
            var stride = 0;

            foreach (var slot in slots)
            {
                stride += GetElementComponentsCount(slot);
            }

            return stride*sizeof(float);
        }

        /// <summary>
        /// Only Vector2, Vector3, Vector4 and float are accepted, compared by exact type; any other
        /// type throws here, and during construction this happens before any buffer is generated.
        /// </summary>
        private static int GetElementComponentsCount(GLVertexBufferSlot slot)
        {
            if (slot.DataType == typeof (Vector3))
            {
                return 3;
            }
            if (slot.DataType == typeof (Vector2))
            {
                return 2;
            }
            if (slot.DataType == typeof (Vector4))
            {
                return 4;
            }
            if (slot.DataType == typeof(float))
            {
                return 1;
            }
            throw new ArgumentException("Invalid data type");
        }

        public GLVertexBuffer(PrimitiveType primitiveType, BufferUsageHint usage, IReadOnlyList<int> indices, params GLVertexBufferSlot[] slots)
            : base(primitiveType, usage, CalculateStride(slots))
        {
            // An empty slot list skips this check, and the next line then throws
            // InvalidOperationException because First finds no Vertices slot.
            if (slots.Any())
            {
                PerformValidations(slots);
            }

            // The vertex count is taken from the first slot marked Vertices, so at least one such
            // slot is required.
            this.mVerticesCount = slots.First(s => s.SlotType == GLVertexBufferSlotType.Vertices).ElementsCount;

            var data = ExtractRawData(slots);

            // A positive index count makes GenerateBuffers create an index buffer and makes the
            // upload below include the indices.
            if (indices != null)
            {
                mIndicesCount = indices.Count;
            }

            GenerateBuffers(mIndicesCount > 0);

            // Vertex data, indices and attribute pointers are set in one BindFor action, in that
            // order.
            BindFor(() =>
                        {
                            BufferData(data);
                            if (mIndicesCount > 0)
                            {
                                BufferIndices(indices);
                            }
                            AssignAttributePointers(slots);
                        });
        }

        public GLVertexBuffer(PrimitiveType primitiveType, BufferUsageHint usage, params GLVertexBufferSlot[] slots)
            : this(primitiveType, usage, null, slots)
        {       
        }

        public GLVertexBuffer(PrimitiveType primitiveType, BufferUsageHint usage, IReadOnlyList<int> indices, IReadOnlyList<GLVertexBufferSlot> slots)
            : base(primitiveType, usage, CalculateStride(slots))
        {
            if (slots.Any())
            {
                PerformValidations(slots);
            }

            this.mVerticesCount = slots.First(s => s.SlotType == GLVertexBufferSlotType.Vertices).ElementsCount;

            var data = ExtractRawData(slots);

            if (indices != null)
            {
                mIndicesCount = indices.Count;
            }

            GenerateBuffers(mIndicesCount > 0);

            BindFor(() =>
            {
                BufferData(data);
                if (mIndicesCount > 0)
                {
                    BufferIndices(indices);
                }
                AssignAttributePointers(slots);
            });
        }

        public GLVertexBuffer(PrimitiveType primitiveType, BufferUsageHint usage, IReadOnlyList<GLVertexBufferSlot> slots)
            : this(primitiveType, usage, null, slots)
        {
        }

        /// <summary>
        /// Re-uploads new slot data; the attribute pointers set by the constructor are not redone,
        /// so the slots need the same types and Index values as before.
        /// </summary>
        public void BufferData(params GLVertexBufferSlot[] slots)
        {
            PerformValidations(slots);
            
            var data = ExtractRawData(slots);

            BindFor(()=> BufferData(data));
        }

        /// <summary>
        /// Raw overloads upload an already interleaved float list as is, without validation, so it
        /// must follow the constructor's layout.
        /// </summary>
        public void BufferRawData(float[] data)
        {
            BindFor(()=> base.BufferData(data));
        }

        public void BufferRawData(IReadOnlyList<float> data)
        {
            BindFor(()=> base.BufferData(data));
        }

        private void PerformValidations(IReadOnlyList<GLVertexBufferSlot> slots)
        {
            // Exactly one distinct count is required: counts 24, 24, 24 pass, 24 and 23 give two
            // and throw, and an empty list gives zero and throws.
            if (slots.Select(s => s.ElementsCount).Distinct().Count() != 1)
            {
                throw new ArgumentException("Slots should have the same number of agruments");
            }

        }

        /// <summary>
        /// For each vertex i, every slot's components at i are appended before moving to i + 1,
        /// giving x, y, z, nx, ny, nz, u, v per vertex in the three-slot example.
        /// </summary>
        private List<float> ExtractRawData(IReadOnlyList<GLVertexBufferSlot> slots)
        {
            var data = new List<float>();

            for (var i = 0; i < slots.First().ElementsCount; i++)
            {
                AddSlotData(i, slots, data);
            }

            return data;
        }

        private void AddSlotData(int elementIndex, IReadOnlyList<GLVertexBufferSlot> slots, List<float> data)
        {
            // Sorting by Index here and in AssignAttributePointers keeps the data order and the
            // pointer offsets in step.
            foreach (var slot in slots.OrderBy(s => s.Index))
            {
                if (slot.DataType == typeof(Vector4))
                {
                    // The cast holds because each generic slot records typeof(TData) as its
                    // DataType.
                    var expectedSlot = (GLVertexBufferSlot<Vector4>)slot;
                    var vertice = expectedSlot.Data[elementIndex];
                    data.Add(vertice.X);
                    data.Add(vertice.Y);
                    data.Add(vertice.Z);
                    data.Add(vertice.W);
                }
                else if (slot.DataType == typeof (Vector3))
                {
                    var expectedSlot = (GLVertexBufferSlot<Vector3>) slot;
                    var vertice = expectedSlot.Data[elementIndex];
                    data.Add(vertice.X);
                    data.Add(vertice.Y);
                    data.Add(vertice.Z);
                }
                else if (slot.DataType == typeof (Vector2))
                {
                    var expectedSlot = (GLVertexBufferSlot<Vector2>) slot;
                    var vertice = expectedSlot.Data[elementIndex];
                    data.Add(vertice.X);
                    data.Add(vertice.Y);
                }
                else if (slot.DataType == typeof (float))
                {
                    var expectedSlot = (GLVertexBufferSlot<float>) slot;
                    var vertice = expectedSlot.Data[elementIndex];
                    data.Add(vertice);
                }
                else
                {
                    throw new ArgumentException("Invalid data type");
                }
            }
        }

        /// <summary>
        /// Offsets grow by each slot's byte size in the same Index order as the data: for the
        /// 8-float example they are 0, 12 and 24 bytes.
        /// </summary>
        private void AssignAttributePointers(IReadOnlyList<GLVertexBufferSlot> slots)
        {
            var offset = 0;

            foreach (var slot in slots.OrderBy(s => s.Index))
            {
                var elementComponentsCount = GetElementComponentsCount(slot);
                SetupAttributeArrayPointer(slot.Index, elementComponentsCount, offset);
                offset += elementComponentsCount * sizeof(float);
            }
        }

        private void SetupAttributeArrayPointer(int index, int elementComponentsCount, int offset)
        {
            GL.EnableVertexAttribArray(index);
            // Attributes are read as non-normalized floats, stepping mStride bytes between
            // vertices from the slot's byte offset.
            GL.VertexAttribPointer(index, elementComponentsCount, VertexAttribPointerType.Float, false, mStride, offset);
        }
    }
}
