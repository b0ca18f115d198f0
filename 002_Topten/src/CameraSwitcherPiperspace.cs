/*
 * Lets the L key cycle through the scene's cutscene cameras and lets other code jump to one camera
 * by its own index value. GetCameras fills the shared cameras list with every CutsceneCamera in
 * the scene, sorted by CutsceneCamera.index. Init must run before the list is used. NextCamera and
 * SetCamera both turn on one camera, start its transform tweener and any DOTweenPath, and switch
 * the rest off. Both then disable the player's character camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class CameraSwitcherPiperspace : MonoBehaviour
{
    /// <summary>
    /// Position in the cameras list, not a CutsceneCamera.index value; Update wraps it, so with 3
    /// cameras it goes 0, 1, 2, 0.
    /// </summary>
    public int index = 0;
    public List<CutsceneCamera> cameras;

    /// <summary>
    /// Must be called before Update or NextCamera can use the camera list.
    /// </summary>
    public void Init()
    {
        GetCameras();
    }
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.L) && cameras.Count > 0)
        {
            index = (index + 1) % cameras.Count;
            NextCamera();
        }
        // K turns off every cutscene camera but leaves the player's character camera disabled.
        if(Input.GetKeyDown(KeyCode.K)){
            DisableCutsceneCameras();
        }
    }

    void DisableCutsceneCameras()
    {
        for (int i = 0; i < cameras.Count; i++)
        {
            cameras[i].SetCameraState(false);
        }
    }
    
    /// <summary>
    /// Turns on the camera at list position index and stops the others' tweeners; path tweens
    /// restart from their start each time.
    /// </summary>
    void NextCamera()
    {
        for (var i = 0; i < cameras.Count; i++)
        {
            if (i == index)
            {
                cameras[i].SetCameraState(true);
                cameras[i].GetComponent<ObjectTransformTweener>()?.StartTween();
                var path = cameras[i].gameObject.GetComponent<DOTweenPath>();
                if (path != null)
                {
                    path.DORestart();
                    Debug.Log("Restarting Path");
                }
            }
            else
            {
                cameras[i].SetCameraState(false);
                cameras[i].GetComponent<ObjectTransformTweener>()?.KillTween();
            }
        }
        // The list is rebuilt after switching, so the next L press indexes the freshly sorted
        // list.
        GetCameras();
        PiperMain.p.game.playerObject.characterCamera.enabled = false;
    }
    
    /// <summary>
    /// Matches on each camera's index field rather than list position, so the index value does not
    /// have to equal the camera's place in the list. If no camera matches, every camera is switched
    /// off and only the character camera is disabled.
    /// </summary>
    public void SetCamera(int index, Action onComplete = null)
    {
        Debug.Log("Setting Camera");
        for (var i = 0; i < cameras.Count; i++)
        {
            if (cameras[i].index == index)
            {
                cameras[i].SetCameraState(true);
                cameras[i].GetComponent<ObjectTransformTweener>()?.StartTween(onComplete);
                // The player is moved to the chosen camera's position.
                PiperMain.p.game.playerObject.teleport(cameras[i].transform.position);
                var path = cameras[i].gameObject.GetComponent<DOTweenPath>();
                if (path != null)
                {
                    path.DORestart();
                    if (onComplete != null)
                    {
                        // The flag lives in this call's closure, so the path's completion can run
                        // onComplete at most once per SetCamera call.
                        var firedOnce = false;
                        path.tween.OnComplete(() =>
                        {
                            if (!firedOnce)
                            {
                                firedOnce = true;
                                onComplete();
                            }
                        });
                    }
                }
            }
            else
            {
                cameras[i].SetCameraState(false);
                cameras[i].GetComponent<ObjectTransformTweener>()?.KillTween();
            }
        }
        PiperMain.p.game.playerObject.characterCamera.enabled = false;
    }
    void GetCameras()
    {
        // Sorting by index gives NextCamera a stable order no matter what order Unity returns the
        // objects in.
        cameras = FindObjectsByType<CutsceneCamera>(FindObjectsSortMode.None).ToList().OrderBy(a => a.index).ToList();
    }
}
