// Stand-in for the LeanTween asset's path parts: the editor path component and the Catmull-Rom spline.
using System;
using UnityEngine;

public class LeanTweenPath : MonoBehaviour
{
	public Vector3[] vec3;
}

// As LeanTween: the first and last points only shape the curve; it runs through the points between them,
// and a ratio is read by length along the curve.
public class LTSpline
{
	const int samplesPerSection = 20;

	public Vector3[] pts;
	public bool orientToPath;
	public float distance;

	readonly Vector3[] samples;
	readonly float[] sampleLengths;

	public LTSpline(params Vector3[] pts)
	{
		this.pts = pts ?? new Vector3[0];
		int sections = this.pts.Length - 3;
		if (sections < 1)
		{
			// Too few points for a curve: straight pieces through all of them.
			samples = (Vector3[])this.pts.Clone();
		}
		else
		{
			samples = new Vector3[sections * samplesPerSection + 1];
			for (int i = 0; i < samples.Length; i++) samples[i] = Interp((float)i / (samples.Length - 1));
		}
		sampleLengths = new float[samples.Length];
		for (int i = 1; i < samples.Length; i++)
			sampleLengths[i] = sampleLengths[i - 1] + Vector3.Distance(samples[i - 1], samples[i]);
		distance = samples.Length > 0 ? sampleLengths[samples.Length - 1] : 0f;
	}

	// The curve at t in [0, 1], spread evenly over its sections (not by length).
	public Vector3 interp(float t) { return Interp(t); }

	Vector3 Interp(float t)
	{
		int sections = pts.Length - 3;
		int current = Math.Min(Mathf.FloorToInt(t * sections), sections - 1);
		float u = t * sections - current;
		Vector3 a = pts[current], b = pts[current + 1], c = pts[current + 2], d = pts[current + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	// The point at that ratio of the curve's length.
	public Vector3 point(float ratio)
	{
		if (samples.Length == 0) return Vector3.zero;
		if (ratio <= 0f || distance <= 0f) return samples[0];
		if (ratio >= 1f) return samples[samples.Length - 1];
		float d = ratio * distance;
		int i = 1;
		while (i < samples.Length - 1 && sampleLengths[i] < d) i++;
		float piece = sampleLengths[i] - sampleLengths[i - 1];
		return Vector3.LerpUnclamped(samples[i - 1], samples[i], piece > 0f ? (d - sampleLengths[i - 1]) / piece : 1f);
	}

	public void place(Transform transform, float ratio) { place(transform, ratio, Vector3.up); }

	// Puts the transform on the curve, facing a little further along it.
	public void place(Transform transform, float ratio, Vector3 worldUp)
	{
		if (samples.Length == 0) return;
		Vector3 pos = point(ratio);
		transform.position = pos;
		ratio += 0.001f;
		if (ratio > 1f) return;
		Vector3 dir = point(ratio) - pos;
		if (dir.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(dir, worldUp);
	}
}
