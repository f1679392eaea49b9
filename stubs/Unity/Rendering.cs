// Stand-in for Unity's meshes, renderers, lights, particles, colliders and layers (engine, not rebuilt):
// plain data holders, nothing is drawn or simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum VertexAttribute { Position }
    public enum VertexAttributeFormat { Float32, Float16 }
    public struct SubMeshDescriptor
    {
        public int indexStart, indexCount, baseVertex;
        public MeshTopology topology;
    }
}

namespace UnityEngine
{
    public enum MeshTopology { Triangles }
    public enum MaterialGlobalIlluminationFlags { None }

    public partial struct Bounds
    {
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            lo = new(Mathf.Min(lo.x, point.x), Mathf.Min(lo.y, point.y), Mathf.Min(lo.z, point.z));
            hi = new(Mathf.Max(hi.x, point.x), Mathf.Max(hi.y, point.y), Mathf.Max(hi.z, point.z));
            center = (lo + hi) * 0.5f; size = hi - lo;
        }
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        /// <summary>The box around this one's corners after <paramref name="map"/>.</summary>
        internal Bounds Map(Func<Vector3, Vector3> map)
        {
            var b = new Bounds(map(min), Vector3.zero);
            for (int i = 1; i < 8; i++) b.Encapsulate(map(center + Vector3.Scale(extents, new((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    /// <summary>Row-major 4×4 matrix.</summary>
    public struct Matrix4x4
    {
        float[] m;
        float this[int r, int c] => m == null ? 0 : m[r * 4 + c];
        public static Matrix4x4 identity => Scale(Vector3.one);
        public static Matrix4x4 Scale(Vector3 s) => new() { m = [s.x, 0, 0, 0, 0, s.y, 0, 0, 0, 0, s.z, 0, 0, 0, 0, 1] };
        public static Matrix4x4 Translate(Vector3 t) => new() { m = [1, 0, 0, t.x, 0, 1, 0, t.y, 0, 0, 1, t.z, 0, 0, 0, 1] };
        public static Matrix4x4 Rotate(Quaternion q)
        {
            Vector3 x = q * Vector3.right, y = q * Vector3.up, z = q * Vector3.forward;
            return new() { m = [x.x, y.x, z.x, 0, x.y, y.y, z.y, 0, x.z, y.z, z.z, 0, 0, 0, 0, 1] };
        }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => Translate(pos) * Rotate(q) * Scale(s);
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new float[16];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) for (int k = 0; k < 4; k++) r[i * 4 + j] += a[i, k] * b[k, j];
            return new() { m = r };
        }
        public Vector3 MultiplyPoint3x4(Vector3 p) => new(
            this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
            this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
            this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);
    }

    public partial class Transform
    {
        public Matrix4x4 localToWorldMatrix => (p?.localToWorldMatrix ?? Matrix4x4.identity) * Matrix4x4.TRS(localPosition, localRotation, localScale);
        public Matrix4x4 worldToLocalMatrix =>
            Matrix4x4.Scale(new(1 / localScale.x, 1 / localScale.y, 1 / localScale.z)) * Matrix4x4.Rotate(Quaternion.Inverse(localRotation))
            * Matrix4x4.Translate(-localPosition) * (p?.worldToLocalMatrix ?? Matrix4x4.identity);
    }

    public struct LayerMask
    {
        static readonly List<string> names = ["Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""];
        /// <summary>Layers past Unity's built-in ones are the game's; each name gets the next free layer when first asked.</summary>
        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            // Unity gives -1 for a name no layer has. In this stub an unknown name is added as the
            // next layer and keeps that number for the rest of the run, so -1 comes only once all
            // 32 layers are taken.
            if (i < 0 && names.Count < 32) { names.Add(layerName); i = names.Count - 1; }
            return i;
        }
    }

    public sealed class GraphicsBuffer : IDisposable
    {
        readonly byte[] data;
        public int count { get; }
        public int stride { get; }
        internal GraphicsBuffer(byte[] data, int stride) { this.data = data; this.stride = stride; count = data.Length / stride; }
        public void GetData(Array into) => Buffer.BlockCopy(data, 0, into, 0, Math.Min(data.Length, Buffer.ByteLength(into)));
        /// <summary>
        /// Dispose does nothing in this stub, while Unity's releases the buffer.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>Positions and triangles per sub-mesh. Its GPU buffers hold the positions alone (Float32 xyz) and the indices.</summary>
    public sealed class Mesh : Object
    {
        Vector3[] verts = [];
        List<int[]> subs = [[]];
        public bool isReadable = true;
        public IndexFormat indexFormat;
        public Bounds bounds;
        public Mesh() { name = ""; }
        /// <summary>
        /// This stub has only a setter, unlike Unity, whose vertices property also reads back a
        /// copy of the positions.
        /// </summary>
        public Vector3[] vertices { set => verts = (Vector3[])value.Clone(); }
        public int vertexCount => verts.Length;
        public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set { subs = [value.ToArray()]; } }
        public int subMeshCount { get => subs.Count; set { while (subs.Count < value) subs.Add([]); if (subs.Count > value) subs.RemoveRange(value, subs.Count - value); } }
        public void SetTriangles(List<int> tris, int submesh) => subs[submesh] = tris.ToArray();
        public SubMeshDescriptor GetSubMesh(int index) =>
            new() { indexStart = subs.Take(index).Sum(s => s.Length), indexCount = subs[index].Length, topology = MeshTopology.Triangles };
        public void RecalculateBounds()
        {
            bounds = verts.Length == 0 ? default : new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) bounds.Encapsulate(v);
        }
        public int GetVertexAttributeStream(VertexAttribute attr) => attr == VertexAttribute.Position ? 0 : -1;
        public int GetVertexAttributeOffset(VertexAttribute attr) => attr == VertexAttribute.Position ? 0 : -1;
        public VertexAttributeFormat GetVertexAttributeFormat(VertexAttribute attr) => VertexAttributeFormat.Float32;
        /// <summary>
        /// The stream argument is ignored and the stride is always 12 (three Float32 values) in
        /// this stub, while Unity reports the stride of the mesh's own vertex layout for that
        /// stream.
        /// </summary>
        public int GetVertexBufferStride(int stream) => 12;
        /// <summary>
        /// The index is ignored in this stub: every stream number gives the same positions-only
        /// buffer, where Unity returns the buffer of the stream asked for.
        /// </summary>
        public GraphicsBuffer GetVertexBuffer(int index)
        {
            var b = new byte[verts.Length * 12];
            for (int i = 0; i < verts.Length; i++)
                for (int k = 0; k < 3; k++) Buffer.BlockCopy(BitConverter.GetBytes(verts[i][k]), 0, b, i * 12 + k * 4, 4);
            return new GraphicsBuffer(b, 12);
        }
        public GraphicsBuffer GetIndexBuffer()
        {
            var all = triangles;
            int size = indexFormat == IndexFormat.UInt16 ? 2 : 4;
            var b = new byte[all.Length * size];
            for (int i = 0; i < all.Length; i++) Buffer.BlockCopy(size == 2 ? BitConverter.GetBytes((ushort)all[i]) : BitConverter.GetBytes(all[i]), 0, b, i * size, size);
            return new GraphicsBuffer(b, size);
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = [];
        public bool enabled = true;
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
        public Material sharedMaterial { get => m_Materials.FirstOrDefault(); set => m_Materials = [value]; }
        protected virtual Bounds? LocalBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds;
        /// <summary>World-space box of the mesh; a point at the object's position without one.</summary>
        public Bounds bounds => LocalBounds is { } b ? b.Map(transform.TransformPoint) : new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform rootBone;
        public Bounds localBounds;
        protected override Bounds? LocalBounds => localBounds;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh;
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f, range = 10f;
    }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
    }
    public class BoxCollider : Collider { public Vector3 center, size; }
    public class MeshCollider : Collider { public Mesh sharedMesh; }

    public sealed class Rigidbody : Component
    {
        public Vector3 linearVelocity;
    }

    public enum ParticleSystemSimulationSpace { Local }
    public enum ParticleSystemScalingMode { Shape }
    public enum ParticleSystemShapeType { Mesh, MeshRenderer, SkinnedMeshRenderer }
    public enum ParticleSystemMeshShapeType { Triangle }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public struct GradientColorKey(Color col, float time) { public Color color = col; }
    public struct GradientAlphaKey(float alpha, float time);

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = [new(Color.white, 0), new(Color.white, 1)];
        /// <summary>
        /// The alpha keys are dropped in this stub and only the colour keys are kept, while Unity's
        /// SetKeys stores both.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) => this.colorKeys = colorKeys;
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            /// <summary>
            /// The float is ignored in this stub and the curve comes out default, while Unity's
            /// conversion keeps the value as a constant curve.
            /// </summary>
            public static implicit operator MinMaxCurve(float v) => new();
        }

        public struct MinMaxGradient
        {
            public Color colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) => colorMax = color;
            /// <summary>
            /// The min colour is dropped in this stub, while Unity keeps it as colorMin.
            /// </summary>
            public MinMaxGradient(Color min, Color max) => colorMax = max;
            public MinMaxGradient(Gradient gradient) { colorMax = Color.white; this.gradient = gradient; }
            public Color color => colorMax;
            public static implicit operator MinMaxGradient(Color c) => new(c);
        }

        [Serializable] public class MainModule
        {
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public int maxParticles;
            public float startSizeMultiplier = 1f;
            public MinMaxGradient startColor = Color.white;
        }
        [Serializable] public class EmissionModule
        {
            public bool enabled;
            public MinMaxCurve rateOverTime;
        }
        [Serializable] public class ShapeModule
        {
            public bool enabled;
            public ParticleSystemShapeType shapeType;
            public ParticleSystemMeshShapeType meshShapeType;
            public Mesh mesh;
            public MeshRenderer meshRenderer;
            public SkinnedMeshRenderer skinnedMeshRenderer;
        }
        [Serializable] public class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        [SerializeField] MainModule m_Main = new();
        [SerializeField] EmissionModule m_Emission = new();
        [SerializeField] ShapeModule m_Shape = new();
        [SerializeField] ColorOverLifetimeModule m_Colors = new();
        public MainModule main => m_Main;
        public EmissionModule emission => m_Emission;
        public ShapeModule shape => m_Shape;
        public ColorOverLifetimeModule colorOverLifetime => m_Colors;

        public bool isPlaying;
        IEnumerable<ParticleSystem> With(bool children) => children ? GetComponentsInChildren<ParticleSystem>(true) : [this];
        public void Play(bool withChildren = true) { foreach (var p in With(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in With(withChildren)) p.isPlaying &= stopBehavior == ParticleSystemStopBehavior.StopEmitting;
        }
    }

    public enum KeyCode { None }
}
