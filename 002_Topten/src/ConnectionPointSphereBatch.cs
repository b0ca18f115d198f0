/*
 * Draws all connection point spheres gathered in a frame with one indirect instanced call. start
 * clears the instance list, and add packs each point's position, handle, colour and size into it.
 * end then uploads the list and issues the draw on the given render graph context. The sphere mesh
 * is copied once, at construction, from Unity's built-in sphere using 16-bit indices. Dispose
 * releases the mesh, the material and both buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Serialization;

// Separate copy of PlanetSphereBatch.
// (This data needs to be kept separate so Connection Points can be culled independently of planets.) 
public class ConnectionPointSphereBatch : IDisposable
{
    Mesh mesh;
    Material material;
    /// <summary>
    /// Holds one set of indexed indirect arguments. setupMesh fixes the index count, and end
    /// rewrites only the instance count each frame.
    /// </summary>
    GraphicsBuffer bufferWithArgs;
    
    // For single GPU system, don't see the point of double buffering.
    GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    GraphicsBuffer perInstanceBuffer;
    /// <summary>
    /// Element count of the current per-instance buffer. It only grows, following the list's
    /// capacity.
    /// </summary>
    int perInstanceBufferCapacity = 0;
    List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();

    static VertexAttributeDescriptor[] connectionPointVertexAttributes = new[] {
        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 4)
    };
    
    readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    public ConnectionPointSphereBatch()
    {
        Shader shader = Shader.Find("Custom/ConnectionPointSphere");
        material = new Material(shader);
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
        setupMesh();
    }

    void setupMesh()
    {
        List<ConnectionPointVertex> vertices = new();
        List<ushort> triangles = new();
        var testMesh = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");
        foreach (var vertex in testMesh.vertices)
        {
            // Positions are widened to four floats with w = 1 to match the single Float32×4
            // position attribute.
            vertices.Add(new ConnectionPointVertex {
                pos = new Vector4(vertex.x, vertex.y, vertex.z, 1f),
            });
        }
        foreach (var index in testMesh.triangles)
        {
            // Indices are narrowed to ushort, so the source sphere must have at most 65536
            // vertices.
            triangles.Add((ushort)index);
        }

        mesh = new Mesh();
        mesh.SetVertexBufferParams(vertices.Count, connectionPointVertexAttributes);
        mesh.SetIndexBufferParams(triangles.Count, IndexFormat.UInt16);
        var flags = MeshUpdateFlags.DontRecalculateBounds;
        mesh.SetVertexBufferData(vertices, 0, 0, vertices.Count, 0, flags);
        mesh.SetIndexBufferData(triangles, 0, 0, triangles.Count, flags);
            
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new SubMeshDescriptor(0, triangles.Count, MeshTopology.Triangles), flags);

        // Setup the buffer w/mesh info
        bufferWithArgsData[0].indexCountPerInstance = (uint)triangles.Count;
    }
    
    public void start()
    {
        perInstanceDataList.Clear();
    }

    public void add(ConnectionPointHandle connectionPointHandle, Vector3 pos, Color32 fillColor, float radiusInMetres, int minRadiusInPixels)
    {
        // Puts the colour in the top three bytes with red highest and leaves the low byte zero;
        // for example, (255, 128, 0) packs to 0xFF800000.
        uint flags = ((uint)fillColor.r << 24) | ((uint)fillColor.g << 16) | ((uint)fillColor.b << 8); // no gamma correction for dithering
        var extra = new Vec4u
        {
            x = (uint)connectionPointHandle.real.v,
            y = connectionPointHandle.real._playerIndexAndGeneration,
            z = flags,
        };
        perInstanceDataList.Add(new PerInstanceData
        {
            objectPos = new Vector4(pos.x,pos.y,pos.z,1),
            extra = extra,
            radiusInMetres = radiusInMetres,
            minRadiusInPixels = minRadiusInPixels,
        });
    }
    
    public void end(RasterGraphContext context)
    {
        // If nothing was added, there is no upload and no draw this frame.
        if (perInstanceDataList.Count == 0)
            return;

        // The buffer is sized to the list's capacity, not its count. It is reallocated, and
        // rebound to the material, only when the list has grown beyond the last size.
        if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            if (perInstanceBuffer != null)
                perInstanceBuffer.Dispose();
                
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }
        
        // Set the data for the number of vertices we're going to draw:
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);
            
        // Update the instance count while preserving data already set up in the args handle:
        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);

        // Draws submesh 0 with shader pass 0, and each instance's data comes from the structured
        // buffer bound on the material.
        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs);
    }

    public void Dispose()
    {
        // Destroy removes the Unity objects at the end of the frame, while the GPU buffers are
        // released at once.
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        if (perInstanceBuffer != null)
            perInstanceBuffer.Dispose();
    }

    /// <summary>
    /// Sequential layout keeps the uploaded bytes in field order: position, handle and colour
    /// words, then the two sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct PerInstanceData
    {
        public Vector4 objectPos;
        public Vec4u extra;
        public float radiusInMetres;
        public float minRadiusInPixels;
    }
    
    [StructLayout(LayoutKind.Sequential)]
    struct ConnectionPointVertex
    {
        public Vector4 pos;
    }
}
