/*
 * Keeps a world in step through three syncers and fills that world from the loaded scene. sync()
 * runs the prop, pipe and other-player syncers in that order, and passes true to the first two
 * only until one full pass has finished. movePropsFromSceneToSystem converts each scene
 * PropBehaviour into an allocated world prop and copies its transform and editor-set fields by
 * prototype, then removes the scene object. It then turns each LineToPipeImporter's line renderer
 * into a chain of connected pipe-sphere props built by newSphere. All of these allocations share
 * one spectator AllocatorContext.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Pool;
using DG.Tweening;

/// <summary>
/// Owns the three syncers built from one World and a flag that separates the first sync pass from
/// later ones.
/// </summary>
public class SystemSync {

    public const float FADEOUT_DISTANCE = 100f;
    /// <summary>
    /// Sits 10 units below FADEOUT_DISTANCE.
    /// </summary>
    public const float FADEIN_DISTANCE = 90f;
    public const float COUNT_AS_NEW_PLACEMENT_DISTANCE = 50; //prevent snap back due to fade in if my intent is to make a new placement

    /// <summary>
    /// Created in the constructor, so after construction none of the three syncers is null.
    /// </summary>
    public PropSyncer propSyncer = null;
    public PipeSyncer pipeSyncer = null;
    public OtherPlayerSyncer otherPlayerSyncer = null;
    /// <summary>
    /// Stays false until sync() has run all three syncers once; only then do later calls pass false
    /// to the prop and pipe syncers.
    /// </summary>
    public bool initialSyncDone = false;
    /// <summary>
    /// Gives all three syncers the same World instance.
    /// </summary>
    public SystemSync(World world){
        propSyncer = new PropSyncer(world);
        pipeSyncer = new PipeSyncer(world);
        otherPlayerSyncer = new OtherPlayerSyncer(world);
    }

    public void sync(){
        // The argument is true only on the first call, because the flag is cleared after the first
        // complete pass.
        propSyncer.sync(!initialSyncDone);
        pipeSyncer.sync(!initialSyncDone);
        otherPlayerSyncer.sync();
        // Set only after all three syncers return; if one throws, the flag stays false and the
        // next call runs the first-pass mode again.
        initialSyncDone = true;
    }

    /// <summary>
    /// Runs in two passes: scene props first, then line-to-pipe importers, so the second pass can
    /// find connection points created by the first when it matches a line's start point.
    /// </summary>
    public unsafe void movePropsFromSceneToSystem(World world){
        // This one context, with the spectator player index, is used for every prop and sphere
        // allocated in this method, including those made through newSphere.
        AllocatorContext c = new AllocatorContext();
        c.data.playerIndex = Constants.SPECTATOR_PLAYER_INDEX;
        world.data.goalData.researchPointsProduced = Constants.juicePerSubstrate;
        // Each found component becomes one world prop, and its GameObject is destroyed at the end
        // of the loop body.
        var props = GameObject.FindObjectsOfType<PropBehaviour>();
        foreach(var p in props){
            // allocate returns a handle and world.get turns it into the pointer written below.
            var prop=world.get(world.props.allocate(c));
            prop->prototypeId = p.PropPrototypeId;
            prop->position = (Vec3f)p.transform.position;
            prop->eulerRotation = (Vec3f)p.transform.eulerAngles;
            // Runs after prototype id, position and rotation are assigned and before the per-type
            // fields below are written.
            PropLogic.setupProp(world,prop,c);
            switch(prop->prototypeId){
                // Parts 0 to 2 of this panel start uncollected.
                case PropPrototypeId.HabPanel7:
                    prop->data.multiPart.setCollected(0,false);
                    prop->data.multiPart.setCollected(1,false);
                    prop->data.multiPart.setCollected(2,false);
                    break;
                case PropPrototypeId.CollectableLocker:
                    var lR = StableRandom.GetStableRandom(prop->position,4,1);
                    // The choice depends on the prop position. Parts 0 and 1 stay uncollected, and
                    // among parts 2 to 4 only the part equal to select stays uncollected; for
                    // select 3, parts 2 and 4 are marked collected.
                    int select = StableRandom.GetStableRange(prop->position,1,5,true);
                    prop->data.multiPart.setCollected(0,false);
                    prop->data.multiPart.setCollected(1,false);
                    for(int j = 2;j<5;j++){
                        prop->data.multiPart.setCollected(j,j!=select);
                    }
                    break;
                case PropPrototypeId.CollectableCanisterCrate:
                    // Part 0 stays uncollected. Part j (1 to 5) reads rR[j-1] and is marked
                    // collected when that value is below 50; with rR[0] = 30, part 1 is collected.
                    var rR = StableRandom.GetStableRandom(prop->position,6);
                    prop->data.multiPart.setCollected(0,false);
                    for(int j = 1;j<6;j++){
                        prop->data.multiPart.setCollected(j,rR[j-1]<50);
                    }
                    break;
                case PropPrototypeId.CollectableWorkshopTable:
                    // Part 0 and the part equal to s stay uncollected, and every other part from 1
                    // to 6 is marked collected; for s = 4 that is parts 1, 2, 3, 5 and 6.
                    int s = StableRandom.GetStableRange(prop->position,1,6,true);
                    prop->data.multiPart.setCollected(0,false);
                    for(int j = 1;j<7;j++){
                        prop->data.multiPart.setCollected(j,j!=s);
                    }
                    break;
                // Copies the fluid and the Start and End child transforms. If either child is
                // missing, Find returns null and reading its position throws. Every connection
                // point on node 0 is then fixed to the fluid.
                case PropPrototypeId.PipePassThrough:
                    var ppt = p.GetComponent<PipePassThroughBehaviour>();
                    prop->data.passthrough.fluid = ppt.editorOnly_fluidType;
                    prop->data.passthrough.pos1 = (Vec3f)ppt.transform.Find("Start").position;
                    prop->data.passthrough.rot1 = (Vec3f)ppt.transform.Find("Start").eulerAngles;
                    prop->data.passthrough.pos2 = (Vec3f)ppt.transform.Find("End").position;
                    prop->data.passthrough.rot2 = (Vec3f)ppt.transform.Find("End").eulerAngles;
                    var mainN = world.get(prop->getNode(0));
                    for(int j = 0;j<mainN->connectionPointCount;j++){
                        var cp = world.get(mainN->getConnectionPoint(j));
                        cp->setStaticItemType(world,ppt.editorOnly_fluidType);
                    }
                    break;
                // All six door types share DoorBehaviour, so one block copies sector, required
                // item, access level and starting open state.
                case PropPrototypeId.DoorSingleItem:
                case PropPrototypeId.DoorMaint:
                case PropPrototypeId.DoorGarageItem:
                case PropPrototypeId.DoorHatch:
                case PropPrototypeId.DoorSingleGlass:
                case PropPrototypeId.DoorTriplePanel:
                    var d = p.GetComponent<DoorBehaviour>();
                    prop->data.door.sectorIndex = d._editorOnlySectorIndex;
                    prop->data.door.requiredItem = d._editorOnlyRequiredItem;
                    prop->data.door.accessLevel = d._editorOnlyRequiredResearch;
                    prop->data.door.doorOpen = d._editorOnlyDoorStartsOpen;
                    break;
                case PropPrototypeId.BrokenPipe:
                    var bpb = p.GetComponent<BrokenPipeBehaviour>();
                    prop->data.junk.meshIndex = bpb.meshIndex;
                    break;
                // Unlike the source types, this covers every connection point on every node of the
                // pad, not only node 0.
                case PropPrototypeId.TeleportPad:
                    var tpb = p.GetComponent<TeleportPadBehavior>();
                    for(int j = 0;j<prop->nodeCount;j++){
                        var node = world.get(prop->getNode(j));
                        for(int k = 0; k < node->connectionPointCount;k++){
                            var cp = world.get(node->getConnectionPoint(k));
                            cp->setStaticItemType(world,tpb.editorOnly_fluidRequired);
                        }
                    }
                    prop->data.telepad.group = tpb.editorOnly_group;
                    break;
                // Fixes every connection point on node 0 to the editor fluid.
                case PropPrototypeId.SourceMulti:
                    var smb = p.GetComponent<SourceMultiBehaviour>();
                    var mn = world.get(prop->getNode(0));
                    for(int j = 0;j<mn->connectionPointCount;j++){
                        var cp = world.get(mn->getConnectionPoint(j));
                        cp->setStaticItemType(world,smb.editorOnly_fluidType);
                    }
                    break;
                // Each active editor flag marks that part both collected and upgraded; unset flags
                // leave the part as setup left it.
                case PropPrototypeId.SourceSpark:
                case PropPrototypeId.SourceMultiOperations:
                    var msb = p.GetComponent<MultiSourceBehaviour>();
                    if(msb.editorOnly_firstSourceActive){
                        prop->data.multiPart.setCollected(0,true);
                        prop->setUpgraded(0,true);
                    }
                    if(msb.editorOnly_secondSourceActive){
                        prop->data.multiPart.setCollected(1,true);
                        prop->setUpgraded(1,true);
                    }
                    break;
                // Only connection point 0 of node 0 gets the fluid; the next case does the same
                // for single sources.
                case PropPrototypeId.SourceSmall:
                    var ssb = p.GetComponent<SourceSmallBehaviour>();
                    var nde = world.get(prop->getNode(0));
                    var cpSS = world.get(nde->getConnectionPoint(0));
                    cpSS->setStaticItemType(world,ssb.editorOnly_fluidType);
                    break;
                case PropPrototypeId.SourceSingle:
                    var SsiB = p.GetComponent<SourceSingleBehaviour>();
                    var nodeSS = world.get(prop->getNode(0));
                    var cpSSS = world.get(nodeSS->getConnectionPoint(0));
                    cpSSS->setStaticItemType(world,SsiB.editorOnly_fluidType);
                    break;
                // After the loot settings are copied, slots 0 to maxAmount-1 are marked collected;
                // maxAmount 3 marks slots 0, 1 and 2, and 0 marks none.
                case PropPrototypeId.ToolRack:
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.OxyRack:
                case PropPrototypeId.LootablePanel:
                case PropPrototypeId.CanisterRack:
                    var r = p.GetComponent<RefreshableLootBehavior>();
                    prop->data.refreshable.maxAmount = r.editorOnly_maxAmount;
                    prop->data.refreshable.givenItem = r.editorOnly_itemGiven;
                    prop->data.refreshable.amountPerPull = r.editorOnly_amountPerPull;
                    prop->data.refreshable.requiredId = r.editorOnly_requiredId;
                    for(int j = 0;j<prop->data.refreshable.maxAmount;j++){
                        prop->data.refreshable.setCollected(j,true);
                    }
                    break;
                // These prototypes share CollectableItemBehavior and copy given item, amount and
                // required research.
                case PropPrototypeId.CollectableGreenSlate:
                case PropPrototypeId.CollectableHackSpike:
                case PropPrototypeId.CollectableOverrideModule:
                case PropPrototypeId.CollectablePowerCell:
                case PropPrototypeId.CollectableStruct:
                case PropPrototypeId.CollectablePlasmaCell:
                case PropPrototypeId.CollectableComponent:
                case PropPrototypeId.CollectableGeneric:
                case PropPrototypeId.SecretCompartment:
                case PropPrototypeId.CollectableCart:
                case PropPrototypeId.CollectableChairBacked:
                case PropPrototypeId.CollectableChairControl:
                case PropPrototypeId.CollectableStool:
                case PropPrototypeId.CollectableScreen:
                case PropPrototypeId.CollectableKeyboard:
                case PropPrototypeId.CollectableCanisterLong:
                case PropPrototypeId.CollectableCanisterShort:
                case PropPrototypeId.PumpCapBox:
                    var c1 = p.GetComponent<CollectableItemBehavior>();
                    prop->data.collectable.givenItem = c1.editorOnly_givenItem;
                    prop->data.collectable.amount = c1.editorOnly_amount;
                    prop->data.collectable.requiredId = c1.editorOnly_requiredResearch;
                    break;
                case PropPrototypeId.JunkObject:
                    var jb = p.GetComponent<JunkObjectBehavior>();
                    prop->data.junk.givenItem = jb.editorOnly_givenItem;
                    prop->data.junk.neededItem = jb.editorOnly_neededItem;
                    prop->data.junk.meshIndex = jb.editorOnly_meshIndex;
                    break;
                // Fixes connection point 0 of node 0 to the editor starting input.
                case PropPrototypeId.EndGoalSink:
                    var eb = p.GetComponent<EndGoalSinkBehaviour>();
                    var node2 = world.get(prop->getNode(0));
                    var cp2 = world.get(node2->getConnectionPoint(0));
                    cp2->setStaticItemType(world,eb.editorOnly_startingInput);
                    break;
                // Connection point j takes its fluid and connection type from
                // myConnectionPointBodies[j], so the body array needs at least
                // connectionPointCount entries or indexing throws.
                case PropPrototypeId.ResearchNode:
                    var rnb = p.GetComponent<ResearchNodeBehaviour>();
                    prop->data.researchNode.researchId = rnb.editorOnly_startingResearchId;
                    var bdy = p.GetComponent<NodeBody>();
                    var node3 = world.get(prop->getNode(0));
                    for(int j = 0;j<node3->connectionPointCount;j++){
                        var cp3 = world.get(node3->getConnectionPoint(j));
                        var cpb = bdy.myConnectionPointBodies[j];
                        cp3->setStaticItemType(world,cpb.editorOnly_fluidType);
                        cp3->connectionType = cpb.editorOnly_connectionPointType;
                    }
                    break;
                // These prototypes, like any prototype with no case here, keep only what setupProp
                // gave them.
                case PropPrototypeId.SourceFlux:
                    break;
                case PropPrototypeId.SourceMatter:
                    break;
                case PropPrototypeId.BioVat:
                    break;
                case PropPrototypeId.IntermediatePipeSphere:
                    break;
                case PropPrototypeId.Loom:
                    break;
                case PropPrototypeId.Platform:
                    break;
                case PropPrototypeId.VendingMachine:
                    break;
                case PropPrototypeId.HabPanel1:
                    break;
                case PropPrototypeId.DoubleSlideLocker:
                    break;
                case PropPrototypeId.HabPanel2:
                    break;
                case PropPrototypeId.HabPanel3:
                    break;
                case PropPrototypeId.PlaceableLamp:
                    break;
                case PropPrototypeId.NanitePress:
                    break;
                case PropPrototypeId.BoxCrate:
                    break;
                case PropPrototypeId.Locker:
                    break;
                case PropPrototypeId.Congealer:
                    break;
                case PropPrototypeId.HabPanel4:
                    break;
                case PropPrototypeId.HabPanel5:
                    break;
                case PropPrototypeId.HabPanel6:
                    break;
                case PropPrototypeId.HabPanel8:
                    break;
                case PropPrototypeId.Refinery:
                    break;
                case PropPrototypeId.Reducer:
                    break;
                case PropPrototypeId.SubstrateMaker:
                    break;
                case PropPrototypeId.Cauldron:
                    break;
                case PropPrototypeId.LifeSupport:
                    break;
                case PropPrototypeId.Consolidator:
                    break;
                case PropPrototypeId.PipePuzzle:
                    break;
                case PropPrototypeId.Fabricator:
                    break;
                case PropPrototypeId.CollectableCarbine:
                    break;
                case PropPrototypeId.CollectableRifle:
                    break;
                case PropPrototypeId.CollectableDrone:
                    break;
                case PropPrototypeId.FoamGen:
                    break;
                case PropPrototypeId.CollectableSlideRack:
                    break;
                case PropPrototypeId.CollectableOrbReactor:
                    break;
                case PropPrototypeId.CollectableControlDeskSingle:
                    break;
                case PropPrototypeId.CollectableControlDeskLong:
                    break;
                case PropPrototypeId.CollectableObtainiumTank:
                    break;
            }
            // Destroy takes effect at the end of the frame, so the object is deactivated first to
            // take it out of the scene at once.
            p.gameObject.SetActive(false);
            GameObject.Destroy(p.gameObject);
        }
        // Each line renderer becomes a pipe: its first point becomes the chain's start, and each
        // later point becomes one new sphere connected to the one before it.
        var lineToPipes = GameObject.FindObjectsOfType<LineToPipeImporter>();
        foreach(var l in lineToPipes){
            var lr = l.GetComponent<LineRenderer>();
            var pointsLR = new Vector3[lr.positionCount];
            lr.GetPositions(pointsLR);
            ConnectionPointHandle lastHandle = ConnectionPointHandle.Null;
            ConnectionPointHandle nextHandle = ConnectionPointHandle.Null;
            
            // Scans every allocated connection point that has nothing connected. Any point within
            // 0.1 of the line's first point becomes the start, and when several match, the last
            // one scanned wins. A renderer with zero positions throws when it reads pointsLR[0].
            var pointSlabs = world.connectionPoints.slabs;
            for(int j = 0;j<pointSlabs.size;j++){
                var cp = pointSlabs.get(j);
                if(!cp->slabHeader.allocated) continue;
                if(cp->connectedTo != null) continue;
                var p = (Vec3f)cp->getPosition(world);
                // Line points are offsets added to the renderer's world position only; the
                // object's rotation and scale are not applied.
                var p2 = (Vec3f)(lr.transform.position + pointsLR[0]);
                var distance = (p2-p).magnitude;
                if(distance<0.1f){
                    lastHandle = cp->getHandleToSelf();
                }
            }
            // If no free point lies at the start, a new sphere is placed there and its point 0
            // starts the chain.
            if(lastHandle == ConnectionPointHandle.Null){
                var sph = newSphere(world,(Vec3f)(lr.transform.position + pointsLR[0]),l.pipeType,c);
                lastHandle = sph->getNode(0).p->getConnectionPoint(0);
            }
            
            // Each interior point gets a sphere: the previous tail connects to its point 0, and
            // its point 1 becomes the new tail. With 4 points this gives start to sphere 1, sphere
            // 1 to sphere 2, and sphere 2 to the end sphere, which is 3 connections.
            if(lr.positionCount > 2){
                //curve
                for(int j = 1; j < lr.positionCount-1; j++){
                    Prop* sp = newSphere(world,(Vec3f)(lr.transform.position + 
                        pointsLR[j]),l.pipeType,c);
                    nextHandle = sp->getNode(0).p->getConnectionPoint(0);
                    NodeLogic.connect(world,lastHandle,nextHandle);
                    lastHandle = sp->getNode(0).p->getConnectionPoint(1);
                }
            }
            
            // The last point always gets a new sphere and is never matched against existing
            // points. With a single position, the end sphere sits at the start position and is
            // connected to the start.
            Prop* fp = newSphere(world,(Vec3f)(lr.transform.position + 
                pointsLR[lr.positionCount-1]),l.pipeType,c);
            nextHandle = fp->getNode(0).p->getConnectionPoint(0);
            NodeLogic.connect(world,lastHandle,nextHandle);
            // The importer object is destroyed once its pipe chain exists in the world.
            GameObject.Destroy(l.gameObject);
        }
    }

    /// <summary>
    /// Allocates an IntermediatePipeSphere at the position with default rotation and runs
    /// setupProp. It then sets the pipe type on connection points 0 and 1 of node 0, which callers
    /// use as a sphere's inlet and outlet.
    /// </summary>
    private static unsafe Prop* newSphere(World world, Vec3f position, PipeType pipeType, AllocatorContext allocator){
        var sph=world.get(world.props.allocate(allocator));
        sph->prototypeId = PropPrototypeId.IntermediatePipeSphere;
        sph->position = position;
        PropLogic.setupProp(world,sph,allocator);
        var node=world.get(sph->getNode(0));
        var cp1=world.get(node->getConnectionPoint(0));
        var cp2=world.get(node->getConnectionPoint(1));
        cp1->pipeType=pipeType;
        cp2->pipeType=pipeType;
        return sph;
    }
}
