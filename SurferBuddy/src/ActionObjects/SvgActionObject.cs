/*
 * Turns an SVG file into flat line segments. LoadFile walks the XML tree through AddElement, which
 * composes each element's transform with its parent's and reads the shape. Path data goes through
 * AddPath, whose curves and arcs Cubic and Arc cut into chords. Every chord ends in Line, which
 * applies the six-float matrix (a b c d e f) and appends it to the one outline segment. After the
 * whole tree is read, LoadFile flips Y.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace SurferBuddy.ActionObjects;

/// <summary>
/// The outlines of an SVG drawing (path, line, polyline, polygon, rect, circle, ellipse, with
/// their transforms) as lines on the bed, one user unit to the millimetre. Curves are drawn in
/// 24 steps.
/// </summary>
public class SvgActionObject : ActionObject
{
	public Segment outline = new Segment { color = Color.Cyan };

	/// <summary>
	/// Separators are not needed, so "10-5" reads as 10 and -5, and "1.5.5" reads as 1.5 and .5.
	/// </summary>
	private const string NumberPattern = "[-+]?(?:\\d+\\.?\\d*|\\.\\d+)(?:[eE][-+]?\\d+)?";

	/// <summary>
	/// Chords per C, S, Q, T and A segment; circles and ellipses use their own 72.
	/// </summary>
	private const int CurveSteps = 24;

	public override void LoadFile(string path)
	{
		segments.Add(outline);
		using XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
		XDocument document = XDocument.Load(reader);
		AddElement(document.Root, new float[6] { 1f, 0f, 0f, 1f, 0f, 0f });
		// SVG's Y grows downward. The drawing is mirrored within its own extents, so it reads the
		// right way up from above and stays where it was.
		foreach (GLLine line in outline.lines)
		{
			// With min.Y 0 and max.Y 10, y 2 becomes 8 and y 10 becomes 0.
			line.p1.Y = min.Y + max.Y - line.p1.Y;
			line.p2.Y = min.Y + max.Y - line.p2.Y;
		}
	}

	private void AddElement(XElement element, float[] parent)
	{
		// The element's own transform applies first and the parent's after it, so nested groups
		// compose outward; m is handed to every child.
		float[] m = Multiply(parent, ParseTransform((string)element.Attribute("transform") ?? ""));
		switch (element.Name.LocalName)
		{
		// The return skips drawing these and everything inside them.
		case "defs":
		case "clipPath":
		case "mask":
		case "marker":
		case "pattern":
		case "symbol":
			return;
		case "path":
			AddPath((string)element.Attribute("d") ?? "", m);
			break;
		case "line":
			Line(m, new Vector2(Attr(element, "x1"), Attr(element, "y1")), new Vector2(Attr(element, "x2"), Attr(element, "y2")));
			break;
		case "polyline":
		case "polygon":
		{
			List<float> v = Numbers((string)element.Attribute("points") ?? "");
			// Numbers are taken in x,y pairs, one line per consecutive pair; a trailing odd number
			// is ignored.
			for (int i = 2; i + 1 < v.Count; i += 2)
			{
				Line(m, new Vector2(v[i - 2], v[i - 1]), new Vector2(v[i], v[i + 1]));
			}
			if (element.Name.LocalName == "polygon" && v.Count >= 4)
			{
				// Count & ~1 rounds down to even, so the closing line starts at the last full
				// pair: with 7 numbers, v[4], v[5].
				Line(m, new Vector2(v[(v.Count & ~1) - 2], v[(v.Count & ~1) - 1]), new Vector2(v[0], v[1]));
			}
			break;
		}
		case "rect":
		{
			float x = Attr(element, "x");
			float y = Attr(element, "y");
			float w = Attr(element, "width");
			float h = Attr(element, "height");
			Line(m, new Vector2(x, y), new Vector2(x + w, y));
			Line(m, new Vector2(x + w, y), new Vector2(x + w, y + h));
			Line(m, new Vector2(x + w, y + h), new Vector2(x, y + h));
			Line(m, new Vector2(x, y + h), new Vector2(x, y));
			break;
		}
		case "circle":
		case "ellipse":
		{
			float rx = element.Attribute("r") != null ? Attr(element, "r") : Attr(element, "rx");
			float ry = element.Attribute("r") != null ? rx : Attr(element, "ry");
			Vector2 c = new Vector2(Attr(element, "cx"), Attr(element, "cy"));
			// 72 chords of 5 degrees (PI / 36) each.
			for (int i = 0; i < 72; i++)
			{
				double a1 = Math.PI * i / 36.0;
				double a2 = Math.PI * (i + 1) / 36.0;
				Line(m, c + new Vector2(rx * (float)Math.Cos(a1), ry * (float)Math.Sin(a1)), c + new Vector2(rx * (float)Math.Cos(a2), ry * (float)Math.Sin(a2)));
			}
			break;
		}
		}
		// Reached by every element but the skipped ones; groups and unknown tags draw nothing
		// themselves but pass m on.
		foreach (XElement child in element.Elements())
		{
			AddElement(child, m);
		}
	}

	/// <summary>
	/// Reads path data: M, L, H, V, C, S, Q, T, A and Z, in capitals for absolute and small
	/// letters for relative coordinates. Pairs after M are lines.
	/// </summary>
	private void AddPath(string d, float[] m)
	{
		MatchCollection tokens = Regex.Matches(d, "[A-Za-z]|" + NumberPattern);
		int i = 0;
		char command = ' ';
		char previous = ' ';
		Vector2 current = Vector2.Zero;
		Vector2 figureStart = Vector2.Zero;
		Vector2 control = Vector2.Zero;
		// Each call consumes the next token; a command cut short by the end of the data or by
		// another letter throws here.
		Func<float> number = () => float.Parse(tokens[i++].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
		while (i < tokens.Count)
		{
			// A number without a new letter repeats the last command; after Z that throws, since Z
			// takes no numbers.
			if (char.IsLetter(tokens[i].Value[0]))
			{
				command = tokens[i++].Value[0];
			}
			else if (command == ' ' || command == 'Z' || command == 'z')
			{
				throw new InvalidDataException("path data '" + d + "' has a number without a command");
			}
			char upper = char.ToUpperInvariant(command);
			Vector2 origin = char.IsLower(command) ? current : Vector2.Zero;
			Vector2 end;
			switch (upper)
			{
			case 'M':
				current = figureStart = origin + new Vector2(number(), number());
				command = char.IsLower(command) ? 'l' : 'L';
				break;
			case 'L':
				end = origin + new Vector2(number(), number());
				Line(m, current, end);
				current = end;
				break;
			case 'H':
				end = new Vector2(origin.X + number(), current.Y);
				Line(m, current, end);
				current = end;
				break;
			case 'V':
				end = new Vector2(current.X, origin.Y + number());
				Line(m, current, end);
				current = end;
				break;
			case 'C':
			case 'S':
			{
				// S reflects the last curve's second control point through the current point:
				// control (2,0) and current (3,0) give (4,0). After any other command it uses the
				// current point.
				Vector2 c1 = upper == 'C' ? origin + new Vector2(number(), number()) : (previous == 'C' || previous == 'S' ? 2f * current - control : current);
				control = origin + new Vector2(number(), number());
				end = origin + new Vector2(number(), number());
				Cubic(m, current, c1, control, end);
				current = end;
				break;
			}
			case 'Q':
			case 'T':
				// control is shared with cubics, but T reflects it only after Q or T; after C it
				// starts from the current point.
				control = upper == 'Q' ? origin + new Vector2(number(), number()) : (previous == 'Q' || previous == 'T' ? 2f * current - control : current);
				end = origin + new Vector2(number(), number());
				// The quadratic is raised to a cubic: each cubic control lies two thirds of the
				// way from an end to the quadratic control.
				Cubic(m, current, current + 2f / 3f * (control - current), end + 2f / 3f * (control - end), end);
				current = end;
				break;
			case 'A':
			{
				float rx = number();
				float ry = number();
				float rotation = number();
				bool large = number() != 0f;
				bool sweep = number() != 0f;
				end = origin + new Vector2(number(), number());
				Arc(m, current, rx, ry, rotation, large, sweep, end);
				current = end;
				break;
			}
			case 'Z':
				// Moves back to where the last M or m started, so a following relative command is
				// measured from there.
				Line(m, current, figureStart);
				current = figureStart;
				break;
			default:
				throw new InvalidDataException("path data '" + d + "' has the unknown command " + command);
			}
			previous = upper;
		}
	}

	private void Cubic(float[] m, Vector2 p0, Vector2 c1, Vector2 c2, Vector2 p1)
	{
		Vector2 last = p0;
		for (int k = 1; k <= CurveSteps; k++)
		{
			// Equal steps in t, not in length; k = CurveSteps gives t = 1, the end point.
			float t = (float)k / CurveSteps;
			float s = 1f - t;
			Vector2 next = s * s * s * p0 + 3f * s * s * t * c1 + 3f * s * t * t * c2 + t * t * t * p1;
			Line(m, last, next);
			last = next;
		}
	}

	/// <summary>
	/// An elliptical arc from p0 to p1 as SVG gives it: radii, the ellipse's rotation in degrees,
	/// and which of the four possible arcs. Radii too small to reach are scaled up.
	/// </summary>
	private void Arc(float[] m, Vector2 p0, float rx, float ry, float rotation, bool large, bool sweep, Vector2 p1)
	{
		rx = Math.Abs(rx);
		ry = Math.Abs(ry);
		// Equal ends make x1 and y1 both 0, which would leave the centre formula below as 0/0.
		if (rx == 0f || ry == 0f || p0 == p1)
		{
			Line(m, p0, p1);
			return;
		}
		double phi = rotation * Math.PI / 180.0;
		double cos = Math.Cos(phi);
		double sin = Math.Sin(phi);
		double dx = (p0.X - p1.X) / 2.0;
		double dy = (p0.Y - p1.Y) / 2.0;
		double x1 = cos * dx + sin * dy;
		double y1 = -sin * dx + cos * dy;
		// Above 1 the radii cannot span the chord. With rx = ry = 1 from (0,0) to (4,0): x1 = -2,
		// lambda = 4, both radii become 2, the numerator is 0, and the centre lands on the
		// midpoint (2,0).
		double lambda = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
		if (lambda > 1.0)
		{
			rx *= (float)Math.Sqrt(lambda);
			ry *= (float)Math.Sqrt(lambda);
		}
		double numerator = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
		double denominator = rx * rx * y1 * y1 + ry * ry * x1 * x1;
		// Max keeps rounding from turning a zero numerator negative; large == sweep puts the
		// centre on the other side of the chord.
		double coefficient = Math.Sqrt(Math.Max(0.0, numerator / denominator)) * (large == sweep ? -1.0 : 1.0);
		double cx1 = coefficient * rx * y1 / ry;
		double cy1 = coefficient * (0.0 - ry) * x1 / rx;
		double cx = cos * cx1 - sin * cy1 + (p0.X + p1.X) / 2.0;
		double cy = sin * cx1 + cos * cy1 + (p0.Y + p1.Y) / 2.0;
		double t1 = Math.Atan2((y1 - cy1) / ry, (x1 - cx1) / rx);
		double dt = Math.Atan2((0.0 - y1 - cy1) / ry, (0.0 - x1 - cx1) / rx) - t1;
		if (sweep && dt < 0.0)
		{
			dt += Math.PI * 2.0;
		}
		else if (!sweep && dt > 0.0)
		{
			dt -= Math.PI * 2.0;
		}
		Vector2 last = p0;
		for (int k = 1; k <= CurveSteps; k++)
		{
			double t = t1 + dt * k / CurveSteps;
			// The last step lands on p1 itself, so float error cannot leave a gap before the next
			// segment.
			Vector2 next = k == CurveSteps ? p1 : new Vector2((float)(cx + rx * Math.Cos(t) * cos - ry * Math.Sin(t) * sin), (float)(cy + rx * Math.Cos(t) * sin + ry * Math.Sin(t) * cos));
			Line(m, last, next);
			last = next;
		}
	}

	/// <summary>
	/// Adds the line after the transform m = (a b c d e f): x' = a x + c y + e, y' = b x + d y + f.
	/// </summary>
	private void Line(float[] m, Vector2 p1, Vector2 p2)
	{
		AddLine(outline, new Vector3(m[0] * p1.X + m[2] * p1.Y + m[4], m[1] * p1.X + m[3] * p1.Y + m[5], 0f), new Vector3(m[0] * p2.X + m[2] * p2.Y + m[4], m[1] * p2.X + m[3] * p2.Y + m[5], 0f));
	}

	/// <summary>
	/// The transform that applies b first, then a.
	/// </summary>
	private static float[] Multiply(float[] a, float[] b)
	{
		// a = translate(10,0) and b = scale(2) give (2 0 0 2 10 0), mapping x to 2x + 10.
		return new float[6]
		{
			a[0] * b[0] + a[2] * b[1],
			a[1] * b[0] + a[3] * b[1],
			a[0] * b[2] + a[2] * b[3],
			a[1] * b[2] + a[3] * b[3],
			a[0] * b[4] + a[2] * b[5] + a[4],
			a[1] * b[4] + a[3] * b[5] + a[5]
		};
	}

	/// <summary>
	/// Reads a transform list of matrix, translate, scale and rotate; others are skipped.
	/// </summary>
	private static float[] ParseTransform(string text)
	{
		float[] result = new float[6] { 1f, 0f, 0f, 1f, 0f, 0f };
		// Each function multiplies on the right, so the first listed applies last: "translate(10)
		// scale(2)" scales, then moves. Names with no case here, and functions with no numbers,
		// leave result as it was.
		foreach (Match function in Regex.Matches(text, "(\\w+)\\s*\\(([^)]*)\\)"))
		{
			List<float> v = Numbers(function.Groups[2].Value);
			if (v.Count == 0)
			{
				continue;
			}
			switch (function.Groups[1].Value)
			{
			case "matrix":
				if (v.Count == 6)
				{
					result = Multiply(result, v.ToArray());
				}
				break;
			case "translate":
				result = Multiply(result, new float[6] { 1f, 0f, 0f, 1f, v[0], v.Count > 1 ? v[1] : 0f });
				break;
			case "scale":
				result = Multiply(result, new float[6] { v[0], 0f, 0f, v.Count > 1 ? v[1] : v[0], 0f, 0f });
				break;
			case "rotate":
			{
				float cx = v.Count == 3 ? v[1] : 0f;
				float cy = v.Count == 3 ? v[2] : 0f;
				float cos = (float)Math.Cos(v[0] * Math.PI / 180.0);
				float sin = (float)Math.Sin(v[0] * Math.PI / 180.0);
				// The centre is used only with exactly three numbers; e and f move it to the
				// origin, turn, and move it back.
				result = Multiply(result, new float[6] { cos, sin, 0f - sin, cos, cx - cos * cx + sin * cy, cy - sin * cx - cos * cy });
				break;
			}
			}
		}
		return result;
	}

	private static List<float> Numbers(string text)
	{
		List<float> numbers = new List<float>();
		foreach (Match match in Regex.Matches(text, NumberPattern))
		{
			numbers.Add(float.Parse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture));
		}
		return numbers;
	}

	/// <summary>
	/// A length attribute's number; a unit after it ("10mm", "4px") is ignored, and a missing one
	/// is 0.
	/// </summary>
	private static float Attr(XElement element, string name)
	{
		List<float> numbers = Numbers((string)element.Attribute(name) ?? "");
		return numbers.Count > 0 ? numbers[0] : 0f;
	}
}
