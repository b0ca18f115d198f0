using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Renders wireframe outlines around props. Collects per-prop instance data, then draws
/// all outlines in a single instanced draw call using the "Custom/InstancedWireframe" shader.
/// </summary>
public class WireframeBatch : IDisposable
{
    private Mesh mesh;
    private Material material;
    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    private GraphicsBuffer perInstanceBuffer;
    private int perInstanceBufferCapacity = 0;
    private List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();
    private float currentLineWidthInPx = -1;
    public float lineWidthInPx = 5;

    private static readonly VertexAttributeDescriptor[] wireframeVertexAttributes = {
        new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord1, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord2, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord3, VertexAttributeFormat.UInt32, 1)
    };

    private readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
    private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    public WireframeBatch()
    {
        mesh = new Mesh();
        Shader wireframeShader = Shader.Find("Custom/InstancedWireframe");
        material = new Material(wireframeShader);
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
    }

    public void start()
    {
        perInstanceDataList.Clear();
    }

    public void add(PropHandle propHandle, Matrix4x4 objectMatrix, Color32 fillColor, Color32 lineColor)
    {
        // Alpha is dropped; the low byte stays zero in both packed colours.
        uint packedFillColor = (uint)fillColor.r << 24 | (uint)fillColor.g << 16 | (uint)fillColor.b << 8;
        uint packedLineColor = (uint)lineColor.r << 24 | (uint)lineColor.g << 16 | (uint)lineColor.b << 8;

        Vec4u extra = new Vec4u {
            x = (uint)propHandle.real.v,
            y = propHandle.real._playerIndexAndGeneration,
            z = packedFillColor,
            w = packedLineColor
        };
        
        perInstanceDataList.Add(new PerInstanceData {
            objectMatrix = objectMatrix,
            extra = extra
        });
    }

    public void end(RasterGraphContext context)
    {
        // With no instances nothing is drawn and no buffer is touched.
        if (perInstanceDataList.Count == 0)
            return;
        
        // Pushes the width to the material only when it changes; the -1 start forces the first
        // upload.
        if (currentLineWidthInPx != lineWidthInPx)
        {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }
        // Sizes the GPU buffer to the list's capacity rather than its count, so it is rebuilt only
        // when the list grows, and the material is rebound to the new buffer.
        if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }
        // Uploads only the filled entries; slots past Count keep stale data that the instance
        // count keeps from being drawn.
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);

        // The index count is written by setMesh; setMesh must run before the first end for the
        // draw to use any indices.
        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);
        
        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs);
    }

    /// <summary>
    /// Builds a wireframe mesh from a ComplexPolygonMesh's convex polygon faces (one quad per face edge),
    /// plus the triangles of an optional triangle mesh.
    /// </summary>
    public void setMesh(ComplexPolygonMesh complex, Mesh triangleMesh)
    {
        var verticesList = new List<WireframeVertex>();
        var indicesList = new List<uint>();

        // Add wireframe quads for convex faces
        foreach (List<short> faceIndices in complex.faces)
        {
            for (int i = 0; i < faceIndices.Count; i++)
            {
                // Find a third vertex that is not colinear with the edge
                Vector3 a = complex.vertices[faceIndices[i]];
                // Wraps to the first vertex so the closing edge of each face is included.
                Vector3 b = complex.vertices[faceIndices[(i + 1) % faceIndices.Count]];
                Vector3 c = default;
                // Tries every other face vertex; if all are colinear, c is left at the last one
                // tried.
                for (int j = 0; j < faceIndices.Count; j++)
                {
                    c = complex.vertices[faceIndices[(i + 2 + j) % faceIndices.Count]];
                    if (!Utils.areColinear(a, b, c))
                        break;
                }
                // Edge quads use a fixed 5 px width and cyan in the mesh data; lineWidthInPx on
                // the material is set apart from this.
                addWireframeQuad(a, b, c, 5.0f, Color.cyan, verticesList, indicesList);
            }
        }

        // Add the triangle mesh's triangles
        if (triangleMesh != null)
        {
            // Triangle indices are shifted past the quad vertices, since both share one vertex
            // buffer.
            int baseVertexIndex = verticesList.Count;
            foreach (Vector3 vertex in triangleMesh.vertices)
                verticesList.Add(new WireframeVertex(vertex, Color.black));
            foreach (int index in triangleMesh.GetIndices(0))
                indicesList.Add((uint)(baseVertexIndex + index));
        }
        
        // Upload wireframe mesh to GPU
        mesh.SetVertexBufferParams(verticesList.Count, wireframeVertexAttributes);
        mesh.SetIndexBufferParams(indicesList.Count, IndexFormat.UInt32);
        // Bounds are not recalculated, so the mesh keeps whatever bounds it had before.
        MeshUpdateFlags flags = MeshUpdateFlags.DontRecalculateBounds;
        mesh.SetVertexBufferData(verticesList, 0, 0, verticesList.Count, flags: flags);
        mesh.SetIndexBufferData(indicesList, 0, 0, indicesList.Count, flags: flags);
        mesh.subMeshCount = 1;
        // A single submesh spans all indices, both the edge quads and the filled triangles.
        mesh.SetSubMesh(0, new SubMeshDescriptor(0, 0 + indicesList.Count, MeshTopology.Triangles), flags);

        bufferWithArgsData[0].indexCountPerInstance = (uint)indicesList.Count;
    }

    /// <summary>
    /// Builds a wireframe mesh from axis-aligned box bounds (all 6 faces). Used for rectangular props.
    /// </summary>
    public void setMeshFromPropBounds(PropBounds b)
    {
        // Eight box corners; a, bb, c, e lie on xMax and f, g, h, i on xMin.
        Vector3 a = new Vector3(b.xMax, b.yMin, b.zMin);
        Vector3 bb = new Vector3(b.xMax, b.yMin, b.zMax);
        Vector3 c = new Vector3(b.xMax, b.yMax, b.zMin);
        Vector3 e = new Vector3(b.xMax, b.yMax, b.zMax);
        Vector3 f = new Vector3(b.xMin, b.yMin, b.zMin);
        Vector3 g = new Vector3(b.xMin, b.yMin, b.zMax);
        Vector3 h = new Vector3(b.xMin, b.yMax, b.zMin);
        Vector3 i = new Vector3(b.xMin, b.yMax, b.zMax);

        ComplexPolygonMesh complexPolygonMesh = new ComplexPolygonMesh();
        complexPolygonMesh.vertices.Add(a);
        complexPolygonMesh.vertices.Add(bb);
        complexPolygonMesh.vertices.Add(c);
        complexPolygonMesh.vertices.Add(e);
        complexPolygonMesh.vertices.Add(f);
        complexPolygonMesh.vertices.Add(g);
        complexPolygonMesh.vertices.Add(h);
        complexPolygonMesh.vertices.Add(i);
        complexPolygonMesh.faces.Add(new List<short> { 3, 2, 0, 1 });
        complexPolygonMesh.faces.Add(new List<short> { 5, 7, 3, 1 });
        complexPolygonMesh.faces.Add(new List<short> { 4, 6, 7, 5 });
        complexPolygonMesh.faces.Add(new List<short> { 2, 6, 4, 0 });
        complexPolygonMesh.faces.Add(new List<short> { 6, 2, 3, 7 });
        complexPolygonMesh.faces.Add(new List<short> { 4, 5, 1, 0 });

        // Twelve triangles, two per box face, for the black fill drawn with the outline.
        Mesh triangleMesh = new Mesh();
        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        vertices.Add(a);
        vertices.Add(bb);
        vertices.Add(c);
        vertices.Add(e);
        vertices.Add(f);
        vertices.Add(g);
        vertices.Add(h);
        vertices.Add(i);
        indices.Add(2);indices.Add(3);indices.Add(0);indices.Add(0);indices.Add(3);indices.Add(1);
        indices.Add(0);indices.Add(1);indices.Add(5);indices.Add(5);indices.Add(4);indices.Add(0);
        indices.Add(0);indices.Add(4);indices.Add(6);indices.Add(6);indices.Add(2);indices.Add(0);
        indices.Add(6);indices.Add(4);indices.Add(5);indices.Add(5);indices.Add(7);indices.Add(6);
        indices.Add(5);indices.Add(1);indices.Add(3);indices.Add(3);indices.Add(7);indices.Add(5);
        indices.Add(2);indices.Add(6);indices.Add(3);indices.Add(3);indices.Add(6);indices.Add(7);
        triangleMesh.SetVertices(vertices);
        triangleMesh.SetIndices(indices, MeshTopology.Triangles, 0, true);
        setMesh(complexPolygonMesh, triangleMesh);
        UnityEngine.Object.Destroy(triangleMesh);
    }

    public void Dispose()
    {
        // Destroy defers release to the end of the frame, so Dispose must run on the main thread.
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
    }

    /// <summary>
    /// Adds a quad (2 triangles, 4 vertices) for one edge of a face. Each vertex carries both edge endpoints,
    /// a third face vertex, the line width and its endpoint/side selector bits.
    /// </summary>
    private static void addWireframeQuad(Vector3 a, Vector3 b, Vector3 c, float widthInPx, Color color,
        List<WireframeVertex> verticesList, List<uint> indicesList)
    {
        // Four vertices per edge: two per endpoint, one on each side; the two triangles 0-1-2 and
        // 1-3-2 form the quad.
        uint idx = (uint)verticesList.Count;
        verticesList.Add(new WireframeVertex(a, b, c, false, true, widthInPx, color));
        verticesList.Add(new WireframeVertex(a, b, c, false, false, widthInPx, color));
        verticesList.Add(new WireframeVertex(a, b, c, true, true, widthInPx, color));
        verticesList.Add(new WireframeVertex(a, b, c, true, false, widthInPx, color));
        indicesList.Add(idx);
        indicesList.Add(idx + 1);
        indicesList.Add(idx + 2);
        indicesList.Add(idx + 1);
        indicesList.Add(idx + 3);
        indicesList.Add(idx + 2);
    }

    /// <summary>
    /// Per-vertex data uploaded to GPU. f0 and f1 hold the two edge endpoints, f2 a third vertex of the face.
    /// widthInPx is stored in f1.w; the endpoint selector and side are stored in the low bits of u0.
    /// </summary>
    struct WireframeVertex
    {
        public Vector4 f0; // first edge endpoint
        public Vector4 f1; // second edge endpoint, w holds the line width in pixels
        public Vector4 f2; // third vertex of the face, not colinear with the edge
            
        public uint u0; // color in the upper 24 bits, selector bits in the lowest bits
        
        /// <summary> Constructor for a wireframe vertex containing all data required for edge rendering. </summary>
        /// <param name="selectAB"> Endpoint selector, stored in bit 2 of u0. </param>
        /// <param name="sign"> Side of the edge, stored in bit 1 of u0. </param>
        public WireframeVertex(Vector3 posA, Vector3 posB, Vector3 posC, bool selectAB, bool sign, float widthInPx, Color color)
        {
            f0 = new Vector4(posA.x, posA.y, posA.z, 0);
            f1 = new Vector4(posB.x, posB.y, posB.z, widthInPx);
            f2 = new Vector4(posC.x, posC.y, posC.z, 0);
            
            // Colour channels are assumed in 0..1; values above that overflow the 8-bit fields,
            // e.g. r = 1 gives 255 in bits 24 to 31.
            u0 = (uint)(color.r*255) << 24 |
                 (uint)(color.g*255) << 16 |
                 (uint)(color.b*255) << 8;
            {
                uint select = selectAB ? 1u : 0; // 3rd bit in u0: which endpoint this vertex uses
                uint signBit = sign ? 1u : 0;    // 2nd bit in u0: which side of the edge this vertex is on
                // Bit 0 tells edge vertices apart from fill vertices, whose low bits stay zero;
                // e.g. select and sign both set gives low bits 0b111.
                uint constant = 1;               // 1st bit in u0: always set for edge vertices
                uint selectSignAndConstant = (select << 2) | (signBit << 1) | constant;
                u0 |= selectSignAndConstant;
            }
        }
        
        /// <summary> Simple vertex for filled triangles (no wireframe edge data). </summary>
        public WireframeVertex(Vector3 pos, Color color)
        {
            f0 = new Vector4(pos.x, pos.y, pos.z, 0);
            f1 = Vector4.zero;
            f2 = Vector4.zero;
            
            u0 = (uint)(color.r*255) << 24 |
                 (uint)(color.g*255) << 16 |
                 (uint)(color.b*255) << 8;
            uint unusedBits = 0;
            u0 |= unusedBits;
        }
    }

    struct PerInstanceData
    {
        public Matrix4x4 objectMatrix;
        public Vec4u extra;
    }
}
