using System;

/// <summary>
/// Computes flight parameters for an accelerate → (optional cruise) → decelerate profile,
/// using special relativity (SR) for a spacecraft with ~1g constant proper acceleration.
///
/// All internal calculations are in SI units (metres, m/s, seconds, m/s²).
/// Use the conversion helpers to convert light-years, au, parsecs or kilometres
/// before passing them in, and to convert the results back out.
///
/// PHYSICS NOTES:
///   - The spacecraft accelerates at constant proper acceleration a_ship throughout.
///   - Proper acceleration is described by rapidity: d(phi)/d(proper_time) = a_ship.
///   - Speed relates to rapidity via: v = c × tanh(phi).
///   - Distance and time are computed in the stellar reference frame (what the travellers
///     see as coordinate time t and distance d).
///   - The ship's own elapsed time (proper time) is always shorter than coordinate time.
/// </summary>
public static class RelativisticVoyage
{
    // -------------------------------------------------------------------------
    // Physical constants
    // -------------------------------------------------------------------------

    /// <summary>Speed of light in a vacuum (m/s).</summary>
    public const double C = 299_792_458.0;

    /// <summary>Standard gravitational acceleration (m/s²). Used for g-force comparisons.</summary>
    public const double G = 9.80665;

    // -------------------------------------------------------------------------
    // Result types
    // -------------------------------------------------------------------------

    /// <summary>
    /// Describes which flight phase the ship is in at a given moment.
    /// </summary>
    public enum FlightPhase
    {
        /// <summary>Ship is building speed toward peak velocity.</summary>
        Accelerating,
        /// <summary>Ship is at peak velocity, cruising through space.</summary>
        Cruising,
        /// <summary>Ship is decelerating back to rest at the destination.</summary>
        Decelerating,
    }

    /// <summary>
    /// The planned trajectory, computed before the voyage begins.
    /// <see cref="GetSpeedAtTime"/> and <see cref="GetDistanceAtTime"/> recompute it
    /// from the same inputs to query state at any point during the flight.
    /// </summary>
    public readonly struct VoyageResult
    {
        // --- Timeline (stellar reference frame, seconds) ---

        /// <summary>Total coordinate time from departure to arrival at destination.</summary>
        public double TimeUntilArrival { get; }

        /// <summary>
        /// Coordinate time at which deceleration must begin to stop at destination.
        /// Zero if <see cref="ImmediateBraking"/> is true.
        /// </summary>
        public double TimeUntilDecel { get; }

        /// <summary>
        /// Coordinate time at which the cruise phase begins.
        /// Zero if there is no cruise phase.
        /// </summary>
        public double TimeUntilCruise { get; }

        /// <summary>Coordinate duration of the acceleration phase (starting speed → peak speed).</summary>
        public double AccelDuration { get; }

        /// <summary>Coordinate duration of the constant-speed cruise phase. Zero if none.</summary>
        public double CruiseDuration { get; }

        /// <summary>Coordinate duration of the deceleration phase (peak speed → 0 at destination).</summary>
        public double DecelDuration { get; }

        // --- Ship's own clock ---

        /// <summary>
        /// Proper time elapsed for the ship from departure to arrival (seconds).
        /// Always less than <see cref="TimeUntilArrival"/> due to time dilation.
        /// </summary>
        public double ShipElapsedTime { get; }

        // --- Speed profile ---

        /// <summary>
        /// The fraction of c at the peak speed of the voyage.
        /// Equals the speed cap when a cruise phase exists.
        /// </summary>
        public double PeakSpeedFraction { get; }

        /// <summary>True if a cruise phase exists (ship reaches its speed cap before braking).</summary>
        public bool CruisePhaseActive { get; }

        /// <summary>True if the ship has no room to accelerate and must start braking at once.</summary>
        public bool ImmediateBraking { get; }

        internal VoyageResult(
            double timeUntilArrival, double timeUntilDecel, double timeUntilCruise,
            double accelDuration, double cruiseDuration, double decelDuration,
            double shipElapsedTime, double peakSpeedFraction,
            bool cruisePhaseActive, bool immediateBraking)
        {
            TimeUntilArrival  = timeUntilArrival;
            TimeUntilDecel    = timeUntilDecel;
            TimeUntilCruise   = timeUntilCruise;
            AccelDuration     = accelDuration;
            CruiseDuration    = cruiseDuration;
            DecelDuration     = decelDuration;
            ShipElapsedTime   = shipElapsedTime;
            PeakSpeedFraction = peakSpeedFraction;
            CruisePhaseActive = cruisePhaseActive;
            ImmediateBraking  = immediateBraking;
        }

        /// <summary>Human-readable summary of the planned voyage.</summary>
        public override string ToString() =>
            $"Arrival: {TimeUntilArrival:F1} s | Ship: {ShipElapsedTime:F1} s | " +
            $"Accel: {AccelDuration:F1} s | Cruise: {CruiseDuration:F1} s | " +
            $"Decel: {DecelDuration:F1} s | Peak: {PeakSpeedFraction * 100:F4}% c | " +
            $"ImmediateBrake: {ImmediateBraking}";
    }

