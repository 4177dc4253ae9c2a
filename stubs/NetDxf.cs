// Replacement for the outside DXF library (netDxf), which no package registry serves here.
// Save writes a real ASCII DXF (version R12) that DXF readers open: LINE and TEXT entities on layer 0,
// each with its colour index, and a text's height and middle-centre alignment.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using netDxf.Entities;

namespace netDxf
{
    public struct Vector2
    {
        public double X, Y;

        public Vector2(double x, double y) { X = x; Y = y; }
    }

    /// <summary>
    /// A colour of the AutoCAD Color Index: the nearest of its standard colours 1 to 9.
    /// Black and white share index 7, which a reader draws against its background.
    /// </summary>
    public class AciColor
    {
        private static readonly short[] indexes = { 1, 2, 3, 4, 5, 6, 7, 7, 8, 9 };
        private static readonly float[,] colours =
        {
            { 1, 0, 0 }, { 1, 1, 0 }, { 0, 1, 0 }, { 0, 1, 1 }, { 0, 0, 1 }, { 1, 0, 1 },
            { 1, 1, 1 }, { 0, 0, 0 }, { 0.5f, 0.5f, 0.5f }, { 0.75f, 0.75f, 0.75f }
        };

        public short Index { get; }

        public AciColor(float r, float g, float b)
        {
            float best = float.MaxValue;
            for (int i = 0; i < indexes.Length; i++)
            {
                float dr = r - colours[i, 0], dg = g - colours[i, 1], db = b - colours[i, 2];
                float distance = dr * dr + dg * dg + db * db;
                if (distance < best)
                {
                    best = distance;
                    Index = indexes[i];
                }
            }
        }
    }

    public class DxfDocument
    {
        private readonly List<EntityObject> entities = new List<EntityObject>();

        public void AddEntity(EntityObject entity) { entities.Add(entity); }

        public bool Save(string file)
        {
            using (StreamWriter writer = new StreamWriter(file))
            {
                DxfWriter dxf = new DxfWriter(writer);
                dxf.Write(0, "SECTION").Write(2, "HEADER").Write(9, "$ACADVER").Write(1, "AC1009").Write(0, "ENDSEC");
                dxf.Write(0, "SECTION").Write(2, "ENTITIES");
                foreach (EntityObject entity in entities)
                {
                    entity.Write(dxf);
                }
                dxf.Write(0, "ENDSEC").Write(0, "EOF");
            }
            return true;
        }
    }

    /// <summary>
    /// Writes group code and value pairs, one a line, numbers in invariant form.
    /// </summary>
    internal class DxfWriter
    {
        private readonly TextWriter writer;

        public DxfWriter(TextWriter writer) { this.writer = writer; }

        public DxfWriter Write(int code, object value)
        {
            writer.Write(code.ToString(CultureInfo.InvariantCulture) + "\n");
            writer.Write(string.Format(CultureInfo.InvariantCulture, "{0}", value) + "\n");
            return this;
        }

        public DxfWriter WritePoint(int code, Vector2 point) => Write(code, point.X).Write(code + 10, point.Y).Write(code + 20, 0.0);
    }
}

namespace netDxf.Entities
{
    public enum TextAlignment
    {
        MiddleCenter
    }

    public abstract class EntityObject
    {
        public AciColor Color { get; set; } = new AciColor(1, 1, 1);

        internal abstract void Write(DxfWriter dxf);

        private protected DxfWriter WriteStart(DxfWriter dxf, string type) => dxf.Write(0, type).Write(8, "0").Write(62, Color.Index);
    }

    public class Line : EntityObject
    {
        public Vector2 StartPoint { get; set; }
        public Vector2 EndPoint { get; set; }

        public Line(Vector2 startPoint, Vector2 endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        internal override void Write(DxfWriter dxf)
        {
            WriteStart(dxf, "LINE").WritePoint(10, StartPoint).WritePoint(11, EndPoint);
        }
    }

    public class Text : EntityObject
    {
        public string Value { get; set; }
        public Vector2 Position { get; set; }
        public double Height { get; set; }
        public TextAlignment Alignment { get; set; }

        public Text(string text, Vector2 position, double height)
        {
            Value = text;
            Position = position;
            Height = height;
        }

        internal override void Write(DxfWriter dxf)
        {
            // Middle centre: horizontal 1 (centre), vertical 2 (middle), placed at the second alignment point.
            WriteStart(dxf, "TEXT").WritePoint(10, Position).Write(40, Height).Write(1, Value)
                .Write(72, 1).WritePoint(11, Position).Write(73, 2);
        }
    }
}
