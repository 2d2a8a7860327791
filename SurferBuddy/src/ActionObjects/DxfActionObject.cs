using OpenTK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SurferBuddy.ActionObjects;

/// <summary>
/// The LINE, ARC, CIRCLE, LWPOLYLINE and POLYLINE entities of an ASCII DXF file, each as one
/// segment of straight lines (arcs in 5° steps), coloured by its ACI colour or its layer's.
/// </summary>
public class DxfActionObject : ActionObject
{
	/// <summary>
	/// The drawing's extents in X and Y, set by PrepareDrawObjectForGdiplus.
	/// </summary>
	public float XMin;

	public float XMax;

	public float YMin;

	public float YMax;

	/// <summary>
	/// ACI colours 1 to 9; 7 is white (black on a white sheet).
	/// </summary>
	private static readonly Color[] aciColors = new Color[10]
	{
		Color.White, Color.Red, Color.Yellow, Color.Lime, Color.Cyan, Color.Blue, Color.Magenta, Color.White,
		Color.FromArgb(128, 128, 128), Color.FromArgb(192, 192, 192)
	};

	private Dictionary<string, int> layerColors = new Dictionary<string, int>();

	/// <summary>
	/// A DXF file is pairs of lines: a group code, then its value. Code 0 starts each entity and
	/// table entry; the entities' pairs are gathered and drawn once the next code 0 comes.
	/// </summary>
	public override void LoadFile(string path)
	{
		string[] text = File.ReadAllLines(path);
		string section = "";
		string type = "";
		List<KeyValuePair<int, string>> pairs = new List<KeyValuePair<int, string>>();
		Segment polyline = null;
		bool polylineClosed = false;
		List<Vector3> polylinePoints = new List<Vector3>();
		List<float> polylineBulges = new List<float>();
		for (int n = 0; n + 1 < text.Length; n += 2)
		{
			int code = int.Parse(text[n].Trim());
			string value = text[n + 1].Trim();
			if (code != 0)
			{
				pairs.Add(new KeyValuePair<int, string>(code, value));
				continue;
			}
			// A code 0 ends the record gathered so far.
			if (type == "SECTION")
			{
				section = Find(pairs, 2, "");
			}
			else if (section == "TABLES" && type == "LAYER")
			{
				layerColors[Find(pairs, 2, "")] = Math.Abs((int)Number(pairs, 62, 7f));
			}
			else if (section == "ENTITIES")
			{
				switch (type)
				{
				case "LINE":
					AddLine(NewSegment(pairs), new Vector3(Number(pairs, 10, 0f), Number(pairs, 20, 0f), Number(pairs, 30, 0f)), new Vector3(Number(pairs, 11, 0f), Number(pairs, 21, 0f), Number(pairs, 31, 0f)));
					break;
				case "CIRCLE":
				case "ARC":
					float start = type == "ARC" ? Number(pairs, 50, 0f) : 0f;
					float end = type == "ARC" ? Number(pairs, 51, 360f) : 360f;
					if (end <= start)
					{
						end += 360f;
					}
					AddArc(NewSegment(pairs), new Vector3(Number(pairs, 10, 0f), Number(pairs, 20, 0f), 0f), Number(pairs, 40, 0f), start * (float)Math.PI / 180f, (end - start) * (float)Math.PI / 180f);
					break;
				case "LWPOLYLINE":
					List<Vector3> points = new List<Vector3>();
					List<float> bulges = new List<float>();
					foreach (KeyValuePair<int, string> pair in pairs)
					{
						if (pair.Key == 10)
						{
							points.Add(new Vector3(ParseFloat(pair.Value), 0f, 0f));
							bulges.Add(0f);
						}
						else if (pair.Key == 20 && points.Count > 0)
						{
							points[points.Count - 1] = new Vector3(points[points.Count - 1].X, ParseFloat(pair.Value), 0f);
						}
						else if (pair.Key == 42 && bulges.Count > 0)
						{
							bulges[bulges.Count - 1] = ParseFloat(pair.Value);
						}
					}
					AddPolyline(NewSegment(pairs), points, bulges, ((int)Number(pairs, 70, 0f) & 1) == 1);
					break;
				case "POLYLINE":
					polyline = NewSegment(pairs);
					polylineClosed = ((int)Number(pairs, 70, 0f) & 1) == 1;
					polylinePoints.Clear();
					polylineBulges.Clear();
					break;
				case "VERTEX":
					polylinePoints.Add(new Vector3(Number(pairs, 10, 0f), Number(pairs, 20, 0f), 0f));
					polylineBulges.Add(Number(pairs, 42, 0f));
					break;
				case "SEQEND":
					if (polyline != null)
					{
						AddPolyline(polyline, polylinePoints, polylineBulges, polylineClosed);
						polyline = null;
					}
					break;
				}
			}
			if (value == "ENDSEC")
			{
				section = "";
			}
			type = value;
			pairs.Clear();
		}
	}