    /// <summary>
    /// The ship's speed at a specific moment in the flight.
    /// </summary>
    public readonly struct SpeedSample
    {
        /// <summary>Speed in m/s.</summary>
        public double SpeedMs { get; }

        /// <summary>Speed as a fraction of c (0 = at rest, 1 = speed of light).</summary>
        public double SpeedFraction { get; }

        /// <summary>
        /// Lorentz factor gamma = 1 / sqrt(1 - (v/c)²).
        /// Equals 1 at rest; increases without bound as v → c.
        /// </summary>
        public double Gamma { get; }

        /// <summary>Which phase the ship is currently in.</summary>
        public FlightPhase Phase { get; }

        /// <summary>
        /// Coordinate time elapsed within the current phase (seconds since that
        /// phase began in the stellar frame).
        /// </summary>
        public double TimeIntoPhase { get; }

        internal SpeedSample(double speedMs, double speedFraction, double gamma,
            FlightPhase phase, double timeIntoPhase)
        {
            SpeedMs       = speedMs;
            SpeedFraction = speedFraction;
            Gamma         = gamma;
            Phase         = phase;
            TimeIntoPhase = timeIntoPhase;
        }

        public override string ToString() =>
            $"{SpeedFraction * 100:F6}% c (gamma={Gamma:F4}) [{Phase}, +{TimeIntoPhase:F1} s into phase]";
    }

    // -------------------------------------------------------------------------
    // Public API
    // -------------------------------------------------------------------------

