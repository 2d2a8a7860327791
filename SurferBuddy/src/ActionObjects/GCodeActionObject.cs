using OpenTK;
using System.Drawing;
using System.IO;

namespace SurferBuddy.ActionObjects;

/// <summary>
/// The tool path of a G-code file: G0 moves (travel) in grey, G1 moves (cut or print) in orange,
/// in machine coordinates, which are already bed coordinates.
/// </summary>
public class GCodeActionObject : ActionObject
{
	public Segment travel = new Segment { color = Color.Gray };

	public Segment cut = new Segment { color = Color.Orange };

	/// <summary>
	/// G0 and G1 stay in force until another one, so a line of only X, Y or Z moves the same way.
	/// G90 and G91 switch between absolute and relative coordinates, and G92 sets the position
	/// without a move. Comments after ';' and in parentheses are skipped, as are all other words.
	/// </summary>
	public override void LoadFile(string path)
	{
		segments.Add(travel);
		segments.Add(cut);
		Vector3 position = Vector3.Zero;
		int motion = -1;
		bool relative = false;
		foreach (string raw in File.ReadLines(path))
		{
			Vector3 target = position;
			bool moved = false;
			bool setPosition = false;
			int i = 0;
			string line = raw.ToUpperInvariant();
			while (i < line.Length)
			{
				char letter = line[i++];
				if (letter == ';')
				{
					break;
				}
				if (letter == '(')
				{
					int close = line.IndexOf(')', i);
					i = close < 0 ? line.Length : close + 1;
					continue;
				}
				if (letter < 'A' || letter > 'Z')
				{
					continue;
				}
				while (i < line.Length && line[i] == ' ')
				{
					i++;
				}
				int start = i;
				while (i < line.Length && (char.IsDigit(line[i]) || line[i] == '.' || line[i] == '-' || line[i] == '+'))
				{
					i++;
				}
				string number = line.Substring(start, i - start);
				switch (letter)
				{
				case 'G':
					float g = ParseFloat(number);
					if (g == 0f || g == 1f)
					{
						motion = (int)g;
					}
					else if (g == 90f)
					{
						relative = false;
					}
					else if (g == 91f)
					{
						relative = true;
					}
					else if (g == 92f)
					{
						setPosition = true;
					}
					break;
				case 'X':
					target.X = ParseFloat(number) + (relative && !setPosition ? position.X : 0f);
					moved = true;
					break;
				case 'Y':
					target.Y = ParseFloat(number) + (relative && !setPosition ? position.Y : 0f);
					moved = true;
					break;
				case 'Z':
					target.Z = ParseFloat(number) + (relative && !setPosition ? position.Z : 0f);
					moved = true;
					break;
				}
			}
			if (moved && !setPosition && motion >= 0)
			{
				AddLine(motion == 0 ? travel : cut, position, target);
			}
			position = target;
		}
	}
}
