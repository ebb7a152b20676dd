/*
 * Carries a DOM layout: its size, the shared trading settings, the designer canvas settings and
 * the list of columns. The KnownType attributes name the concrete column types and the GDI+
 * FontStyle and GraphicsUnit enums. This lets a data contract serializer write and read Columns,
 * whose elements are declared only as IColumn. The class has no logic of its own: each property
 * reads or writes its backing field.
 */
namespace SyveFen.TradingModule.Controls
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using SyveFen.Layouts;
    using SyveFen.TradingModule.Columns;

    [KnownType(typeof(Queue))]
    [KnownType(typeof(NotesColumn))]
    [KnownType(typeof(Limits))]
    [KnownType(typeof(PriceColumn))]
    [KnownType(typeof(IColumn))]
    [KnownType(typeof(BothOrders))]
    [KnownType(typeof(System.Drawing.GraphicsUnit))]
    [KnownType(typeof(DomChanges))]
    [KnownType(typeof(BaseColumn))]
    [KnownType(typeof(System.Drawing.FontStyle))]
    [KnownType(typeof(BuySellColumn))]
    [KnownType(typeof(Orders))]
    [KnownType(typeof(HistogramColumn))]
    [KnownType(typeof(InformationalColumn))]
    public class DomTemplate
    {
        private double _height;
        private double _width;
        private double _realHeight;
        private TradingSettings _commonSettings;
        /// <summary>
        /// Created on construction, unlike the other members, which start at zero or null.
        /// </summary>
        public DesigningCanvasSettings Canvas = new DesigningCanvasSettings();

        /// <summary>
        /// No list is created here; Columns stays null until a caller assigns one.
        /// </summary>
        private List<IColumn> _columns;

        /// <summary>
        /// Stored apart from Height; neither value is derived from the other in this class.
        /// </summary>
        public double RealHeight
        {
            get { return _realHeight; }
            set { _realHeight = value; }
        }

        public double Width
        {
            get
            {
                return _width;
            }

            set
            {
                _width = value;
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }

            set
            {
                _height = value;
            }
        }

        public TradingSettings CommonSettings
        {
            get
            {
                return _commonSettings;
            }

            set
            {
                _commonSettings = value;
            }
        }

        public List<IColumn> Columns
        {
            get
            {
                return _columns;
            }

            set
            {
                _columns = value;
            }
        }

        public DomTemplate()
        {
        }
    }
}
