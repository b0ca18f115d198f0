using UnityEngine;

public class MaterialPropertyContinuousIndicator : BaseContinuousIndicator
{
    public bool hardRewind = false;
    public string propertyName;

    protected float progress = 0f;
    protected float lastProgress = 0f;

    public override void SetState(float newState)
    {
        base.SetState(newState);

        // The comparison uses the raw newState, so a rejected value can still snap progress.
        if (hardRewind)
            if (progress > newState)
                progress = lastProgress = state; //this just handles what to do if the state is rewinding - hard rewind means progress will start from state
    }

    void Update()
    {
        // Eases toward state by a fraction Time.deltaTime of the gap each frame, so it closes in
        // on the target but never exactly reaches it.
        progress = Mathf.Lerp(lastProgress, state, Time.deltaTime);
        lastProgress = progress;

        // A fresh property block each frame overwrites any other block values on this renderer.
        MaterialPropertyBlock prop = new MaterialPropertyBlock();
        prop.SetFloat(propertyName, progress);
        GetComponent<MeshRenderer>().SetPropertyBlock(prop);
    }
}
