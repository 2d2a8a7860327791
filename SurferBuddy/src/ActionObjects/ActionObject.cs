using OpenTK;
using OpenTK.Graphics.OpenGL;
using SurferBuddy.PreviewControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace SurferBuddy.ActionObjects;

/// <summary>
/// What a drag in the 3D view does: turn the view, pan it, zoom it, or move the loaded object.
/// </summary>
public enum ACTION_MODE
{
	ROTATION,
	MOVE,
	SCALE,
	OBJECT
}

/// <summary>
/// One straight piece of a drawing or tool path, in file units.
/// </summary>
public class GLLine
{
	public Vector3 p1;

	public Vector3 p2;

	public GLLine(Vector3 p1, Vector3 p2)
	{
		this.p1 = p1;
		this.p2 = p2;
	}
}

/// <summary>
/// Lines drawn with one pen: a DXF entity, or the travel or cutting moves of a tool path.
/// </summary>
public class Segment
{
	public Color color = Color.White;

	public float lineWidth = 1f;

	public bool IsFill;

	public List<GLLine> lines = new List<GLLine>();
}

/// <summary>
/// A file loaded for the 3D view. LoadFile runs on the viewer's worker thread and only reads the
/// file; Add3DVectorsToGL draws it on the UI thread with the viewer's GL context current.
/// </summary>
public abstract class ActionObject : IDisposable
{
	/// <summary>
	/// Where the file's origin sits in bed coordinates. Dragging the object and centring it change
	/// only this, never the loaded points.
	/// </summary>
	public Vector3 offset;

	/// <summary>
	/// Extents of what was loaded, in file units. Both stay zero for an empty file.
	/// </summary>
	public Vector3 min;

	public Vector3 max;

	public List<Segment> segments = new List<Segment>();

	private bool hasExtents;

	public abstract void LoadFile(string path);

	/// <summary>
	/// Loads the file and puts it in the middle of a bed of the given width and depth.
	/// </summary>
	public void LoadFile(string path, float bedWidth, float bedDepth)
	{
		LoadFile(path);
		SetOffsetCenter(bedWidth, bedDepth);
	}

	/// <summary>
	/// Centres the object's extents on the bed in X and Y and stands it on the bed (lowest Z at 0).
	/// A 20 x 10 x 5 part from (0,0,0) on a 400 x 320 bed gets the offset (190, 155, 0).
	/// </summary>
	public void SetOffsetCenter(float bedWidth, float bedDepth)
	{
		offset.X = bedWidth / 2f - (min.X + max.X) / 2f;
		offset.Y = bedDepth / 2f - (min.Y + max.Y) / 2f;
		offset.Z = 0f - min.Z;
	}

	public void ModifyXYZOffsetsIncrementally(float dx, float dy, float dz)
	{
		offset.X += dx;
		offset.Y += dy;
		offset.Z += dz;
	}

	/// <summary>
	/// Draws the segments as unlit lines at the offset. Lighting is on again afterwards, as the
	/// viewer draws the bed with lit materials.
	/// </summary>
	public virtual void Add3DVectorsToGL(RenderSettings settings)
	{
		GL.PushMatrix();
		GL.Translate(offset);
		GL.Disable(EnableCap.Lighting);
		foreach (Segment segment in segments)
		{
			GL.LineWidth(segment.lineWidth);
			GL.Color3(segment.color);
			GL.Begin(PrimitiveType.Lines);
			foreach (GLLine line in segment.lines)
			{
				GL.Vertex3(line.p1);
				GL.Vertex3(line.p2);
			}
			GL.End();
		}
		GL.Enable(EnableCap.Lighting);
		GL.PopMatrix();
	}

	public virtual void Dispose()
	{
		segments.Clear();
	}

	protected void AddLine(Segment segment, Vector3 p1, Vector3 p2)
	{
		segment.lines.Add(new GLLine(p1, p2));
		Extend(p1);
		Extend(p2);
	}

	protected void Extend(Vector3 point)
	{
		if (!hasExtents)
		{
			min = max = point;
			hasExtents = true;
			return;
		}
		min = Vector3.ComponentMin(min, point);
		max = Vector3.ComponentMax(max, point);
	}

	/// <summary>
	/// Reads a number written with a dot, whatever the machine's culture.
	/// </summary>
	protected static float ParseFloat(string text)
	{
		return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
	}
}
