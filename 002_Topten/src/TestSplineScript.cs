/*
 * Rebuilds a SplineContainer's spline from the positions of the points objects, at most once every
 * 0.1 seconds of real time. SmoothCornerSplineTool.generate turns the positions into knots using
 * off and cpOff. The spline is cleared and refilled with those knots on each rebuild.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Splines;

public class TestSplineScript : MonoBehaviour
{
    [SerializeField] public GameObject[] points;
    
    [SerializeField] public float off = 0.2f;
    [SerializeField] public float cpOff = 0.1f;
    
    private double lastUpdate = 0;
    private Mesh mesh;

    private const bool useFastSpline = false;
    
    private void Awake()
    {
        GetComponent<SplineContainer>().enabled = true;
        GetComponent<SplineExtrude>().enabled = true;
    }

    private void Update()
    {
        var time = Time.realtimeSinceStartupAsDouble;
        // Realtime is used, so the 0.1 s throttle keeps working while the game's time scale is
        // changed.
        if (time - lastUpdate < 0.1) return;
        lastUpdate = time;
        
        var knots = SmoothCornerSplineTool.generate(points.Select(o => o.transform.position).ToList(), off, cpOff);

        var spline = GetComponent<SplineContainer>().Spline;
        // Clearing first keeps knots from the earlier rebuild from piling up.
        spline.Clear();
        spline.UpVectorCalcType = UpVectorCalcType.GeometricSpline;

        foreach (var knot in knots) spline.Add(knot);
    }
}
