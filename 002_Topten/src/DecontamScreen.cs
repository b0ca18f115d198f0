/*
 * Runs a timed sequence with four views, showing one at a time, driven by a small state machine. A
 * left click in Idle starts a run that turns on the particles and the alternate light and fills a
 * ring over decontaminationTime seconds. When the timer runs out the state becomes Failed, and a
 * further click returns it to Idle. Separately, every update polls a goal flag in world data. Once
 * the flag is set, the screen moves to Success from any other state and stays there. Each scene
 * reference is null-checked before use, so any of them may be left unassigned.
 */
using System;
using System.Linq;
using DG.Tweening;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class DecontamScreen : ScreenController
{
	/// <summary>
	/// Only Idle and Failed respond to clicks; Running and Success ignore them.
	/// </summary>
	private enum State { Idle, Running, Failed, Success }

	private State state = State.Idle;
	/// <summary>
	/// Seconds elapsed in the current run, reset to zero by StartDecontam.
	/// </summary>
	private float timer = 0f;
	/// <summary>
	/// Seconds a run takes before the ring is full and the state becomes Failed.
	/// </summary>
	public float decontaminationTime = 5f;

	// References to particles and lighting
	public ParticleSystem steamParticles;
	public Light normalLight;
	public Light decontamLight;

	// UI view elements
	private VisualElement idleView;
	private VisualElement progressView;
	private VisualElement failedView;
	private VisualElement successView;
	private CircularProgress progressRing;

	/// <summary>
	/// Reads the flag that forces the Success state; UpdateScreen polls it on every call.
	/// </summary>
	public bool DecontamSuccess () 
	{
		return PiperMain.p.game.world.data.goalData.decontaminationOverridden;
	}

	// Custom VisualElement that draws a circular arc progress indicator
	private class CircularProgress : VisualElement
	{
		private float _progress;
		/// <summary>
		/// Setting progress requests a repaint so Draw runs with the new value. UpdateScreen clamps
		/// it to the range 0 to 1.
		/// </summary>
		public float progress
		{
			get { return _progress; }
			set
			{
				_progress = value;
				MarkDirtyRepaint();
			}
		}

		public CircularProgress()
		{
			// Draw is registered as the mesh callback, so it runs whenever the element repaints.
			generateVisualContent += Draw;

			// UpdateScreen finds this child label by name, so the name must stay in step with that
			// query.
			var percentLabel = new Label { name = "decontam-percent-label" };
			percentLabel.AddToClassList("decontam-percent");
			Add(percentLabel);
		}

		private void Draw(MeshGenerationContext ctx)
		{
			float width = resolvedStyle.width;
			float height = resolvedStyle.height;
			// Before layout resolves, the size is zero, so nothing is drawn.
			if (width <= 0f || height <= 0f)
				return;

			var painter = ctx.painter2D;
			Vector2 center = new Vector2(width / 2f, height / 2f);
			float lineWidth = 12f;
			// Subtracting the line width keeps the stroke inside the element. For example, a
			// 200x160 element gives a radius of 160 / 2 - 12 = 68.
			float radius = Mathf.Min(width, height) / 2f - lineWidth;

			// Background ring
			painter.lineWidth = lineWidth;
			painter.lineCap = LineCap.Round;
			painter.strokeColor = new Color(0f, 0.25f, 0f); // Dark green
			painter.BeginPath();
			painter.Arc(center, radius, 0f, 360f);
			painter.Stroke();

			// Progress ring
			if (_progress > 0.001f)
			{
				painter.strokeColor = new Color(0.678f, 1f, 0f); // Lawn green
				painter.BeginPath();
				// The arc starts at -90 degrees and spans 360 times progress. For example,
				// progress 0.25 ends at 0 degrees, a quarter turn.
				painter.Arc(center, radius, -90f, -90f + 360f * _progress);
				painter.Stroke();
			}
		}
	}

	protected override void BuildScreen (string screenName = "")
	{
		// The screenName argument is ignored and the base layout is always
		// "decontamination.status".
		base.BuildScreen("decontamination.status");

		var content = doc.rootVisualElement.Q<VisualElement>("content");
		content.AddToClassList("decontam-content");

		// Only the idle view starts visible; each of the other builders hides its own view.
		BuildIdleView(content);
		BuildProgressView(content);
		BuildFailedView(content);
		BuildSuccessView(content);

		// Clicks are enabled so the first left click can start a run from Idle.
		leftClickEnabled = true;
		leftClickVerb = "Begin";
	}

	private void BuildIdleView(VisualElement content)
	{
		idleView = new VisualElement();
		idleView.AddToClassList("decontam-view");
		content.Add(idleView);

		var statusList = new VisualElement();
		statusList.AddToClassList("decontam-status-list");
		idleView.Add(statusList);

		AddStatusItem(statusList, "Decontamination sensor operational");
		AddStatusItem(statusList, "Ship lockdown active");

		// This label is text only; a run is started by BasicInteraction on any left click, not by
		// clicking this element.
		var beginBtn = new Label { text = "Begin Decontamination" };
		beginBtn.AddToClassList("decontam-begin-btn");
		idleView.Add(beginBtn);
	}

	private void AddStatusItem(VisualElement parent, string text)
	{
		var item = new VisualElement();
		item.AddToClassList("decontam-status-item");
		parent.Add(item);

		var dot = new VisualElement();
		dot.AddToClassList("decontam-status-dot");
		item.Add(dot);

		var label = new Label { text = text };
		label.AddToClassList("decontam-status-label");
		item.Add(label);
	}

	private void BuildProgressView(VisualElement content)
	{
		progressView = new VisualElement();
		progressView.AddToClassList("decontam-view");
		// Stays hidden until StartDecontam shows it.
		progressView.style.display = DisplayStyle.None;
		content.Add(progressView);

		var headingLabel = new Label { text = "Decontaminating..." };
		headingLabel.AddToClassList("decontam-progress-label");
		progressView.Add(headingLabel);

		progressRing = new CircularProgress();
		progressRing.AddToClassList("decontam-progress-ring");
		progressView.Add(progressRing);
	}

	private void BuildFailedView(VisualElement content)
	{
		failedView = new VisualElement();
		failedView.AddToClassList("decontam-view");
		failedView.style.display = DisplayStyle.None;
		content.Add(failedView);

		var failedLabel = new Label { text = "DECONTAMINATION\nFAILED" };
		failedLabel.AddToClassList("decontam-failed-label");
		failedView.Add(failedLabel);
	}
	
	private void BuildSuccessView(VisualElement content)
	{
		successView = new VisualElement();
		successView.AddToClassList("decontam-view");
		successView.style.display = DisplayStyle.None;
		content.Add(successView);

		var successLabel = new Label { text = "DECONTAMINATION\nSUCCESS" };
		successLabel.AddToClassList("decontam-success-label");
		successView.Add(successLabel);
	}

	public override void BasicInteraction (InteractionMode mode, SCInputButton button)
	{
		// Only left clicks are handled, and only in the Idle or Failed states.
		if (button != SCInputButton.Left) return;
		if (state == State.Idle)
			StartDecontam();
		else if (state == State.Failed)
			ReturnToIdle();
	}

	/// <summary>
	/// Enters Running: resets the timer, switches the effects on, shows the ring and disables
	/// clicks until the run ends.
	/// </summary>
	private void StartDecontam()
	{
		state = State.Running;
		timer = 0f;

		if (steamParticles != null) steamParticles.Play();
		if (decontamLight != null) decontamLight.enabled = true;
		if (normalLight != null) normalLight.enabled = false;

		idleView.style.display = DisplayStyle.None;
		progressView.style.display = DisplayStyle.Flex;
		leftClickEnabled = false;
	}

	/// <summary>
	/// Reached only from Failed. It hides the failed view and re-arms the Begin click.
	/// </summary>
	private void ReturnToIdle()
	{
		state = State.Idle;

		failedView.style.display = DisplayStyle.None;
		idleView.style.display = DisplayStyle.Flex;

		leftClickEnabled = true;
		leftClickVerb = "Begin";
	}

	/// <summary>
	/// Hides every other view because it can be reached from Idle, Running or Failed.
	/// </summary>
	private void CompleteDecontam()
	{
		state = State.Success;

		if (steamParticles != null) steamParticles.Stop();
		if (decontamLight != null) decontamLight.enabled = false;
		if (normalLight != null) normalLight.enabled = true;

		idleView.style.display = DisplayStyle.None;
		progressView.style.display = DisplayStyle.None;
		failedView.style.display = DisplayStyle.None;
		successView.style.display = DisplayStyle.Flex;

		leftClickEnabled = false;
	}

	/// <summary>
	/// Called when a run times out without the flag being set. It reverses the effects and offers
	/// Dismiss.
	/// </summary>
	private void FinishDecontam()
	{
		state = State.Failed;

		if (steamParticles != null) steamParticles.Stop();
		if (decontamLight != null) decontamLight.enabled = false;
		if (normalLight != null) normalLight.enabled = true;

		progressView.style.display = DisplayStyle.None;
		failedView.style.display = DisplayStyle.Flex;

		leftClickEnabled = true;
		leftClickVerb = "Dismiss";
	}

	protected override void UpdateScreen ()
	{
		base.UpdateScreen();
		
		// Checked before the Running test, so the flag takes effect even in Idle or mid-run. The
		// state guard keeps CompleteDecontam from repeating on every call.
		if (state != State.Success && DecontamSuccess ())
		{
			CompleteDecontam();
			return;
		}

		if (state != State.Running) return;

		timer += Time.deltaTime;
		// For example, decontaminationTime 5 and timer 2.5 give 0.5, which is shown as 50%.
		float progress = Mathf.Clamp01(timer / decontaminationTime);


		progressRing.progress = progress;


		// Update percentage label
		var percentLabel = progressRing.Q<Label>("decontam-percent-label");
		percentLabel.text = $"{Mathf.RoundToInt(progress * 100f)}%";

		// On the call where the timer reaches the limit, the ring is drawn full and shows 100%
		// before the state becomes Failed.
		if (timer >= decontaminationTime)
		{
			FinishDecontam();
		}
	}
}
