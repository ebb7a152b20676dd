using System;
using System.Runtime.Serialization;
using SyveFen.Chartingg;
using SD = System.Drawing;
using Point = System.Drawing.Point;

namespace SyveFen.DrawingObjects
{
    /// <summary>Chart marker drawn as an upward triangle; placed, moved and saved like a Diamond.</summary>
    [DataContract]
    public class Triangle : Diamond
    {
        public Triangle(ChartCore chartbox) : base(chartbox) { }

        public override void Draw(SD::Graphics g)
        {
            if (IsUnderCursor)
                return;
            int centrY = Coordinates.GetRowY(Convert.ToInt32(Price), false);
            int centrX = Coordinates.FindColumnAt(FirstPos, false);
            if (centrY > ОбластьОтрисовкиКластеров.Height || centrY < 0 || centrX > ПравыйНижнийУгол.X || centrX < 0)
                return;
            _rectangle = new SD.Rectangle(centrX - _size, centrY - _size, _size * 2, _size * 2);
            var brush = new SD.SolidBrush(_color);
            g.FillPolygon(brush, new[] { new Point(centrX, centrY - _size), new Point(centrX + _size, centrY + _size), new Point(centrX - _size, centrY + _size) });
            if (Selected)
                g.DrawRectangle(new SD.Pen(brush), _rectangle);
        }

        public override void Reset()
        {
            var s = new Triangle(ChartCore);
            Color = s.Color;
            Sizee = s.Sizee;
            ApplyDefault(s);
        }

        public override string ToString() => Properties.Resources.Triangle;
    }
}