	/// <summary>
	/// Sets XMin, XMax, YMin and YMax to the extents of all segments, the frame DxfViewer fits.
	/// </summary>
	public void PrepareDrawObjectForGdiplus()
	{
		XMin = min.X;
		XMax = max.X;
		YMin = min.Y;
		YMax = max.Y;
	}

	private static string Find(List<KeyValuePair<int, string>> pairs, int code, string missing)
	{
		foreach (KeyValuePair<int, string> pair in pairs)
		{
			if (pair.Key == code)
			{
				return pair.Value;
			}
		}
		return missing;
	}

	private static float Number(List<KeyValuePair<int, string>> pairs, int code, float missing)
	{
		string value = Find(pairs, code, null);
		return value == null ? missing : ParseFloat(value);
	}

	/// <summary>
	/// Colour 256 (BYLAYER), or none, takes the layer's colour; 0 (BYBLOCK) and unknown ones are
	/// white.
	/// </summary>
	private Segment NewSegment(List<KeyValuePair<int, string>> pairs)
	{
		int aci = (int)Number(pairs, 62, 256f);
		if (aci == 256 && !layerColors.TryGetValue(Find(pairs, 8, "0"), out aci))
		{
			aci = 7;
		}
		Segment segment = new Segment { color = aci > 0 && aci < aciColors.Length ? aciColors[aci] : Color.White };
		segments.Add(segment);
		return segment;
	}

	/// <summary>
	/// An arc about center from angle start (radians, counter-clockwise from +X) through sweep;
	/// a negative sweep runs clockwise.
	/// </summary>
	private void AddArc(Segment segment, Vector3 center, float radius, float start, float sweep)
	{
		int steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 36.0) - 0.001));
		Vector3 previous = center + radius * new Vector3((float)Math.Cos(start), (float)Math.Sin(start), 0f);
		for (int i = 1; i <= steps; i++)
		{
			double angle = start + sweep * i / steps;
			Vector3 next = center + radius * new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f);
			AddLine(segment, previous, next);
			previous = next;
		}
	}

	/// <summary>
	/// A vertex's bulge is the tangent of a quarter of the arc's angle to the next vertex: 0 is a
	/// straight line, 1 a half circle turning counter-clockwise (bulging to the right of the way
	/// to the next vertex), -1 one turning clockwise.
	/// </summary>
	private void AddPolyline(Segment segment, List<Vector3> points, List<float> bulges, bool closed)
	{
		int count = closed ? points.Count : points.Count - 1;
		for (int i = 0; i < count; i++)
		{
			Vector3 a = points[i];
			Vector3 b = points[(i + 1) % points.Count];
			float bulge = bulges[i];
			if (bulge == 0f || a == b)
			{
				AddLine(segment, a, b);
				continue;
			}
			float sweep = 4f * (float)Math.Atan(bulge);
			float chord = (b - a).Length;
			Vector3 left = new Vector3(a.Y - b.Y, b.X - a.X, 0f) / chord;
			Vector3 center = (a + b) / 2f + left * (chord / 2f / (float)Math.Tan(sweep / 2f));
			AddArc(segment, center, (a - center).Length, (float)Math.Atan2(a.Y - center.Y, a.X - center.X), sweep);
		}
	}
}
