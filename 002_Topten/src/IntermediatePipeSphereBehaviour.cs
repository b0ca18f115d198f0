/*
 * Pipe junction sphere whose collider fits its pipe. On reset, the sphere collider radius is taken
 * from Constants.pipeTypeRadii for the pipe type of node 0's first connection point.
 */
using UnityEngine;

public class IntermediatePipeSphereBehaviour : PropBehaviour
{
    public IntermediatePipeSphereBehaviour() : base(PropPrototypeId.IntermediatePipeSphere)
    {

    }

    /// <summary>
    /// Raw pointer to the prop's node 0.
    /// </summary>
    public unsafe Node* getNode()
    {
        return propHandle.p->getNode(0).p;
    }
    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        Prop* propBody = propHandle.p;
        Node* node = PiperMain.p.game.world.get(propBody->getNode(0));
        ConnectionPoint* connectionPoint = PiperMain.p.game.world.get(node->getConnectionPoint(0));

        float radius = Constants.pipeTypeRadii[connectionPoint->pipeType];
        
        GetComponent<SphereCollider>().radius = radius;
    }
}
