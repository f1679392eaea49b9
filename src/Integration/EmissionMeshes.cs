/*
 * Turns a shared mesh into one the CPU can read, for a glow effect. A readable mesh is returned as
 * it is. Any other mesh is rebuilt once from its vertex and index GPU buffers, keeping only
 * positions and the triangle submeshes, which are merged into one. Each result, a failure's null
 * included, is cached per source mesh, so a failing mesh is tried and warned about only once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// A readable copy of a shared mesh: meshes that are not readable on the CPU are read
    /// back from their GPU buffers (positions and triangles only), once per mesh.
    /// </summary>
    public static class EmissionMeshes
    {
        /// <summary>
        /// Keyed by the source mesh; a null value records a failed read-back. Entries are only ever
        /// added.
        /// </summary>
        private static readonly Dictionary<Mesh, Mesh> s_copies = new Dictionary<Mesh, Mesh>();

        /// <summary>The mesh itself when readable, its readable copy otherwise (once per mesh); null when neither is possible.</summary>
        public static Mesh Readable(Mesh mesh)
        {
            if (mesh == null || mesh.isReadable)
                return mesh;

            Mesh copy;
            if (s_copies.TryGetValue(mesh, out copy))
                return copy;

            // Any exception from the read-back, such as an unsupported position format or no
            // triangles, ends here, so the caller gets null rather than an error.
            try
            {
                copy = ReadBack(mesh);
            }
            catch (Exception error)
            {
                copy = null;
                Plugin.Log.LogWarning("Mesh '" + mesh.name + "' cannot be read back for a glow (" + error.GetType().Name + ": " + error.Message + "); it gets none.");
            }
            s_copies[mesh] = copy;
            return copy;
        }

        private static Mesh ReadBack(Mesh mesh)
        {
            Vector3[] positions = Positions(mesh);
            List<int> indices = new List<int>();
            int[] source = Indices(mesh);
            // Submeshes with line or point topology are skipped; all triangle submeshes end up in
            // the copy's single submesh 0.
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                SubMeshDescriptor part = mesh.GetSubMesh(i);
                if (part.topology != MeshTopology.Triangles)
                    continue;
                // The indices are relative to the part's base vertex.
                for (int j = part.indexStart; j < part.indexStart + part.indexCount; j++)
                    indices.Add(source[j] + part.baseVertex);
            }
            // Throwing here lets Readable cache null for a mesh with nothing to draw.
            if (positions.Length == 0 || indices.Count == 0)
                throw new InvalidOperationException("no triangles");

            Mesh copy = new Mesh();
            copy.name = mesh.name + "_foe_emission";
            // The index format is set before the triangles are assigned: 70000 positions need
            // 32-bit indices, 60000 fit 16-bit ones.
            copy.indexFormat = positions.Length > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            copy.vertices = positions;
            copy.SetTriangles(indices, 0);
            copy.RecalculateBounds();
            return copy;
        }

        private static Vector3[] Positions(Mesh mesh)
        {
            int stream = mesh.GetVertexAttributeStream(VertexAttribute.Position);
            int offset = mesh.GetVertexAttributeOffset(VertexAttribute.Position);
            int stride = mesh.GetVertexBufferStride(stream);
            VertexAttributeFormat format = mesh.GetVertexAttributeFormat(VertexAttribute.Position);
            // Only 32-bit and 16-bit float positions are decoded; any other format throws.
            if (format != VertexAttributeFormat.Float32 && format != VertexAttributeFormat.Float16)
                throw new NotSupportedException("positions as " + format);

            byte[] bytes;
            using (GraphicsBuffer buffer = mesh.GetVertexBuffer(stream))
            {
                bytes = new byte[buffer.count * buffer.stride];
                buffer.GetData(bytes);
            }
            // Capped by both the vertex count and the whole strides in the buffer: a stride of 32
            // with 3200 bytes gives at most 100 positions.
            Vector3[] positions = new Vector3[Math.Min(mesh.vertexCount, bytes.Length / stride)];
            for (int i = 0; i < positions.Length; i++)
            {
                // With a stride of 32 and offset 12, vertex 3 starts at byte 108; three 4-byte
                // floats or three 2-byte halves follow.
                int start = i * stride + offset;
                positions[i] = format == VertexAttributeFormat.Float32
                    ? new Vector3(BitConverter.ToSingle(bytes, start), BitConverter.ToSingle(bytes, start + 4), BitConverter.ToSingle(bytes, start + 8))
                    : new Vector3(Mathf.HalfToFloat(BitConverter.ToUInt16(bytes, start)), Mathf.HalfToFloat(BitConverter.ToUInt16(bytes, start + 2)), Mathf.HalfToFloat(BitConverter.ToUInt16(bytes, start + 4)));
            }
            return positions;
        }

        private static int[] Indices(Mesh mesh)
        {
            using (GraphicsBuffer buffer = mesh.GetIndexBuffer())
            {
                int[] indices = new int[buffer.count];
                // A 16-bit index buffer is read into ushorts and widened; a 32-bit one is read
                // straight into the int array.
                if (mesh.indexFormat == IndexFormat.UInt16)
                {
                    ushort[] shorts = new ushort[buffer.count];
                    buffer.GetData(shorts);
                    for (int i = 0; i < shorts.Length; i++)
                        indices[i] = shorts[i];
                }
                else
                    buffer.GetData(indices);
                return indices;
            }
        }
    }
}
