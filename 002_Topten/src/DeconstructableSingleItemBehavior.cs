/*
 * A hold-to-take collectable with particle feedback. StartVisuals plays the effect and tweens
 * progress from 0 to 1 over interactionTime. UpdateVisuals maps progress to emission rate and
 * colour. EndVisuals fires a sub-emitter, detaches the spent system and swaps in a fresh copy,
 * then resets.
 */
using DG.Tweening;

using Unity.VisualScripting;
using UnityEngine.UIElements;
using UnityEngine;
using static Utils;

public class DeconstructableSingleItemBehavior : CollectableItemBehavior {
	public ParticleSystem takenSystem;
	public float removeTime = 0.25f;
	/// <summary>
	/// This is the emission rate at full progress.
	/// </summary>
	public int deconParticles = 1000;
	private Tween tween;
	private float progress = 0f;
	public DeconstructableSingleItemBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId) { }

	public override float interactionTime() {
		return removeTime;
	}

	public override void StartVisuals() {
		takenSystem.Play();
		tween = DG.Tweening.DOTween.To(x => progress = x, 0f, 1f, interactionTime()).SetEase(Ease.OutQuad);
		tween.Play();
	}

	public override void EndVisuals() {
		var newTakeSystem =
			Instantiate(takenSystem.gameObject, takenSystem.transform.parent); //generate new take effect
		// This fires only on the old system, which keeps its settings from the last UpdateVisuals.
		takenSystem.TriggerSubEmitter(0);
		takenSystem.transform.SetParent(null); //remove old take effect and have it finish animating independently
		takenSystem.AddComponent<OneTimeParticle>();
		takenSystem.Stop(false);
		takenSystem = newTakeSystem.GetComponent<ParticleSystem>();
		ResetVisuals();
	}

	public override void ResetVisuals() {
		takenSystem.Stop();
		tween.Kill();
		progress = 0f;
		UpdateVisuals();
	}

	public override void UpdateVisuals() {
		var takenSystemEmission = takenSystem.emission;
		// At progress 0.5 with 1000 particles, the emission is 500 per second; the hue argument
		// runs from 0 at the start to 120 at full progress, with half alpha.
		takenSystemEmission.rateOverTime = progress * deconParticles;
		var takenSystemMain = takenSystem.main;
		var color = Utils.HSVToRGB(progress * 120.0f, 1.0f, 1.0f);
		color.a = 0.5f;
		takenSystemMain.startColor = color;
	}

	public override bool IsBeingInteractedWith() {
		// ResetVisuals sets progress back to zero, so this turns false once visuals end.
		return progress > 0f;
	}
}
