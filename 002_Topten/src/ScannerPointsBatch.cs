/*
 * Draws a point cloud with a single indirect indexed instanced draw. A six-index quad mesh and the
 * draw arguments are built once in the constructor. On each draw, the whole points array is
 * uploaded to a structured buffer that the material reads as _PerInstanceData. The point size is
 * pushed to the material only when it has changed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class ScannerPointsBatch : IDisposable {
    Mesh mesh;
    Material material;
    GraphicsBuffer bufferWithArgs;
    GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    public const int POINTS_COUNT = 300000;
    GraphicsBuffer perInstanceBuffer;
    /// <summary>
    /// Holds three floats per point, so the array has 900000 entries.
    /// </summary>
    public readonly float[] points = new float[POINTS_COUNT * 3];
    /// <summary>
    /// Starts at -1 so the first draw always pushes the size to the material.
    /// </summary>
    private float currentScannerPointSizeInPx = -1;
    public float scannerPointSizeInPx = 5;

    private static VertexAttributeDescriptor[] lineVertexAttributes = {
        new VertexAttributeDescriptor(VertexAttribute.TexCoord0, dimension: 4),
    };

    private int scannerPointSizeInPxShaderId = Shader.PropertyToID("_scannerPointSizeInPx");
    private int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    private struct ScannerPointVertex {
        public Vector4 pos;
    }
    
    public ScannerPointsBatch() {
        Shader shader = Shader.Find("Custom/ScannerPointsShader");
        material = new Material(shader);
        // Holds one IndirectDrawIndexedArgs entry: five 4-byte values for index count, instance
        // count, start index, base vertex and start instance.
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, 4 * 5);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];

        // Must run before the SetData call below, because it writes indexCountPerInstance into the
        // argument data that SetData uploads.
        setupBaseMesh();
        perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, points.Length, Marshal.SizeOf(typeof(float)));
        material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);

        // The arguments are uploaded only here, so every draw issues this same instance count.
        bufferWithArgsData[0].instanceCount = (uint)points.Length;
        bufferWithArgs.SetData(bufferWithArgsData);
    }

    public void draw(RasterGraphContext context) {
        if (currentScannerPointSizeInPx != scannerPointSizeInPx) {
            material.SetFloat(scannerPointSizeInPxShaderId, scannerPointSizeInPx);
            currentScannerPointSizeInPx = scannerPointSizeInPx;
        }
        
        // The full array is uploaded every frame, whether or not all of it is in use.
        perInstanceBuffer.SetData(points);
        context.cmd.DrawMeshInstancedIndirect(
            mesh,
            submeshIndex: 0, 
            material,
            shaderPass: 0,
            bufferWithArgs);
    }

    void setupBaseMesh() {
        List<ScannerPointVertex> vertices = new List<ScannerPointVertex>();
        List<uint> indices = new List<uint>();
        // just 4 vertices of a quad
        Vector4 v1 = new Vector4(-1.0f, -1.0f, 0, 0);
        Vector4 v2 = new Vector4( 1.0f, -1.0f, 0, 0);
        Vector4 v3 = new Vector4(-1.0f,  1.0f, 0, 0);
        Vector4 v4 = new Vector4( 1.0f,  1.0f, 0, 0);
        uint baseIndex = (uint)vertices.Count;
        vertices.Add(new ScannerPointVertex() { pos = v1 });
        vertices.Add(new ScannerPointVertex() { pos = v2 });
        vertices.Add(new ScannerPointVertex() { pos = v3 });
        vertices.Add(new ScannerPointVertex() { pos = v4 });
        // Two triangles, (0,1,2) and (1,3,2), cover the quad.
        indices.Add(baseIndex);
        indices.Add(baseIndex + 1);
        indices.Add(baseIndex + 2);
        indices.Add(baseIndex + 1);
        indices.Add(baseIndex + 3);
        indices.Add(baseIndex + 2);

        mesh = new Mesh();
        mesh.SetVertexBufferParams(vertices.Count, lineVertexAttributes);
        mesh.SetIndexBufferParams(indices.Count, IndexFormat.UInt32);
        // Bounds are not computed from these corner positions.
        MeshUpdateFlags flags = MeshUpdateFlags.DontRecalculateBounds;

        mesh.SetVertexBufferData(vertices, 0, 0, vertices.Count, flags: flags);
        mesh.SetIndexBufferData(indices, 0, 0, indices.Count, flags: flags);
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new SubMeshDescriptor(0, indices.Count, MeshTopology.Triangles), flags);

        // Sets the index count to 6; the constructor uploads it afterwards.
        bufferWithArgsData[0].indexCountPerInstance = (uint)indices.Count;
    }

    public void Dispose() {
        // Unity objects are released with Destroy, and graphics buffers with Dispose.
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer.Dispose();
    }
}