    /// <summary>
    /// Plans a complete voyage and returns a <see cref="VoyageResult"/> describing
    /// the trajectory. All distance and speed arguments must be in SI units (m, m/s).
    /// Use the conversion helpers if your data is in other units.
    /// </summary>
    /// <param name="remainingDistance">
    /// Distance from the ship's current position to the destination, in metres.
    /// Must be positive.
    /// </param>
    /// <param name="currentSpeed">
    /// The ship's current speed in m/s. Pass 0 for a ship starting from rest.
    /// Do not equal or exceed C.
    /// </param>
    /// <param name="acceleration">
    /// Proper acceleration (thrust-to-mass ratio) in m/s².
    /// 1g = <see cref="G"/> ≈ 9.807 m/s².
    /// </param>
    /// <param name="maxSpeed">
    /// The speed cap in m/s. Must be greater than 0 and strictly less than C.
    /// </param>
    public static VoyageResult Calculate(
        double remainingDistance,
        double currentSpeed,
        double acceleration,
        double maxSpeed)
    {
        ValidateInputs(remainingDistance, currentSpeed, acceleration, maxSpeed);

        // Rapidity lets speeds under constant proper acceleration be added linearly, so phase
        // boundaries become simple sums.
        double pCurrent  = Rapidity(currentSpeed);
        double coshCurrent = Math.Cosh(pCurrent);

        // ---- Can the ship accelerate-then-decelerate within the available distance? ----
        //
        // If it can, move on to the more general calculation.

        double distanceToZeroSpeed = (C * C / acceleration) * (coshCurrent - 1.0);

        // If stopping already uses all the distance, the ship only decelerates and may overshoot
        // or arrive short; the timings assume it stops.
        if (distanceToZeroSpeed >= remainingDistance)
        {
            // Not enough room — ship must brake from current speed immediately.
            double timeToArrival = CoordTime(0.0, pCurrent, acceleration);
            double shipElapsed   = ProperTime(0.0, pCurrent, acceleration);
            return new VoyageResult(
                timeToArrival, 0, 0,
                0, 0, timeToArrival,
                shipElapsed,
                currentSpeed / C,
                false, true);
        }

        // ---- Solve for peak rapidity given available distance ----
        //
        //   phi_peak = acosh( (d·a/c² + cosh(phi_current) + 1) / 2 )

        double pPeak = Math.Acosh(
            (remainingDistance * acceleration / (C * C) + coshCurrent + 1.0) / 2.0);

        // ---- Does the speed profile hit the cap before running out of space? ----
        //
        // The cap is hit if its rapidity is less than the theoretically optimal
        // rapidity we just computed.

        double pCap    = Rapidity(maxSpeed);
        // A cap at or above the ideal peak means the profile never touches it, giving a pure
        // accelerate-then-brake triangle.
        bool   needsCruise = pCap < pPeak;

        if (!needsCruise)
        {
            // Ship reaches peak without hitting the cap — no cruise section.
            double tAccelPeak = CoordTime(pCurrent, pPeak, acceleration);
            double tDecelPeak = CoordTime(0.0,      pPeak, acceleration);
            double pShipAcc = ProperTime(pCurrent, pPeak, acceleration);
            double pShipDec = ProperTime(0.0,      pPeak, acceleration);

            return new VoyageResult(
                tAccelPeak + tDecelPeak,
                tAccelPeak, 0, tAccelPeak, 0, tDecelPeak,
                pShipAcc + pShipDec,
                Math.Tanh(pPeak),
                false, false);
        }

        // ---- Cruise phase exists ----
        //
        // The ship accelerates to the cap, cruises at constant speed for a while,
        // then decelerates.

        double pCruise   = pCap;
        double vCruise   = Math.Tanh(pCruise) * C;
        double coshCap   = Math.Cosh(pCruise);

        // Despite the name, this is only the leg from the current speed to the cap: a burn, or a
        // braking when the ship is already faster than the cap.
        double dAccelAndDecel = Math.Abs(CoordDistance(pCurrent, pCruise, acceleration));
        double dDecelToRest   = CoordDistance(0.0,      pCruise, acceleration);
        // Positive, because pCap < pPeak makes both burn legs shorter than in the triangle
        // profile.
        double dCruise        = remainingDistance - dAccelAndDecel - dDecelToRest;

        double tAccel   = Math.Abs(CoordTime(pCurrent, pCruise, acceleration));
        double tCruise  = dCruise / vCruise;
        double tDecel   = CoordTime(0.0, pCruise, acceleration);

        double pShipTotal =
            Math.Abs(ProperTime(pCurrent, pCruise, acceleration)) +
            (dCruise / (vCruise * coshCap)) +
            ProperTime(0.0, pCruise, acceleration);

        return new VoyageResult(
            tAccel + tCruise + tDecel,
            tAccel + tCruise, tAccel, tAccel, tCruise, tDecel,
            pShipTotal,
            vCruise / C,
            true, false);
    }

    /// <summary>
    /// Returns the ship's predicted speed at a specific coordinate time into the voyage.
    /// Uses the planned trajectory from <see cref="Calculate"/>.
    /// </summary>
    /// <param name="remainingDistance">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="currentSpeed">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="acceleration">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="maxSpeed">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="coordinateTime">
    /// Time since departure in the stellar (coordinate) frame, in seconds.
    /// Must be ≥ 0 and ≤ <see cref="VoyageResult.TimeUntilArrival"/>.
    /// </param>
    public static SpeedSample GetSpeedAtTime(
        double remainingDistance,
        double currentSpeed,
        double acceleration,
        double maxSpeed,
        double coordinateTime)
    {
        // The plan is rebuilt on every call, so the arguments must match the original Calculate
        // call.
        VoyageResult v = Calculate(remainingDistance, currentSpeed, acceleration, maxSpeed);

        ValidateTime(coordinateTime, v.TimeUntilArrival);
        // ValidateTime allows an overshoot of 1e-9 s; the clamp pulls it back to the arrival time.
        coordinateTime = Math.Clamp(coordinateTime, 0, v.TimeUntilArrival);

        double pCurrent = Rapidity(currentSpeed);

        if (v.ImmediateBraking)
        {
            // Here sinh(phi0) falls linearly in a·t/c. Past zero the speed would rise again, which
            // the clamp to the arrival time prevents.
            double speed    = SpeedDuringBurn(pCurrent, acceleration, coordinateTime, decelerating: true);
            return MakeSample(speed, FlightPhase.Decelerating, coordinateTime);
        }

        double tEndAccel  = v.AccelDuration;
        double tEndCruise = tEndAccel + v.CruiseDuration;

        // The boundary instant counts as accelerating, and for a triangle profile the peak belongs
        // to this branch.
        if (coordinateTime <= tEndAccel)
        {
            double speed = SpeedDuringBurn(pCurrent, acceleration, coordinateTime, decelerating: pCurrent > Rapidity(v.PeakSpeedFraction * C));
            return MakeSample(speed, FlightPhase.Accelerating, coordinateTime);
        }

        if (v.CruisePhaseActive && coordinateTime <= tEndCruise)
        {
            return MakeSample(v.PeakSpeedFraction * C, FlightPhase.Cruising,
                coordinateTime - tEndAccel);
        }

        // Deceleration phase
        double tIntoDecel = coordinateTime - tEndCruise;
        // Peak rapidity is taken back from the stored speed fraction. Rapidity caps the fraction
        // just below 1 so atanh stays finite.
        double pAtPeak    = Rapidity(v.PeakSpeedFraction * C);
        double decelSpeed = SpeedDuringBurn(pAtPeak, acceleration, tIntoDecel, decelerating: true);
        return MakeSample(decelSpeed, FlightPhase.Decelerating, tIntoDecel);
    }

