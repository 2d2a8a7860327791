using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using SurferBuddy.PreviewControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace SurferBuddy.ActionObjects;

/// <summary>
/// A triangle mesh from an ASCII or binary STL file, in millimetres.
/// </summary>
public class StlActionObject : ActionObject
{
	/// <summary>
	/// Three corners per facet, in file order.
	/// </summary>
	public List<Vector3> vertices = new List<Vector3>();

	/// <summary>
	/// One normal per facet. A zero normal in the file is replaced by the one the corners give.
	/// </summary>
	public List<Vector3> normals = new List<Vector3>();

	public Color color = Color.FromArgb(120, 170, 255);

	/// <summary>
	/// A binary STL is an 80-byte header, a facet count and 50 bytes per facet. Its header may
	/// also begin with "solid", so the size decides first.
	/// </summary>
	public override void LoadFile(string path)
	{
		byte[] data = File.ReadAllBytes(path);
		if (data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length)
		{
			ReadBinary(data);
		}
		else if (Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 256)).TrimStart().StartsWith("solid", StringComparison.OrdinalIgnoreCase))
		{
			ReadAscii(path);
		}
		else
		{
			throw new InvalidDataException("not an ASCII STL, and its size does not fit a binary STL");
		}
	}

	private void ReadBinary(byte[] data)
	{
		int count = (int)BitConverter.ToUInt32(data, 80);
		for (int i = 0; i < count; i++)
		{
			int at = 84 + 50 * i;
			Vector3[] v = new Vector3[4];
			for (int k = 0; k < 4; k++)
			{
				v[k] = new Vector3(BitConverter.ToSingle(data, at + 12 * k), BitConverter.ToSingle(data, at + 12 * k + 4), BitConverter.ToSingle(data, at + 12 * k + 8));
			}
			AddFacet(v[0], v[1], v[2], v[3]);
		}
	}

	/// <summary>
	/// Reads "facet normal", then three "vertex" lines before "endfacet". The loop and
	/// solid lines carry nothing.
	/// </summary>
	private void ReadAscii(string path)
	{
		Vector3 normal = Vector3.Zero;
		List<Vector3> corners = new List<Vector3>();
		foreach (string line in File.ReadLines(path))
		{
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			switch (words[0].ToLowerInvariant())
			{
			case "facet":
				normal = ReadVector(words);
				corners.Clear();
				break;
			case "vertex":
				corners.Add(ReadVector(words));
				break;
			case "endfacet":
				AddFacet(normal, corners[0], corners[1], corners[2]);
				break;
			}
		}
	}

	private static Vector3 ReadVector(string[] words)
	{
		int first = words.Length - 3;
		return new Vector3(ParseFloat(words[first]), ParseFloat(words[first + 1]), ParseFloat(words[first + 2]));
	}

	private void AddFacet(Vector3 normal, Vector3 a, Vector3 b, Vector3 c)
	{
		if (normal == Vector3.Zero)
		{
			normal = Vector3.Cross(b - a, c - a);
			if (normal != Vector3.Zero)
			{
				normal.Normalize();
			}
		}
		normals.Add(normal);
		vertices.Add(a);
		vertices.Add(b);
		vertices.Add(c);
		Extend(a);
		Extend(b);
		Extend(c);
	}

	/// <summary>
	/// Draws the lit facets. Border view adds every facet's edges in black, EdgeLevel wide.
	/// </summary>
	public override void Add3DVectorsToGL(RenderSettings settings)
	{
		GL.PushMatrix();
		GL.Translate(offset);
		Color4 face = new Color4(color.R, color.G, color.B, color.A);
		GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, face);
		GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, face);
		// The viewer's lights are dim, so the part also glows a little in its own colour.
		GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Emission, new Color4(color.R / 765f, color.G / 765f, color.B / 765f, 1f));
		GL.Enable(EnableCap.PolygonOffsetFill);
		GL.PolygonOffset(1f, 1f);
		GL.Begin(PrimitiveType.Triangles);
		for (int i = 0; i < normals.Count; i++)
		{
			GL.Normal3(normals[i]);
			GL.Vertex3(vertices[3 * i]);
			GL.Vertex3(vertices[3 * i + 1]);
			GL.Vertex3(vertices[3 * i + 2]);
		}
		GL.End();
		GL.Disable(EnableCap.PolygonOffsetFill);
		GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Emission, new Color4(0f, 0f, 0f, 1f));
		if (settings.BorderView)
		{
			GL.Disable(EnableCap.Lighting);
			GL.LineWidth(settings.EdgeLevel);
			GL.Color3(Color.Black);
			GL.Begin(PrimitiveType.Lines);
			for (int i = 0; i < vertices.Count; i += 3)
			{
				GL.Vertex3(vertices[i]);
				GL.Vertex3(vertices[i + 1]);
				GL.Vertex3(vertices[i + 1]);
				GL.Vertex3(vertices[i + 2]);
				GL.Vertex3(vertices[i + 2]);
				GL.Vertex3(vertices[i]);
			}
			GL.End();
			GL.Enable(EnableCap.Lighting);
		}
		GL.PopMatrix();
	}

	public override void Dispose()
	{
		vertices.Clear();
		normals.Clear();
		base.Dispose();
	}
}
