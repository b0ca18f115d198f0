/*
 * Switches a hinged rigidbody between a frozen off pose and a free-swinging on pose. It does this
 * by swapping the joint axis and the rotation constraints whenever the indicator turns on or off.
 */
using DG.Tweening.Core;
using UnityEngine;

[RequireComponent(typeof (Rigidbody))]
[RequireComponent(typeof (HingeJoint))]
public class HingeAxisIndicator : BaseIndicator
{
  public Vector3 onAxis;
  public Vector3 offAxis;
  public bool falseStateRotationReset = false;
  private HingeJoint _joint;
  private Rigidbody _rigidbody;

  /// <summary>
  /// Caches the joint and rigidbody that the RequireComponent attributes put on this object.
  /// </summary>
  public override void Awake()
  {
    this._joint = this.GetComponent<HingeJoint>();
    this._rigidbody = this.GetComponent<Rigidbody>();
  }

  public override void Start()
  {
    base.Start();
    this._joint.axis = this.offAxis;
    this._rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
    // Scaling the connected body's inverse mass to zero makes the joint treat that body as
    // immovable.
    this._joint.connectedMassScale = 0.0f;
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(false);
    this._rigidbody.constraints = RigidbodyConstraints.None;
    this._joint.axis = this.onAxis;
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(false);
    this._rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
    this._joint.axis = this.offAxis;
    // The reset is optional; when it is set, the part also snaps back to identity local rotation
    // when turned off.
    if (!this.falseStateRotationReset)
      return;
    this._joint.transform.localRotation = Quaternion.identity;
  }
}
