/*
 * Batches line segments between connection points and draws them all with one procedural indirect
 * call. Each frame, start clears the list, strokeLineWorld appends one instance per segment, and
 * end uploads the list to a structured buffer and draws, so the calls must come in that order.
 * Dispose frees both GPU buffers and the material.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering.RenderGraphModule;

public class LinesBatch : System.IDisposable
{
    /// <summary>
    /// Two endpoint positions plus four unsigned words; its marshalled size sets the structured
    /// buffer's stride.
    /// </summary>
    struct PerInstanceData
    {
        public Vector4 posA, posB;
        public Vec4u extra;
    };
    
    private Material material;
    private GraphicsBuffer perInstanceBuffer;
    System.Collections.Generic.List<PerInstanceData> perInstanceDataList = new();
    private int perInstanceBufferCapacity = 0;
    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
    readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");
    private float currentLineWidthInPx = -1;
    public float lineWidthInPx = 5f;

    public LinesBatch()
    {
        material = new Material(Shader.Find("Custom/LineShader"));

        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
        // Six indices per instance, meaning two triangles for each line; instanceCount is filled
        // in by end.
        bufferWithArgsData[0].indexCountPerInstance = 6;
    }

    public void start()
    {
        perInstanceDataList.Clear();
    }

    public void end(RasterGraphContext context)
    {
        if (perInstanceDataList.Count == 0)
            return;
        // currentLineWidthInPx starts at -1, so the first end call always sets the width.
        if (currentLineWidthInPx != lineWidthInPx)
        {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }
        
        // Sized from the list's Capacity rather than Count, so the buffer is reallocated only when
        // the list has grown, and it never shrinks.
        if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, System.Runtime.InteropServices.Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }
        
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);
        bufferWithArgsData[0].instanceCount = (uint) perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);
        
        context.cmd.DrawProceduralIndirect(Matrix4x4.identity, material, 0, MeshTopology.Triangles, bufferWithArgs);
    }

    public unsafe void strokeLineWorld(ConnectionPointHandle aHandle, ConnectionPointHandle bHandle)
    {
        ConnectionPoint* a = aHandle.p;
        ConnectionPoint* b = bHandle.p;
        Vector3 color = FluidPrototypes.instance[a->currentItemType].pipeViewColor;
        // Packs each colour channel, scaled to 0..255, into the top three bytes and leaves the low
        // byte zero; for example, (1, 0.5, 0) gives 0xFF7F0000.
        uint color_packed = ((uint) (color.x * 255f) << 24) | ((uint) (color.y * 255f) << 16) | ((uint) (color.z * 255f) << 8);
        Vec4u extra = new Vec4u
        {
            x = (uint) aHandle.real.v,
            y = aHandle.real._playerIndexAndGeneration,
            z = color_packed
        };
        perInstanceDataList.Add(new PerInstanceData
        {
            posA = a->getPosition(PiperMain.p.game.world),
            posB = b->getPosition(PiperMain.p.game.world),
            extra = extra
        });
    }

    public void Dispose()
    {
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
        Object.Destroy(material);
    }
}
