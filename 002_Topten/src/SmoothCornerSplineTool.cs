using System;
using System.Collections.Generic;

using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;
using BezierKnot = UnityEngine.Splines.BezierKnot;

static public class SmoothCornerSplineTool
{
	const float tinyOffset = 0.0001f;

	public static List<BezierKnot> generate(List<Vector3> points, float off, float cpOff)
	{
		var state = new State()
		{
			off = off,
			cpOff = cpOff,
			knots = new List<BezierKnot>(),
		};

		for (int i = 1; i < points.Count; )
		{
			// Drops points closer than about 0.014 units to the point before (squared distance
			// under 0.0002), so no segment has a near-zero direction that later normalising would
			// break.
			if (Vector3.SqrMagnitude(points[i] - points[i-1]) < 2.0f * tinyOffset)
			{
				points.RemoveAt(i);
			}
			else
			{
				i += 1;
			}
		}

		if (points.Count < 2)
		{
			// No splines. Bad input!
			return state.knots;
		}

		// Starting up vector is perpendicular to the first segment, crossed with Y unless the
		// segment runs mostly along Y, when X is used so the cross product cannot vanish.
		state.prevUp = Vector3.Cross(points[1] - points[0], (Math.Abs(points[1].x-points[0].x) > Math.Abs(points[1].y-points[0].y))? new Vector3(0,1,0) : new Vector3(1,0,0)).normalized;
		state.prevTangent = points[1] - points[0];
		add(points[0], points[1] - points[0], Vector3.back * cpOff, Vector3.forward * tinyOffset, ref state);

		for (int i = 1; i < points.Count - 1; i++)
		{
			var a = points[i - 1];
			var b = points[i];
			var c = points[i + 1];

			addCornerPoints(a, b, c, ref state);
		}

		var lastPos = points[points.Count - 1];
		var lastDir = lastPos - points[points.Count - 2];
		add(lastPos, lastDir, Vector3.back * tinyOffset, Vector3.forward * tinyOffset, ref state);

		return state.knots;
	}

	static void add(Vector3 pos, Vector3 tangent, Vector3 tangentIn, Vector3 tangentOut, ref State state)
	{
		// This frame's "Y" vector is locked to the previous frame's "Y" vector by an amount
		// corresponding to the rotation between the two frames. This rotation is guaranteed
		// to produce the same "up" vector when applied to the previous peram's Y vector,
		// so this ensures that the Z and Y vectors contain a simple rotation between frames.
		var rot = Quaternion.FromToRotation(state.prevTangent, tangent);
		// Rotating the last up by the same turn as the tangent keeps the frame from twisting along
		// the path.
		state.prevUp = rot * state.prevUp;

		// Finally we can construct the quaternion
		var quat = Quaternion.LookRotation(tangent, state.prevUp);

		state.knots.Add(new BezierKnot(pos, tangentIn, tangentOut, quat));
		state.prevTangent = tangent;
	}

	static void addCornerPoints(Vector3 a, Vector3 b, Vector3 c, ref State state)
	{
		var v1 = a - b;
		var v2 = c - b;

		var l1 = v1.magnitude;
		var l2 = v2.magnitude;
		// Corner size is capped at a quarter of the shorter neighbouring segment, so the rounding
		// from two corners sharing one segment can never overlap.
		var maxRad = Math.Min(l1, l2) / 4;
		var off = Math.Min(state.off, maxRad);
		var cpOff = Math.Min(state.cpOff, maxRad);
		var cpOffHalf = cpOff / 2;
		
		// Safe to divide because near-duplicate points were removed in generate, so l1 and l2 are
		// never near zero.
		var n1 = v1 / l1;
		var n2 = v2 / l2;

		var p1 = b + n1 * off;
		var p2 = b + n2 * off;
		
		var c1 = -n1 * cpOff;
		var c2 = -n2 * cpOff;

		// Middle knot sits between the two corner points, each pulled back along its segment by
		// cpOff.
		var p3 = (p1 + c1 + p2 + c2) / 2;

		var t0 = b - p1;
		add(p1, t0, Vector3.back * tinyOffset, Vector3.forward * cpOff, ref state);
		
		var t1 = c1 - c2;
		add(p3, t1, Vector3.back * cpOffHalf, Vector3.forward * cpOffHalf, ref state);
		
		var t2 = c - p2;
		add(p2, t2, Vector3.back * cpOff, Vector3.forward * tinyOffset, ref state);
	}

	struct State
	{
		public float off;
		public float cpOff;
		public Vector3 prevUp;
		public Vector3 prevTangent;
		public List<BezierKnot> knots;
	}
}
