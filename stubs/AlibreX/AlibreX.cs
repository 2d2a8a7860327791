// Stand-in for Alibre Design's automation interfaces (AlibreX), which cannot be had here. It holds
// only the members AiCreateBom.exe and AiExplosion3D.exe call, and it opens an
// assembly from a plain text description instead of an Alibre file. It only reads files: it never
// writes to an assembly, and Close never saves.
//
// Assembly description (the .AD_ASM file the programs are given): one occurrence a line, fields
// separated by '|':
//
//     name | design file | transform [| suppressed]
//
//   name         the occurrence name, e.g. "P100<1>".
//   design file  path relative to the description's folder (or absolute). The part number is the
//                name of the folder holding it. A file ending in .AD_ASM is a sub-assembly (another
//                description); any other file is a part holding its triangles as ASCII STL
//                ("facet normal nx ny nz" and "vertex x y z" lines).
//   transform    the occurrence's placement in its parent: 3 numbers (a translation) or 12 (the
//                rows of the 3x4 matrix [rotation | translation]).
//   suppressed   the word "suppressed" marks a suppressed occurrence.
//
// Blank lines and lines starting with '#' are skipped. Example:
//
//     P100<1> | P100/P100.AD_PRT | 0 0 0
//     P100<2> | P100/P100.AD_PRT | 100 0 0
//     P200<1> | P200/P200.AD_PRT | 0 1 0 0  -1 0 0 50  0 0 1 0 | suppressed
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AlibreX
{
    public interface IAutomationHook
    {
        object Root { get; }
    }

    public interface IADRoot
    {
        IADSessions Sessions { get; }
        IADSession OpenFileEx(string fileName, bool hidden);
    }

    public interface IADSessions : IEnumerable
    {
    }

    public interface IADOccurrences : IEnumerable
    {
    }

    public interface IADSession
    {
        string FilePath { get; }
        void Close(bool save);
    }

    public interface IADDesignSession : IADSession
    {
        void ExportSTL(string fileName, double tolerance, double angle, double length);
    }

    public interface IADAssemblySession : IADDesignSession
    {
        IADOccurrence RootOccurrence { get; }
    }

    public interface IADPartSession : IADDesignSession
    {
        IADConfiguration ActiveConfiguration { get; }
        void GetMeshDefinitionEx(IADConfiguration configuration, int quality, ref int numData, ref int vNum, ref int fNum);
        void GetMeshDataEx(IADConfiguration configuration, ref Array faceData, ref Array vertexData, ref Array normalData);
    }

    public interface IADConfiguration
    {
    }

    public interface IADOccurrence
    {
        string Name { get; }
        bool IsSuppressed { get; }
        IADDesignSession DesignSession { get; }
        IADOccurrences Occurrences { get; }
        IADTransformation LocalTransform { get; }
    }

    public interface IADTransformation
    {
        Array Array();
        IDecomposedTransformData Decompose();
    }

    public interface IDecomposedTransformData
    {
        double TranslateX { get; }
        double TranslateY { get; }
        double TranslateZ { get; }
    }

    /// <summary>
    /// The hook the running stand-in Alibre hands out (see Marshal.GetActiveObject). Its root keeps
    /// the sessions this process opened.
    /// </summary>
    public class AutomationHook : IAutomationHook
    {
        public object Root { get; } = new Root();
    }

    internal class Root : IADRoot
    {
        private readonly SessionList sessions = new SessionList();

        public IADSessions Sessions => sessions;

        public IADSession OpenFileEx(string fileName, bool hidden)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("The file was not found.", fileName);
            Session session = Session.Open(fileName);
            session.Owner = sessions;
            sessions.Add(session);
            return session;
        }
    }

    internal class SessionList : List<IADSession>, IADSessions
    {
    }

    internal class OccurrenceList : List<IADOccurrence>, IADOccurrences
    {
    }

    internal class Configuration : IADConfiguration
    {
    }

    internal abstract class Session : IADDesignSession
    {
        public SessionList Owner;

        public string FilePath { get; protected set; }

        /// <summary>An assembly session for an .AD_ASM description, else a part session.</summary>
        public static Session Open(string fileName)
        {
            string path = Path.GetFullPath(fileName);
            if (path.EndsWith(".AD_ASM", StringComparison.OrdinalIgnoreCase))
                return new AssemblySession(path);
            return new PartSession(path);
        }

        /// <summary>Leaves the session; nothing is saved, whatever save says.</summary>
        public void Close(bool save)
        {
            if (Owner != null)
                Owner.Remove(this);
        }

        public virtual void ExportSTL(string fileName, double tolerance, double angle, double length)
        {
            throw new NotSupportedException("The stand-in exports parts only.");
        }
    }

    internal class AssemblySession : Session, IADAssemblySession
    {
        public AssemblySession(string path)
        {
            FilePath = path;
            RootOccurrence = new Occurrence(Path.GetFileName(path), this, new Transformation(new double[] { 0, 0, 0 }), false, Read(path));
        }

        public IADOccurrence RootOccurrence { get; }

        private static OccurrenceList Read(string path)
        {
            OccurrenceList occurrences = new OccurrenceList();
            string folder = Path.GetDirectoryName(path);
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] fields = line.Split('|');
                if (fields.Length < 3)
                    throw new FormatException("Not an occurrence line: " + line);
                double[] numbers = fields[2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(text => double.Parse(text, CultureInfo.InvariantCulture)).ToArray();
                bool suppressed = fields.Length > 3 && fields[3].Trim().Equals("suppressed", StringComparison.OrdinalIgnoreCase);
                Session design = Open(Path.Combine(folder, fields[1].Trim()));
                occurrences.Add(new Occurrence(fields[0].Trim(), design, new Transformation(numbers), suppressed, design is AssemblySession assembly ? (OccurrenceList)assembly.RootOccurrence.Occurrences : new OccurrenceList()));
            }
            return occurrences;
        }
    }

    /// <summary>A part: the triangles of its ASCII STL file, one vertex per corner.</summary>
    internal class PartSession : Session, IADPartSession
    {
        private readonly List<double> corners = new List<double>();
        private readonly List<double> normals = new List<double>();

        public PartSession(string path)
        {
            FilePath = path;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string[] words = rawLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "vertex")
                    corners.AddRange(words.Skip(1).Select(text => double.Parse(text, CultureInfo.InvariantCulture)));
                else if (words.Length == 5 && words[0] == "facet" && words[1] == "normal")
                    normals.AddRange(words.Skip(2).Select(text => double.Parse(text, CultureInfo.InvariantCulture)));
            }
        }

        public IADConfiguration ActiveConfiguration { get; } = new Configuration();

        /// <summary>numData: corner indices (3 a triangle); vNum: vertex values; fNum: facet normal values.</summary>
        public void GetMeshDefinitionEx(IADConfiguration configuration, int quality, ref int numData, ref int vNum, ref int fNum)
        {
            numData = corners.Count / 3;
            vNum = corners.Count;
            fNum = normals.Count;
        }

        public void GetMeshDataEx(IADConfiguration configuration, ref Array faceData, ref Array vertexData, ref Array normalData)
        {
            faceData = Enumerable.Range(0, corners.Count / 3).ToArray();
            vertexData = corners.ToArray();
            normalData = normals.ToArray();
        }

        public override void ExportSTL(string fileName, double tolerance, double angle, double length)
        {
            StringBuilder text = new StringBuilder("solid part\n");
            for (int triangle = 0; triangle < corners.Count / 9; triangle++)
            {
                bool hasNormal = normals.Count >= triangle * 3 + 3;
                text.Append("facet normal " + (hasNormal ? Numbers(normals, triangle * 3, 3) : "0 0 0") + "\nouter loop\n");
                for (int corner = 0; corner < 3; corner++)
                    text.Append("vertex " + Numbers(corners, triangle * 9 + corner * 3, 3) + "\n");
                text.Append("endloop\nendfacet\n");
            }
            File.WriteAllText(fileName, text.Append("endsolid part\n").ToString());
        }

        private static string Numbers(List<double> values, int start, int count)
        {
            return string.Join(" ", values.Skip(start).Take(count).Select(value => value.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    internal class Occurrence : IADOccurrence
    {
        public Occurrence(string name, Session design, Transformation transform, bool suppressed, OccurrenceList children)
        {
            Name = name;
            DesignSession = design;
            LocalTransform = transform;
            IsSuppressed = suppressed;
            Occurrences = children;
        }

        public string Name { get; }
        public bool IsSuppressed { get; }
        public IADDesignSession DesignSession { get; }
        public IADOccurrences Occurrences { get; }
        public IADTransformation LocalTransform { get; }
    }

    /// <summary>A placement; Array() gives the 4x4 matrix column by column (translation in 12-14).</summary>
    internal class Transformation : IADTransformation, IDecomposedTransformData
    {
        private readonly double[] rows;

        public Transformation(double[] numbers)
        {
            if (numbers.Length == 3)
                rows = new double[] { 1, 0, 0, numbers[0], 0, 1, 0, numbers[1], 0, 0, 1, numbers[2] };
            else if (numbers.Length == 12)
                rows = numbers;
            else
                throw new FormatException("A transform has 3 or 12 numbers.");
        }

        public Array Array()
        {
            double[] columns = new double[16];
            for (int row = 0; row < 3; row++)
                for (int column = 0; column < 4; column++)
                    columns[column * 4 + row] = rows[row * 4 + column];
            columns[15] = 1;
            return columns;
        }

        public IDecomposedTransformData Decompose() => this;

        public double TranslateX => rows[3];
        public double TranslateY => rows[7];
        public double TranslateZ => rows[11];
    }
}
