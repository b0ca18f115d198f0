/*
 * Draws a four-segment bar for the whole voyage: the part already flown, accelerating, cruising
 * and decelerating. Each segment is sized by that phase's share of total clock time. The screen
 * also shows remaining ship time and time until arrival. BuildScreen derives the starting distance
 * and speed for the time already underway, sets initial widths from the minimum acceleration and
 * speed, and creates named elements. UpdateScreen repeats the calculation with values interpolated
 * by the two bonus sliders, re-finds the elements by name and rewrites their widths and texts.
 */
using System;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class JourneyScreen : ScreenController
{
	/// <summary>
	/// Default values, replaced in BuildScreen before any update uses them.
	/// </summary>
	double startDistance = 28.0325334400815;
	double startSpeed = 0.486645512706169;

	/// <summary>
	/// Weight from 0 to 1 between minimum and maximum acceleration.
	/// </summary>
	[Range(0f, 1f)]
	public float accelBonus = 0f;
	/// <summary>
	/// Weight from 0 to 1 between minimum and maximum cruise speed.
	/// </summary>
	[Range(0f, 1f)]
	public float maxSpeedBonus = 0f;
	/// <summary>
	/// Absolute arrival time, compared with currentTime for the countdown and recomputed on every
	/// update.
	/// </summary>
	double arrivalTimeStamp;

	protected override void BuildScreen (string screenName = "")
	{
		base.BuildScreen ("journey.remaining");

		var content = doc.rootVisualElement.Q<VisualElement>("content");

		// UpdateScreen queries these element names, so any rename must be made in both methods.
		var journeyPlan = new VisualElement{ name = "journey-plan" };
		content.Add (journeyPlan);

		var priorJourneyElement = new VisualElement{ name = "prior" };
		priorJourneyElement.AddToClassList ("phase");
		journeyPlan.Add (priorJourneyElement);

		var acceleratingElement = new VisualElement { name = "accel" };
		acceleratingElement.AddToClassList ("phase");
		journeyPlan.Add (acceleratingElement);

		var cruisingElement = new VisualElement{ name = "cruise" };
		cruisingElement.AddToClassList ("phase");
		journeyPlan.Add (cruisingElement);

		var deceleratingElement = new VisualElement { name = "decel" };
		deceleratingElement.AddToClassList ("phase");
		journeyPlan.Add (deceleratingElement);
		
		// Distance flown after timeAlreadyUnderway seconds at minimum settings, in light years.
		startDistance = RelativisticVoyage.MetresToLightYears (
			RelativisticVoyage.GetDistanceAtTime (
				RelativisticVoyage.LightYearsToMetres (Constants.originalTripDistance), 
				0, 
				RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 
				RelativisticVoyage.C * Constants.minSpeed, 
				Constants.timeAlreadyUnderway));

		// Speed fraction at that same moment, used as the starting speed for the remaining trip.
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
		
		// Total clock time adds the time already flown to the time the model says remains.
		double totalClockTime = landingResult.TimeUntilArrival + Constants.timeAlreadyUnderway;

		// Each phase's share as a percentage. For example, a total of 1000 s with 200 already
		// flown gives 20 for the first segment.
		double percentClockPrior = Constants.timeAlreadyUnderway / totalClockTime * 100;
		double percentClockAccel = landingResult.AccelDuration / totalClockTime * 100;
		double percentClockCruise = landingResult.CruiseDuration / totalClockTime * 100;
		double percentClockDecel = landingResult.DecelDuration / totalClockTime * 100;

		// Widths are percentages of the parent, so the segments fill the bar in proportion.
		priorJourneyElement.style.width = new StyleLength (new Length ((float) percentClockPrior, LengthUnit.Percent));
		acceleratingElement.style.width = new StyleLength (new Length ((float) percentClockAccel, LengthUnit.Percent));
		cruisingElement.style.width = new StyleLength (new Length ((float) percentClockCruise, LengthUnit.Percent));
		deceleratingElement.style.width = new StyleLength (new Length ((float) percentClockDecel, LengthUnit.Percent));
		
		var remainingShipTime = new Label { name = "shipTime", text = "4,999,999,999" };
		remainingShipTime.AddToClassList("count");
		content.Add(remainingShipTime);

		var remainingShipTimeCaption = new Label { text = "Remaining ship time" };
		remainingShipTimeCaption.AddToClassList("label");
		content.Add(remainingShipTimeCaption);

		var arrivalTime = new Label { name = "arrivalTime", text = "4,999,999,999" };
		arrivalTime.AddToClassList("count");
		content.Add(arrivalTime);

		var arrivalTimeCaption = new Label { text = "Time until arrival" };
		arrivalTimeCaption.AddToClassList("label");
		content.Add(arrivalTimeCaption);

		// The initial stamp uses ship elapsed time; UpdateScreen overwrites it with a clock-based
		// value on its first call.
		arrivalTimeStamp = shipLaunchTime + landingResult.ShipElapsedTime;
	}
	
	protected override void UpdateScreen ()
	{
		base.UpdateScreen ();

		// Interpolated acceleration in g; bonus 0.5 lands halfway between minimum and maximum.
		double acceleration =
			(Constants.maxAcceleration - Constants.minAcceleration) * this.accelBonus + Constants.minAcceleration
		;

		double cruiseSpeed =
			(Constants.maxSpeed - Constants.minSpeed) * this.maxSpeedBonus + Constants.minSpeed
		;

		var landingResult = RelativisticVoyage.Calculate (
			RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
			RelativisticVoyage.C * startSpeed,
			RelativisticVoyage.GravityToMs2(acceleration),
			RelativisticVoyage.C * cruiseSpeed);
		
		// Arrival is launch time plus the time already flown plus the remaining clock time.
		arrivalTimeStamp = shipLaunchTime + 
			Constants.timeAlreadyUnderway +
			landingResult.TimeUntilArrival;
		
		double totalClockTime =
			landingResult.TimeUntilArrival + Constants.timeAlreadyUnderway;

		double percentClockPrior =
			Constants.timeAlreadyUnderway / totalClockTime * 100;
		double percentClockAccel =
			landingResult.AccelDuration / totalClockTime * 100;
		double percentClockCruise =
			landingResult.CruiseDuration / totalClockTime * 100;
		double percentClockDecel =
			landingResult.DecelDuration / totalClockTime * 100;

		// Elements are looked up by name on each call, using the names set in BuildScreen.
		var priorJourneyElement = doc.rootVisualElement.Q<VisualElement> (name: "prior");
		priorJourneyElement.style.width = new StyleLength (new Length ((float)percentClockPrior, LengthUnit.Percent));

		var acceleratingElement = doc.rootVisualElement.Q<VisualElement> (name: "accel");
		acceleratingElement.style.width = new StyleLength (new Length ((float)percentClockAccel, LengthUnit.Percent));

		var cruisingElement = doc.rootVisualElement.Q<VisualElement> (name: "cruise");
		cruisingElement.style.width = new StyleLength (new Length ((float)percentClockCruise, LengthUnit.Percent));

		var deceleratingElement = doc.rootVisualElement.Q<VisualElement> (name: "decel");
		deceleratingElement.style.width = new StyleLength (new Length ((float)percentClockDecel, LengthUnit.Percent));
		
		var elapsedShipTime =
			shipLaunchTime + Constants.timeAlreadyUnderway +
			landingResult.ShipElapsedTime;

		var arrivalTimeLabel = doc.rootVisualElement.Q<Label> (name: "arrivalTime");
		// arrivalTimeStamp and currentTime both include the captive time, so the difference is the
		// time left.
		arrivalTimeLabel.text = Utils.formatSecondsAsTime(arrivalTimeStamp - currentTime);
		
		var shipTimeLabel = doc.rootVisualElement.Q<Label> (name: "shipTime");
		// Remaining ship time is the modelled ship elapsed time minus currentTick / 60, treating
		// 60 ticks as one second.
		shipTimeLabel.text =
			Utils.formatSecondsAsTime(landingResult.ShipElapsedTime - PiperMain.p.game.world.data.currentTick / 60);
	}
}
