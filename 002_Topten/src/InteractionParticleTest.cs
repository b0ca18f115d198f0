/*
 * Holding K plays particles whose emission rate and colour follow a linear 0-to-1 progress tween.
 * Holding past interactionTime fires a burst, flips the mesh's visibility and plays the success
 * system. Releasing early cancels and resets.
 */
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;

public class InteractionParticleTest : MonoBehaviour
{
    /// <summary>
    /// Seconds K has been held; -999 parks it after a finish or release so nothing restarts until K
    /// goes up.
    /// </summary>
    float time = 0;
    public int maxParticles = 1000;
    float progress = 0;
    public float interactionTime = 1;
    public ParticleSystem system;
    void setProgress(float x) => progress = x;

    Tween tween;
    public bool invertMesh = false;
    public MeshRenderer mesh;
    public ParticleSystem successSystem;
    // Start is called before the first frame update
    void Start()
    {
        UpdateInteraction();
        mesh = this.GetComponent<MeshRenderer>();
        mesh.enabled = !invertMesh;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.K))
        {
            // Only the first held frame after re-arming starts the particles and the tween.
            if (time == 0) StartInteraction();
            if (time >= 0) time += Time.deltaTime;
            UpdateInteraction();
            // Parking time at -999 makes EndInteraction run once per hold.
            if (time >= 0 && time > interactionTime){
                EndInteraction();
                time = -999;
            }
        }
        else
        {
            // An unheld frame re-arms the next hold and restores the mesh's default visibility.
            time = 0;
            mesh.enabled = !invertMesh;
        }
        if (Input.GetKeyUp(KeyCode.K)){
            ResetInteraction();
            time = -999;
        }
    }

    void StartInteraction(){
        system.Play();
        tween = DOTween.To(setProgress, 0, 1, interactionTime).SetEase(Ease.Linear);
        tween.Play();
    }

    void EndInteraction(){
        system.TriggerSubEmitter(0);
        ResetInteraction();
        mesh.enabled = invertMesh;
        if (successSystem == null) return;
        successSystem.Play();
    }

    void ResetInteraction(){
        system.Stop();
        tween.Kill();
        progress = 0;
        UpdateInteraction();
    }

    void UpdateInteraction(){
        ParticleSystem.EmissionModule emission = system.emission;
        // Progress 0.5 with maxParticles 1000 gives 500 particles per second.
        emission.rateOverTime = progress * maxParticles;

        ParticleSystem.MainModule particleMain = system.main;
        // Hue runs from 0 (red) to 120 (green) degrees as progress goes from 0 to 1.
        Color col = HSVToRGB(progress * 120, 1F, 1F);
        col.a = 0.5f;
        particleMain.startColor = col;
    }

    public static Color HSVToRGB(float h, float s, float v)
    {
        if (s == 0f)
            return new Color(v,v,v);
        
        else {
            float hf = h / 60f; // sector 0 to 5
            int i = Mathf.FloorToInt(hf);

            float f = hf-i; // fractional part of h
            float p = v * (1 - s);
            float q = v * (1 - s * f);
            float t = v * (1 - s * (1 - f));

            // With h 60, s 1 and v 1: i is 1 and f is 0, so q is 1 and p is 0, giving yellow
            // (1,1,0); default covers sector 5 and anything outside 0–4.
            switch(i)
            {
                case 0: return new Color (v,t,p);
                case 1: return new Color (q,v,p);
                case 2: return new Color (p,v,t);
                case 3: return new Color (p,q,v);
                case 4: return new Color (t,p,v);
                default: return new Color (v,p,q);
            }
        }
    }
}
