/*
 * Unity component that ties a scene object to one node of its owning prop. setup records the owner
 * and index and numbers the child connection point bodies. After that, getNode resolves the node
 * through the owner's prop handle each time, and Update mirrors the node's satisfied flag onto the
 * optional indicator.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeBody : MonoBehaviour
{
  private bool _connectionsInitialized = false;
  private List<ConnectionPointBody> _myConnectionPointBodies = null;

  public List<ConnectionPointBody> myConnectionPointBodies
  {
    get
    {
      if (!_connectionsInitialized)
      {
        _connectionsInitialized = true;
        // Fetched once, including disabled children, in a fixed order, so the indices setup hands
        // out stay stable.
        _myConnectionPointBodies = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<ConnectionPointBody>(gameObject);
      }
      return _myConnectionPointBodies;
    }
  }

  PropBehaviour owner;
  int indexInOwner;
  public BaseIndicator activeIndicator;

  public virtual void Awake()
  {
    activeIndicator?.Init(false);
  }

  public unsafe Node* getNode()
  {
    Prop* owningProp = owner.propHandle.p;
    return owningProp->getNode(indexInOwner).p;
  }

  public void setup(PropBehaviour owner, int indexInOwner)
  {
    this.owner = owner;
    this.indexInOwner = indexInOwner;

    for (int i = 0; i < this.myConnectionPointBodies.Count; i++)
      myConnectionPointBodies[i].setup(this, i);
  }

  public virtual unsafe void Update()
  {
    if (activeIndicator == null)
      return;
    activeIndicator.SetState(getNode()->satisfied);
  }
}
