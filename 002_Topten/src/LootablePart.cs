/*
 * Shows one collectable slot of a refreshable prop, chosen by collectableIndex, and queues its
 * collection. The slot's state is read fresh from the prop's native data through the owner's
 * PropBehaviour pointer. resetVisualization seeds wasFull, so each later updateVisualization fires
 * the taken particles only once, when getCollected goes from true to false. While the player holds
 * the interaction, StartVisuals drives progress from 0 to 1 and UpdateVisuals turns progress into
 * emission and colour. EndVisuals or ResetVisuals then return progress to 0.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Part of a <see cref="Prop"/> that awards the player with items as they play, and trigger the wait time until the
/// part can be interacted with again.
/// </summary>
public class LootablePart : MachinePart, IInteractable
{
    public int collectableIndex;
    public float collectionTime = 0.25f;
    public int maxParticles = 300;

    /// <summary>
    /// Last getCollected value seen, so updateVisualization can detect the true-to-false change
    /// instead of replaying particles on every call.
    /// </summary>
    private bool wasFull;
    public ParticleSystem takenSystem;
    private Tween tween;
    private float progress = 0;
    
    /// <summary>
    /// <see cref="updateVisualization"/>
    /// </summary>
    public override unsafe void resetVisualization()
    {
        base.resetVisualization();

        // Seeds the previous state so the first updateVisualization after a reset plays no
        // particles unless the slot actually changes.
        wasFull = owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable.getCollected(collectableIndex);
    }

    /// <summary>
    /// NOTE: this function should NOT change <see cref="wasFull"/> so <see cref="resetVisualization"/> doesn't need to
    /// be ran.
    /// </summary>
    public override unsafe void updateVisualization()
    {
        base.updateVisualization();

        bool isFull = owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable.getCollected(collectableIndex);

        // Play taken system
        if (!isFull && wasFull)
        {
            takenSystem.Play();
        }
        
        // Renderer and collider both follow the flag, so a collected slot is hidden and has no
        // active collider.
        GetComponent<MeshRenderer>().enabled = isFull;
        GetComponent<Collider>().enabled = isFull;
        wasFull = isFull;
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "";
        actionEnabled = false;
        // The error is computed first, so a research lock is reported even when the slot is empty;
        // in that case text stays empty and the action stays disabled.
        errorMessage = ErrorMessage();

        if (owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable.getCollected(collectableIndex))
        {
            RefreshableItemExtraData extraData = owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable;
            string itemName = InventoryItemPrototypes.instance[extraData.givenItem].name;
            text = $"Take x{extraData.amountPerPull} {itemName}";
            actionEnabled = errorMessage == "";
        }
    }

    public unsafe string ErrorMessage()
    {
        RefreshableItemExtraData extraData = owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable;
        return PiperMain.p.game.world.data.researchData.getUnlocked(extraData.requiredId) ? "" : $"Requires research {extraData.requiredId}";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        RefreshableItemExtraData extraData = owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable;
        // Research is checked again so a locked prop queues nothing; the collection is only queued
        // here, not applied to the prop data.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(extraData.requiredId)) return;
        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new(owner.GetComponent<PropBehaviour>()),
            partIndex = collectableIndex
        });
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return interactionMode is FingerInteraction;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        return owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable.getCollected(collectableIndex) &&
               ErrorMessage() == "";
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public float interactionTime()
    {
        return collectionTime;
    }

    public void StartVisuals()
    {
        takenSystem.Play();
        // OutQuad rises quickly at first: halfway through collectionTime, progress is already
        // 0.75.
        tween = DOTween.To(x => progress = x, 0.0f, 1.0f, interactionTime()).SetEase(Ease.OutQuad);
        tween.Play();
    }

    public void EndVisuals()
    {
        takenSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0f;
        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        var emission = takenSystem.emission;
        // Example: at progress 0.5 with maxParticles 300 the rate is 150 per second; at 0 emission
        // stops.
        emission.rateOverTime = progress * maxParticles;
        var main = takenSystem.main;
        // The hue argument runs from 0 to 120 as progress goes from 0 to 1, and alpha is fixed at
        // half.
        Color color = Utils.HSVToRGB(progress * 120f, 1f, 1f);
        color.a = 0.5f;
        main.startColor = color;
    }

}
