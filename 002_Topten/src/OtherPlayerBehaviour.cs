using UnityEngine;

public class OtherPlayerBehaviour : MonoBehaviour
{
  public GameObject head;
  public PlayerText playerText;

  // turn off when you're possessing an object
  public GameObject visuals;

  public void Awake()
  {
    SUtil.ReleaseAssert(head != null);
    SUtil.ReleaseAssert(playerText != null);
  }

  private void Update()
  {
    // if looking at a camera, don't show yourself. we're close to your head :)
    if (PiperMain.p.cameraToUse > -1)
    {
      visuals.SetActive(false);
      playerText.setText("");
    }
  }
}
