using OpenTK;
using OpenTK.Graphics.OpenGL;
using SurferBuddy.PreviewControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace SurferBuddy.ActionObjects;

/// <summary>
/// The points of a PCD point cloud (ASCII or binary data), in their own colour where the file has
/// an rgb field, else in white.
/// </summary>
public class PointCloudActionObject : ActionObject
{
	public List<Vector3> points = new List<Vector3>();

	public List<Color> colors = new List<Color>();

	/// <summary>
	/// The header is text up to the DATA line: FIELDS names the values of a point, SIZE, TYPE and
	/// COUNT give each one's bytes, kind (F, I or U) and repeats, POINTS their number. Points
	/// whose x is NaN (a gap in an organised cloud) are skipped.
	/// </summary>
	public override void LoadFile(string path)
	{
		byte[] data = File.ReadAllBytes(path);
		Dictionary<string, string[]> header = new Dictionary<string, string[]>();
		int at = 0;
		while (!header.ContainsKey("DATA"))
		{
			int end = Array.IndexOf(data, (byte)'\n', at);
			end = end < 0 ? data.Length : end;
			string line = Encoding.ASCII.GetString(data, at, end - at).Trim();
			at = end + 1;
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0 && !line.StartsWith("#"))
			{
				header[words[0].ToUpperInvariant()] = words;
			}
		}
		string[] fields = header["FIELDS"];
		int count = (int)ParseFloat(header["POINTS"][1]);
		// Where each field starts, counted in values (ASCII) and in bytes (binary).
		int values = 0;
		int bytes = 0;
		int[] firstValue = new int[fields.Length];
		int[] firstByte = new int[fields.Length];
		for (int f = 1; f < fields.Length; f++)
		{
			firstValue[f] = values;
			firstByte[f] = bytes;
			int repeat = header.ContainsKey("COUNT") ? (int)ParseFloat(header["COUNT"][f]) : 1;
			values += repeat;
			bytes += repeat * (int)ParseFloat(header["SIZE"][f]);
		}
		int x = Array.IndexOf(fields, "x");
		int y = Array.IndexOf(fields, "y");
		int z = Array.IndexOf(fields, "z");
		int rgb = Math.Max(Array.IndexOf(fields, "rgb"), Array.IndexOf(fields, "rgba"));
		string[] types = header["TYPE"];
		string kind = header["DATA"].Length > 1 ? header["DATA"][1].ToLowerInvariant() : "";
		if (kind == "ascii")
		{
			string[] lines = Encoding.ASCII.GetString(data, at, data.Length - at).Split('\n');
			for (int i = 0; i < count; i++)
			{
				string[] words = lines[i].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				Vector3 point = new Vector3(Value(words[firstValue[x]]), Value(words[firstValue[y]]), Value(words[firstValue[z]]));
				// A packed colour written as a float is read back to its bits.
				uint packed = rgb < 1 ? 0xFFFFFFu : types[rgb] == "F" ? BitConverter.ToUInt32(BitConverter.GetBytes(ParseFloat(words[firstValue[rgb]])), 0) : (uint)ParseFloat(words[firstValue[rgb]]);
				AddPoint(point, packed);
			}
		}
		else if (kind == "binary")
		{
			foreach (int f in new int[] { x, y, z })
			{
				if (types[f] != "F" || header["SIZE"][f] != "4")
				{
					throw new InvalidDataException("binary x, y and z must be 4-byte floats");
				}
			}
			for (int i = 0; i < count; i++)
			{
				int record = at + i * bytes;
				Vector3 point = new Vector3(BitConverter.ToSingle(data, record + firstByte[x]), BitConverter.ToSingle(data, record + firstByte[y]), BitConverter.ToSingle(data, record + firstByte[z]));
				AddPoint(point, rgb < 1 ? 0xFFFFFFu : BitConverter.ToUInt32(data, record + firstByte[rgb]));
			}
		}
		else
		{
			throw new InvalidDataException("DATA '" + kind + "' is not ascii or binary");
		}
	}

	/// <summary>
	/// PCD writes a missing coordinate as "nan".
	/// </summary>
	private static float Value(string word)
	{
		return word.Equals("nan", StringComparison.OrdinalIgnoreCase) ? float.NaN : ParseFloat(word);
	}

	private void AddPoint(Vector3 point, uint packed)
	{
		if (float.IsNaN(point.X))
		{
			return;
		}
		points.Add(point);
		colors.Add(Color.FromArgb((int)((packed >> 16) & 0xFF), (int)((packed >> 8) & 0xFF), (int)(packed & 0xFF)));
		Extend(point);
	}

	public override void Add3DVectorsToGL(RenderSettings settings)
	{
		GL.PushMatrix();
		GL.Translate(offset);
		GL.Disable(EnableCap.Lighting);
		GL.PointSize(2f);
		GL.Begin(PrimitiveType.Points);
		for (int i = 0; i < points.Count; i++)
		{
			GL.Color3(colors[i]);
			GL.Vertex3(points[i]);
		}
		GL.End();
		GL.Enable(EnableCap.Lighting);
		GL.PopMatrix();
	}

	public override void Dispose()
	{
		points.Clear();
		colors.Clear();
		base.Dispose();
	}
}
