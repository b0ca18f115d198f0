/*
 * Shows the current acceleration, the time left until cruise and a blinking warning line.
 * BuildScreen creates named labels, replaces the default start distance and speed with values the
 * voyage model gives for the time already underway, and starts an endless tween that drives a
 * private alpha value. UpdateScreen recomputes the voyage on every call from the two bonus
 * sliders, then rewrites the labels it finds by name.
 */
using System;
using DG.Tweening;
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class EngineScreen : ScreenController
{
	/// <summary>
	/// Default values, overwritten in BuildScreen before UpdateScreen uses them.
	/// </summary>
	double startDistance = 28.0325334400815;
	double startSpeed = 0.486645512706169;
	
	/// <summary>
	/// Slider from 0 to 1 that interpolates acceleration between its minimum and maximum.
	/// </summary>
	[Range(0f, 1f)]
	public float accelBonus = 0f;
	/// <summary>
	/// Slider from 0 to 1 that interpolates cruise speed between its minimum and maximum.
	/// </summary>
	[Range(0f, 1f)]
	public float maxSpeedBonus = 0f;

	private Tween blinkTween;
	/// <summary>
	/// Written only by the tween; UpdateScreen reads it to choose the warning colour.
	/// </summary>
	private float alpha = 0f;
	
	protected override void BuildScreen (string screenName = "")
	{
		base.BuildScreen ("engine.status");

		var content = doc.rootVisualElement.Q<VisualElement>("content");
		var blink = new Label { name = "accelWarning", text = "* UNDER ACCELERATION *" };
		blink.AddToClassList("blink");
		content.Add(blink);

		var accelRate = new Label { name = "accelRate", text = "4,999,999,999" };
		accelRate.AddToClassList("count");
		content.Add(accelRate);

		var accelCaption = new Label { text = "Acceleration" };
		accelCaption.AddToClassList("label");
		content.Add(accelCaption);

		// Distance covered after timeAlreadyUnderway seconds at minimum acceleration and speed,
		// converted back to light years.
		startDistance = RelativisticVoyage.MetresToLightYears (
			RelativisticVoyage.GetDistanceAtTime (
				RelativisticVoyage.LightYearsToMetres (Constants.originalTripDistance), 
				0, 
				RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 
				RelativisticVoyage.C * Constants.minSpeed, 
				Constants.timeAlreadyUnderway));

		// Speed at that same moment, as a fraction of light speed, used as the starting speed for
		// every later calculation.
		startSpeed = RelativisticVoyage.GetSpeedAtTime (
			RelativisticVoyage.LightYearsToMetres (Constants.originalTripDistance),
			0,
			RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
			RelativisticVoyage.C * Constants.minSpeed,
			Constants.timeAlreadyUnderway).SpeedFraction;
			
		var landingResult = RelativisticVoyage.Calculate (
			RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
			RelativisticVoyage.C * startSpeed,
			RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
			RelativisticVoyage.C * Constants.minSpeed);
		
		var cruiseETA = new Label { name = "cruiseETA", text = "4,999,999,999" };
		cruiseETA.AddToClassList("count");
		content.Add(cruiseETA);

		var cruiseCaption = new Label { text = "Time until cruise" };
		cruiseCaption.AddToClassList("label");
		content.Add(cruiseCaption);

		// Tweens alpha from 0 to 255 over half a second and back again, repeating forever (-1
		// loops, yoyo), for a one-second cycle.
		blinkTween = DOTween.To (setAlpha, 0, 255, 0.5f)
			.SetLoops (-1, LoopType.Yoyo);

		blinkTween.Play();
	}
	
	private void setAlpha(float x)
	{
		this.alpha = x;
	}
	
	protected override void UpdateScreen ()
	{
		base.UpdateScreen();
		
		// Example: bonus 0.5 is halfway from minAcceleration to maxAcceleration, in g.
		double acceleration =
			(Constants.maxAcceleration - Constants.minAcceleration) * this.accelBonus + Constants.minAcceleration
		;
		
		// Same interpolation for cruise speed as a fraction of light speed; bonus 0 gives
		// minSpeed.
		double cruiseSpeed =
			(Constants.maxSpeed - Constants.minSpeed) * this.maxSpeedBonus + Constants.minSpeed
		;

		// The remaining trip from the derived start point, recomputed on each call so slider
		// changes take effect at once.
		var landingResult = RelativisticVoyage.Calculate (
			RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
			RelativisticVoyage.C * startSpeed,
			RelativisticVoyage.GravityToMs2(acceleration),
			RelativisticVoyage.C * cruiseSpeed);

		var cruiseEtaLabel = doc.rootVisualElement.Q<Label> (name: "cruiseETA");
		// Subtracts currentTick / 60 from the acceleration phase length, treating 60 ticks as one
		// second.
		cruiseEtaLabel.text = Utils.formatSecondsAsTime(landingResult.AccelDuration - PiperMain.p.game.world.data.currentTick / 60);

		var accelRateLabel = doc.rootVisualElement.Q<Label> (name: "accelRate");
		// Shown in metres per second squared with four decimals.
		accelRateLabel.text = RelativisticVoyage.GravityToMs2 (acceleration).ToString ("F4") + " m/s/s";

		var green = Color.lawnGreen;
		var red = Color.darkGreen;

		var warningLabel = doc.rootVisualElement.Q<Label> (name: "accelWarning");
		// The colour switches whenever alpha crosses 125, once on the way up and once on the way
		// down in each one-second cycle.
		warningLabel.style.color = new StyleColor (alpha < 125f ? green : red);
	}
}
