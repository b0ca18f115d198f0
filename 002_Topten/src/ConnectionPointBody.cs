/*
 * Ties a scene object to one connection point of a node, and reads the live connection data
 * through a pointer on every use instead of storing it. setup must run first: it records the
 * owning NodeBody and the index, creates the property block and scales the object. Update then
 * refreshes the fluid colour and particles on a staggered tick. createTooltips builds the tooltip
 * panels, and updateTooltips refreshes the cached ones for the same point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class ConnectionPointBody : MonoBehaviour, TooltipProvider
{
    [FormerlySerializedAs("connectionPointType")]
    public ConnectionPointType editorOnly_connectionPointType;
    [FormerlySerializedAs("pipeType")]
    public PipeType editorOnly_pipeType = PipeType.Normal;
    [FormerlySerializedAs("fluidType")]
    public FluidPrototypeId editorOnly_fluidType;
    
    [HideInInspector]
    public NodeBody owner;
    [HideInInspector]
    public int indexInOwner;
    public int fluidMatIndex = 0;
    public MeshRenderer fluidRenderer;
    
    private MaterialPropertyBlock contentsBlock;
    public ParticleSystem inputParticles;
    public ParticleSystem outputParticles;

    // Used during placement
    public Transform hologramArrow;

    // Tooltips
    private ConnectionPointTooltip _cpTooltip;

    /// <summary>
    /// Follows the owner to its node and takes the point at indexInOwner. Both fields must be set
    /// by setup before any call.
    /// </summary>
    public unsafe ConnectionPoint* getConnectionPoint() {
        Node* node = owner.getNode();
        return node->getConnectionPoint(indexInOwner).p;
    }
    
    public unsafe void setup(NodeBody owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;
        // SetMaterial fills this block, so it relies on setup having run before it.
        contentsBlock = new MaterialPropertyBlock();

        // Arrows should actually start enabled. This just helps with debugging.
        SetArrowVisability(false);

        // Scales uniformly to four times the pipe type's radius; for example, a radius of 0.25
        // gives a scale of 1 on every axis.
        var size = Constants.pipeTypeRadii[getConnectionPoint()->pipeType]*4f;
        transform.localScale = new Vector3(size,size,size);
    }

    public bool CanConnectTo(ConnectionPointBody other)
    {
        // A point never connects to itself, and a point that is already linked refuses any
        // partner.
        if (other == this) return false;
        if (IsAlreadyConnected()) return false;
        return true;
    }

    public unsafe bool IsAlreadyConnected()
    {
        var cp = getConnectionPoint();
        return cp->connectedTo != null;
    }


    public void SetArrowVisability(bool visable)
    {
        if (hologramArrow == null) return;
        hologramArrow.gameObject.SetActive(visable);
    }
    
    public unsafe void Update()
    {
        // Spreads work over six ticks. An object runs only when its instance ID and the current
        // tick leave the same remainder modulo 6; for example, ID 14 runs on ticks 2, 8, 14 and so
        // on.
        if ((ulong)gameObject.GetInstanceID() % 6 != PiperMain.p.game.world.data.currentTick % 6)	return;

        var cp = getConnectionPoint();
        var connected = cp->connectedTo != null;
        
        // Visualise when batches are formed and split
        SetMaterial(cp->connectionType == ConnectionPointType.Input
            ? cp->staticItemType
            : cp->currentItemType);
            
        // == inputs and outputs from complex systems need no visualisations.
        if (cp->connectionType == ConnectionPointType.IntermediateConnection)
            return;
        
        // Points that lack either particle system stop here, after their fluid colour has been
        // set.
        if (inputParticles == null || outputParticles == null) return;

        // == cosmetics

        if (!connected)
        {
            bool satisfied = cp->satisfied;

            // While unconnected, an input always shows particles in its fixed fluid colour, and an
            // output shows them only while satisfied. Any other type leaves the particles as they
            // are.
            switch (cp->connectionType)
            {
                case ConnectionPointType.Input:
                    SetParticleColor(cp->staticItemType);
                    inputParticles.Play();
                    break;
                case ConnectionPointType.Output:
                    if (satisfied)
                    {
                        SetParticleColor(cp->staticItemType);
                        outputParticles.Play();
                    }
                    else
                    {
                        outputParticles.Stop();
                    }
                    break;
            }
        }
        else
        {
            // Once connected, both systems are stopped and cleared, so no leftover particles stay
            // visible.
            inputParticles.Stop();
            inputParticles.Clear();

            outputParticles.Stop();
            outputParticles.Clear();
        }
    }

    public void SetMaterial(FluidPrototypeId fluidType)
    {
        if (fluidRenderer == null) return;

        // The RGB values are doubled and alpha is forced to 1 for the emission colour; for
        // example, (0.3, 0.2, 0.1, 0.5) becomes (0.6, 0.4, 0.2, 1).
        Vector4 color = FluidPrototypes.instance[fluidType].color; 
        color.x *= 2;
        color.y *= 2;
        color.z *= 2;
        color.w = 1;
        
        // Reading the renderer's current block first keeps any other overrides already set on that
        // material slot.
        fluidRenderer.GetPropertyBlock(contentsBlock, fluidMatIndex);
        contentsBlock.SetFloat("_ScrollSpeed", 0);
        contentsBlock.SetVector("_EmissionColor", color);
        fluidRenderer.SetPropertyBlock(contentsBlock, fluidMatIndex);
    }

    public void SetParticleColor(FluidPrototypeId fluidType)
    {
        // The start colours are struct copies, so each edited colour must be assigned back through
        // its module to take effect.
        var outputMain = outputParticles.main;
        var outputStartColor = outputMain.startColor;

        var inputMain = inputParticles.main;
        var inputStartColor = inputMain.startColor;
        
        Vector4 color = FluidPrototypes.instance[fluidType].color;
        inputStartColor.color = color;
        outputStartColor.color = color;

        outputMain.startColor = outputStartColor;
        inputMain.startColor = inputStartColor;
    }

    public List<VisualElement> createTooltips()
    {
        unsafe {
            var cp = getConnectionPoint();
            Node* node = cp->owner.p;
            Prop* prop = node->owner.p;

            // End goal sinks, and point 0 of the first node of a HabPanel3, get the
            // end-goal-or-research form of the main tooltip.
            bool isEndGoal = prop->prototypeId == PropPrototypeId.EndGoalSink;
            // first connection in science hub
            bool isScienceHub = prop->prototypeId == PropPrototypeId.HabPanel3
                                && node == prop->getNode(0).p
                                && indexInOwner == 0;
            bool endGoalOrResearch = isEndGoal || isScienceHub;
            _cpTooltip = ConnectionPointTooltip.Create(cp->getHandleToSelf(), endGoalOrResearch, isEndGoal);
            var tooltips = new List<VisualElement> { _cpTooltip };

            // The cached fluid list is reset on each build, so updateTooltips refreshes it only
            // when the latest build was for an end goal sink.
            _fluidListTooltip = null;

            // Second panel: extra content depending on type
            if (isEndGoal)
            {
                _fluidListTooltip = EndGoalSinkBehaviour.BuildFluidListTooltip();
                tooltips.Add(_fluidListTooltip);
            }
            else if (!endGoalOrResearch && prop->prototypeId != PropPrototypeId.HabPanel3
                     && cp->connectionType == ConnectionPointType.Input
                     && cp->staticItemType != FluidPrototypeId.None)
            {
                // Only plain inputs with a set fluid, outside HabPanel3 and end goal props, get a
                // fluid panel.
                tooltips.Add(FluidTooltip.Create(cp->staticItemType));
            }

            return tooltips;
        }
    }

    // Cached reference for the fluid list panel so updateTooltips can refresh it
    private TooltipElement _fluidListTooltip;

    public unsafe void updateTooltips()
    {
        var cp = getConnectionPoint();
        // Before createTooltips has run, both cached panels are null, and these calls skip them.
        _cpTooltip?.Update(cp->getHandleToSelf());

        if (_fluidListTooltip != null)
            EndGoalSinkBehaviour.UpdateFluidListTooltip(_fluidListTooltip, cp);
    }
}
