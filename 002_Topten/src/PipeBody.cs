/*
 * Pipe visuals stretch one mesh transform between two world points. PipeBase places the mesh at
 * the start point, turns it toward the end point and sets its local z scale to the distance.
 * FakePipeBody draws from two stored positions and hides the mesh while either still holds the
 * invalid marker. PipeBody reads both ends of a ConnectionPair from the world through pointers,
 * and every sixth tick it recolours its child renderers from the fluid and consuming state at end
 * a. PipeBody also acts as a tooltip provider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public abstract class PipeBase : MonoBehaviour
{
    public Transform pipeMesh;

    public abstract float CurrentPipeLength();

    /// <summary>
    /// Only the z scale tracks length, so going from (0,0,0) to (3,4,0) gives a z scale of 5, and x
    /// and y keep their current values.
    /// </summary>
    protected void SetPipeMesh(Vector3 from, Vector3 to)
    {
        pipeMesh.gameObject.SetActive(true);
        pipeMesh.position = from;
        pipeMesh.LookAt(to);
        var length = Vector3.Distance(from, to);
        var scale = pipeMesh.localScale;
        pipeMesh.localScale = new Vector3(scale.x, scale.y, length);
    }
}

public class FakePipeBody : PipeBase
{
    public Vector3 fromPos;
    public Vector3 toPos;

    public float pipeScale = 1f;

    /// <summary>
    /// Both ends start out invalid, so the mesh stays hidden until callers set fromPos and toPos
    /// and call refreshMesh again.
    /// </summary>
    public void Awake()
    {
        invalidate();
        refreshMesh();
    }

    public void invalidate()
    {
        fromPos = Utils.INVALID_VECTOR3;
        toPos = Utils.INVALID_VECTOR3;
    }
    /// <summary>
    /// The mesh is shown only when both ends are valid. After SetPipeMesh sets the length, x and y
    /// are replaced by pipeScale and the computed z is kept.
    /// </summary>
    public void refreshMesh()
    {
        if (toPos != Utils.INVALID_VECTOR3 && fromPos != Utils.INVALID_VECTOR3)
        {
            SetPipeMesh(fromPos, toPos);
            // HACK: Apply pipeScale
            var s = pipeMesh.transform.localScale;
            pipeMesh.transform.localScale = new Vector3(pipeScale, pipeScale, s.z);
            pipeMesh.gameObject.SetActive(true);
        }
        else
        {
            pipeMesh.gameObject.SetActive(false);
        }
    }

    public override float CurrentPipeLength()
            => Vector3.Distance(fromPos, toPos);
}

public class PipeBody : PipeBase, TooltipProvider
{
    public ConnectionPair connection;
    public GameObject RingPrefab;
    
    private List<Transform> ringTFs;
    public float ringsPerLength = 0f;

    private MaterialPropertyBlock contentsBlock;

    /// <summary>
    /// setup must run before Update reaches SetMaterial, because the property block that
    /// SetMaterial fills is created here.
    /// </summary>
    public void setup(ConnectionPair connection, bool isNewPlacement)
    {
        this.connection = connection;
        
        unsafe
        {
            var from = PiperMain.p.game.world.get(this.connection.a);
            var to = PiperMain.p.game.world.get(this.connection.b);

            Vector3 pos1 = from->getPosition(PiperMain.p.game.world);
            Vector3 pos2 = to->getPosition(PiperMain.p.game.world);

            // Only new placements play the sound, at the midpoint of the two ends.
            if(isNewPlacement)
            {
                var playPos = (pos1 + pos2) / 2f;
                PiperMain.p.game.soundEffectManager.playOnce("PlacePipe", playPos);
            }

            transform.position = pos1;

            SetPipeMesh(pos1, pos2);

            contentsBlock = new MaterialPropertyBlock();
        }
    }

    /// <summary>
    /// Colour and scroll come from end a only. Scroll is -0.2 while that end is consuming and 0
    /// otherwise. Emission is the fluid colour's RGB doubled with alpha forced to 1, so (0.5, 0.25,
    /// 0) becomes (1, 0.5, 0, 1).
    /// </summary>
    public void SetMaterial()
    {
        unsafe
        {
            var fromCP = PiperMain.p.game.world.get(connection.a);

            // ScrollSpeed
            var scrollSpeed = fromCP->consuming ? -0.2f : 0f;

            // EmissionColor
            var fluidType = fromCP->currentItemType;
            // Casting through Vector3 drops the colour's alpha before w is set to 1 below.
            var emissionColor = (Vector4)((Vector3)FluidPrototypes.instance[fluidType].color);
            emissionColor.x *= 2f;
            emissionColor.y *= 2f;
            emissionColor.z *= 2f;
            emissionColor.w = 1f;

            var meshes = GetComponentsInChildren<MeshRenderer>();

            foreach(var mesh in meshes)
            {
                // One block is shared by every child renderer, and reading each renderer's current
                // block first keeps its other properties when the two values are written.
                mesh.GetPropertyBlock(contentsBlock);
                contentsBlock.SetFloat("_ScrollSpeed", scrollSpeed);
                contentsBlock.SetVector("_EmissionColor", emissionColor);
                mesh.SetPropertyBlock(contentsBlock);
            }
        }
    }

    /// <summary>
    /// The list is emptied after its ring objects are destroyed, so a later disable finds nothing
    /// left to destroy.
    /// </summary>
    void OnDisable()
    {
        if(ringTFs != null)
        {
            foreach(var ringTF in ringTFs)
            {
                DestroyImmediate(ringTF.gameObject);
            }
            ringTFs.Clear();
        }
    }

    void Update()
    {
        var distributionTicks = 6UL;

        // Instance id mod 6 spreads pipes over six tick phases. An id of 14 gives phase 2, so that
        // pipe refreshes on ticks 2, 8, 14 and so on. Update runs per frame, so it can refresh
        // more than once within a matching tick.
        if ((ulong)gameObject.GetInstanceID() % distributionTicks != PiperMain.p.game.world.data.currentTick % distributionTicks)
            return;

        SetMaterial();
    }

    /// <summary>
    /// Length is read from the live endpoint positions, not from the mesh.
    /// </summary>
    public override unsafe float CurrentPipeLength()
        => Vector3.Distance(
            PiperMain.p.game.world.get(connection.a)->getPosition(PiperMain.p.game.world),
            PiperMain.p.game.world.get(connection.b)->getPosition(PiperMain.p.game.world));

    private PipeTooltip _pipeTooltip;

    /// <summary>
    /// The tooltip is kept so updateTooltips can refresh it, and until this runs updateTooltips
    /// does nothing.
    /// </summary>
    public List<VisualElement> createTooltips()
    {
        _pipeTooltip = PipeTooltip.Create(connection);
        var elements = new List<VisualElement>();
        elements.Add(_pipeTooltip);
        return elements;
    }

    public void updateTooltips()
    {
        _pipeTooltip?.Update(connection);
    }

    public TooltipVisibilityFlags getVisibilityFlags()
    {
        return TooltipVisibilityFlags.Normal | TooltipVisibilityFlags.PipeView;
    }
}