    /// <summary>
    /// Returns the cumulative coordinate distance travelled by the ship since departure,
    /// at a specific coordinate time. Useful for updating a HUD distance readout.
    /// </summary>
    /// <param name="remainingDistance">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="currentSpeed">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="acceleration">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="maxSpeed">Same value passed to <see cref="Calculate"/>.</param>
    /// <param name="coordinateTime">
    /// Time since departure in the stellar (coordinate) frame, in seconds.
    /// </param>
    /// <returns>Distance covered in metres from departure.</returns>
    public static double GetDistanceAtTime(
        double remainingDistance,
        double currentSpeed,
        double acceleration,
        double maxSpeed,
        double coordinateTime)
    {
        VoyageResult v = Calculate(remainingDistance, currentSpeed, acceleration, maxSpeed);
        ValidateTime(coordinateTime, v.TimeUntilArrival);
        coordinateTime = Math.Clamp(coordinateTime, 0, v.TimeUntilArrival);

        double pCurrent = Rapidity(currentSpeed);
        // Without a cruise phase this is the triangle peak, so dAccelPhase below is the full
        // acceleration leg either way.
        double pPeak    = Rapidity(v.PeakSpeedFraction * C);
        double vCruise  = v.PeakSpeedFraction * C;

        if (v.ImmediateBraking)
        {
            return DistanceDuringBurn(pCurrent, acceleration, coordinateTime, decelerating: true);
        }

        double tEndAccel  = v.AccelDuration;
        double tEndCruise = tEndAccel + v.CruiseDuration;

        if (coordinateTime <= tEndAccel)
        {
            return DistanceDuringBurn(pCurrent, acceleration, coordinateTime, decelerating: pCurrent > pPeak);
        }

        double dAccelPhase = Math.Abs(CoordDistance(pCurrent, pPeak, acceleration));

        if (v.CruisePhaseActive && coordinateTime <= tEndCruise)
        {
            double dIntoCruise = vCruise * (coordinateTime - tEndAccel);
            return dAccelPhase + dIntoCruise;
        }

        double dCruisePhase = vCruise * v.CruiseDuration;
        double tIntoDecel   = coordinateTime - tEndCruise;
        // Deceleration distance is measured from the peak and added to everything covered before
        // it.
        double dDecelPhase  = DistanceDuringBurn(pPeak, acceleration, tIntoDecel, decelerating: true);
        return dAccelPhase + dCruisePhase + dDecelPhase;
    }

    // -------------------------------------------------------------------------
    // Unit conversion helpers
    // -------------------------------------------------------------------------
    // All core physics uses SI units (metres, m/s, seconds).
    // Use these to convert from game data in other units.

    /// <summary>Converts light-years to metres.</summary>
    public static double LightYearsToMetres(double ly) => ly * 9.4607304725808e15;

    /// <summary>Converts astronomical units (au) to metres.</summary>
    public static double AuToMetres(double au) => au * 1.495978707e11;

    /// <summary>Converts parsecs to metres.</summary>
    public static double ParsecsToMetres(double pc) => pc * 3.085677581e16;

    /// <summary>Converts kilometres to metres.</summary>
    public static double KilometresToMetres(double km) => km * 1_000.0;

    /// <summary>Converts a speed expressed as a fraction of c to m/s.</summary>
    public static double FractionOfCToMs(double fraction) => fraction * C;

    /// <summary>Converts gravitational acceleration units (g) to m/s².</summary>
    public static double GravityToMs2(double gees) => gees * G;

    /// <summary>Converts metres to light-years.</summary>
    public static double MetresToLightYears(double metres) => metres / 9.4607304725808e15;

