/*
 * Shows a voyage timeline bar and two countdowns for the ship's journey, using RelativisticVoyage
 * for the physics. BuildScreen first works out where the ship is after the time already underway,
 * assuming minimum acceleration and speed, and stores that distance and speed in fields.
 * UpdateScreen then reruns the voyage calculation every frame from that fixed starting point, with
 * acceleration and top speed raised by the two bonus sliders. It then resizes the four phase bars
 * and rewrites the labels, which it finds by name.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class LifeSupportScreen : ScreenController
{
    /// <summary>
    /// Scales extra acceleration: 0 gives Constants.minAcceleration, and 1 adds 0.04 in the same
    /// gravity units before GravityToMs2 converts the value.
    /// </summary>
    [Range(0f, 1f)]
    public float accelBonus = 0f;

    /// <summary>
    /// Scales extra top speed: 0 gives Constants.minSpeed, and 1 adds 0.3 to that fraction of light
    /// speed.
    /// </summary>
    [Range(0f, 1f)]
    public float maxSpeedBonus = 0f;

    /// <summary>
    /// Light-year distance and light-speed fraction at the end of the prior phase; BuildScreen, run
    /// from Start, overwrites both before the first UpdateScreen reads them.
    /// </summary>
    private double startDistance = 28.0325334400815;
    private double startSpeed = 0.486645512706169;

    /// <summary>
    /// Absolute time in seconds, on the same clock as shipLaunchTime and currentTime, at which the
    /// ship is expected to arrive.
    /// </summary>
    private double arrivalTimeStamp = 0;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen(screenName);

        var content = doc.rootVisualElement.Q<VisualElement>("content");

        // UpdateScreen finds the four phase children again by name, so these names must stay in
        // step with those queries.
        var planElem = new VisualElement { name = "journey-plan" };
        content.Add(planElem);

        var  priorElem = new VisualElement { name = "prior" };
        priorElem.AddToClassList("phase");
        planElem.Add(priorElem);
        var  accelElem = new VisualElement { name = "accel" };
        accelElem.AddToClassList("phase");
        planElem.Add(accelElem);
        var  cruiseElem = new VisualElement { name = "cruise" };
        cruiseElem.AddToClassList("phase");
        planElem.Add(cruiseElem);
        var  decelElem = new VisualElement { name = "decel" };
        decelElem.AddToClassList("phase");
        planElem.Add(decelElem);

        // Simulates the trip from rest at the origin for timeAlreadyUnderway seconds, with speed
        // capped at the minimum, to find how far the ship has already come; the result is
        // converted back to light years.
        startDistance = RelativisticVoyage.MetresToLightYears(
            RelativisticVoyage.GetDistanceAtTime(
                RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance),
                0,
                RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
                RelativisticVoyage.C * Constants.minSpeed,
                Constants.timeAlreadyUnderway
            ));
        // Same simulation, keeping the speed reached at that moment as a fraction of light speed.
        startSpeed = RelativisticVoyage.GetSpeedAtTime(
                RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance),
                0,
                RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
                RelativisticVoyage.C * Constants.minSpeed,
                Constants.timeAlreadyUnderway
            ).SpeedFraction;
        
        // Plans the rest of the trip over the remaining distance, starting at startSpeed, with
        // minimum acceleration and minimum top speed.
        var initialResult = RelativisticVoyage.Calculate(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
            RelativisticVoyage.C * startSpeed,
            RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
            RelativisticVoyage.C * Constants.minSpeed
        );

        // Phase widths are shares of the whole trip, prior phase included: prior 10, accel 20,
        // cruise 50 and decel 20 out of a total of 100 give widths of 10%, 20%, 50% and 20%.
        double totalVoyage = initialResult.TimeUntilArrival + Constants.timeAlreadyUnderway;

        double priorDuration = Constants.timeAlreadyUnderway;
        double accelTime = initialResult.AccelDuration;
        double cruseTime = initialResult.CruiseDuration;
        double decelDuration = initialResult.DecelDuration;
        
        double priorPerc = priorDuration / totalVoyage * 100f;
        double accelPerc = accelTime / totalVoyage * 100;
        double cruisePerc = cruseTime / totalVoyage * 100;
        double decelPerc = decelDuration / totalVoyage * 100;

        priorElem.style.width = new Length((float)priorPerc, LengthUnit.Percent);
        accelElem.style.width = new Length((float)accelPerc, LengthUnit.Percent);
        cruiseElem.style.width = new Length((float)cruisePerc, LengthUnit.Percent);
        decelElem.style.width = new Length((float)decelPerc, LengthUnit.Percent);

        // This placeholder text lasts only until the first UpdateScreen rewrites the label.
        var shipTimeElem = new Label
        {
            name = "shipTime",
            text = "4,999,999,999"
        };
        shipTimeElem.AddToClassList("count");
        content.Add(shipTimeElem);
        var  remainingTimeElem = new Label
        {
            text = "Remaining ship time"
        };
        remainingTimeElem.AddToClassList("label");
        content.Add(remainingTimeElem);

        var arrivalTimeElem = new Label
        {
            name = "arrivalTime",
            text = "4,999,999,999"
        };
        arrivalTimeElem.AddToClassList("count");
        content.Add(arrivalTimeElem);
        var  arrivalTextElem = new Label
        {
            text = "Time until arrival"
        };
        arrivalTextElem.AddToClassList("label");
        content.Add(arrivalTextElem);
        
        // Initial estimate only; UpdateScreen replaces it every frame with a value built from
        // TimeUntilArrival.
        arrivalTimeStamp = shipLaunchTime + initialResult.ShipElapsedTime;
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        // Example: accelBonus 0.5 gives minAcceleration + 0.02, and maxSpeedBonus 1 gives minSpeed
        // + 0.3.
        var accelGravity = 0.04 * accelBonus + Constants.minAcceleration;
        var maxVelocity = 0.3f * maxSpeedBonus + Constants.minSpeed;

        // Starts from the same fixed point that BuildScreen stored, so only the two bonuses change
        // the result between frames.
        var result = RelativisticVoyage.Calculate(
             RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
            RelativisticVoyage.C * startSpeed,
            RelativisticVoyage.GravityToMs2(accelGravity),
            RelativisticVoyage.C * maxVelocity
        );

        arrivalTimeStamp = shipLaunchTime + Constants.timeAlreadyUnderway + result.TimeUntilArrival;
        
        var totalVoyage = result.TimeUntilArrival + Constants.timeAlreadyUnderway;
        
        var priorElem = doc.rootVisualElement.Q<VisualElement>("prior");
        var accelElem = doc.rootVisualElement.Q<VisualElement>("accel");
        var cruiseElem = doc.rootVisualElement.Q<VisualElement>("cruise");
        var decelElem = doc.rootVisualElement.Q<VisualElement>("decel");

        var priorDuration = Constants.timeAlreadyUnderway;
        var accelTime = result.AccelDuration;
        var cruseTime = result.CruiseDuration;
        var decelDuration = result.DecelDuration;
        
        var priorPerc = priorDuration / totalVoyage * 100d;
        var accelPerc = accelTime / totalVoyage * 100d;
        var cruisePerc = cruseTime / totalVoyage * 100d;
        var decelPerc = decelDuration / totalVoyage * 100d;

        priorElem.style.width = new Length((float)priorPerc, LengthUnit.Percent);
        accelElem.style.width = new Length((float)accelPerc, LengthUnit.Percent);
        cruiseElem.style.width = new Length((float)cruisePerc, LengthUnit.Percent);
        decelElem.style.width = new Length((float)decelPerc, LengthUnit.Percent);
        
        var shipTimeElem = doc.rootVisualElement.Q<Label>("shipTime");
        var arrvialElem = doc.rootVisualElement.Q<Label>("arrivalTime");

        var totalTime = shipLaunchTime + Constants.timeAlreadyUnderway + result.ShipElapsedTime;
        
        // arrivalTimeStamp and currentTime both include the prior phase, so the difference is the
        // time left.
        arrvialElem.text = Utils.formatSecondsAsTime(arrivalTimeStamp - currentTime);
        // Ship time left is the planned ship-frame duration minus the elapsed ticks, converted to
        // seconds at 60 ticks per second.
        shipTimeElem.text = Utils.formatSecondsAsTime(result.ShipElapsedTime - (PiperMain.p.game.world.data.currentTick / 60));
    }
}