    /// <summary>Converts metres to astronomical units (au).</summary>
    public static double MetresToAu(double metres) => metres / 1.495978707e11;

    /// <summary>Converts metres to parsecs.</summary>
    public static double MetresToParsecs(double metres) => metres / 3.085677581e16;

    /// <summary>Converts metres to kilometres.</summary>
    public static double MetresToKilometres(double metres) => metres / 1_000.0;

    // -------------------------------------------------------------------------
    // Private physics helpers
    // -------------------------------------------------------------------------

    /// <summary>Rapidity from speed: phi = atanh(v / c).</summary>
    private static double Rapidity(double v_ms)
        => Math.Atanh(Math.Min(Math.Abs(v_ms) / C, 1 - 1e-12));

    /// <summary>
    /// Coordinate distance covered during a burn from rapidity p0 to p1.
    /// d = (c²/a) × [cosh(p1) − cosh(p0)]
    /// </summary>
    private static double CoordDistance(double p0, double p1, double a)
        => (C * C / a) * (Math.Cosh(p1) - Math.Cosh(p0));

    /// <summary>
    /// Coordinate time elapsed during a burn from rapidity p0 to p1.
    /// t = (c/a) × [sinh(p1) − sinh(p0)]
    /// </summary>
    private static double CoordTime(double p0, double p1, double a)
        => (C / a) * (Math.Sinh(p1) - Math.Sinh(p0));

    /// <summary>
    /// Ship-frame (proper) time elapsed during a burn from rapidity p0 to p1.
    /// tau = (c/a) × (p1 − p0)
    /// </summary>
    private static double ProperTime(double p0, double p1, double a)
        => (C / a) * (p1 - p0);

    /// <summary>Speed at time t during a burn starting at rapidity phi0.</summary>
    private static double SpeedDuringBurn(double phi0, double a, double t, bool decelerating)
    {
        double signedKick = a * t / C;
        // Despite its name, phi holds sinh of the rapidity, not the rapidity itself.
        double phi        = Math.Sinh(phi0) + (decelerating ? -signedKick : signedKick);
        return Math.Abs(phi / Math.Sqrt(1.0 + phi * phi)) * C;
    }

    /// <summary>Distance travelled at time t during a burn starting at rapidity phi0.</summary>
    private static double DistanceDuringBurn(double phi0, double a, double t, bool decelerating)
    {
        double signedKick = a * t / C;
        double phi        = Math.Sinh(phi0) + (decelerating ? -signedKick : signedKick);
        // The distance is (c²/a)·|gamma_now - gamma_start|: gamma falls while decelerating, so the
        // difference is turned round there.
        return (C * C / a) * (Math.Sqrt(1.0 + phi * phi) - Math.Cosh(phi0)) * (decelerating ? -1 : 1);
    }

    /// <summary>Constructs a fully computed <see cref="SpeedSample"/>.</summary>
    private static SpeedSample MakeSample(double v_ms, FlightPhase phase, double timeIntoPhase)
    {
        double fraction = v_ms / C;
        // The Max guards against rounding pushing the fraction just above 1, which would make the
        // square root NaN.
        double gamma    = 1.0 / Math.Sqrt(Math.Max(0, 1.0 - fraction * fraction));
        return new SpeedSample(v_ms, fraction, gamma, phase, timeIntoPhase);
    }

    private static void ValidateInputs(
        double d, double v, double a, double vMax)
    {
        if (d <= 0) throw new ArgumentOutOfRangeException(
            "remainingDistance", "Remaining distance must be > 0.");
        if (v < 0 || v >= C) throw new ArgumentOutOfRangeException(
            "currentSpeed", $"Current speed must be in [0, c). Got {v:G} m/s.");
        if (a <= 0) throw new ArgumentOutOfRangeException(
            "acceleration", "Acceleration must be > 0.");
        if (vMax <= 0 || vMax >= C) throw new ArgumentOutOfRangeException(
            "maxSpeed", $"Max speed must be in (0, c). Got {vMax:G} m/s.");
    }

    private static void ValidateTime(double t, double duration)
    {
        if (t < 0) throw new ArgumentOutOfRangeException(
            "coordinateTime", "Coordinate time cannot be negative.");
        // A 1e-9 s tolerance lets callers pass the rounded arrival time without an exception.
        if (t > duration + 1e-9) throw new ArgumentOutOfRangeException(
            "coordinateTime", $"Coordinate time ({t:G} s) exceeds voyage duration ({duration:G} s).");
    }
}
