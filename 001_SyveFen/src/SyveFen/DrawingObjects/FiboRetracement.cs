/*
 * Draws a chart tool made of two anchor points (bar position plus price), a diagonal anchor line
 * between them, and up to twelve horizontal level lines, each at SecondPrice + (FirstPrice -
 * SecondPrice) * percentage / 100, and handles the mouse work to place, select, drag and copy it.
 * Draw turns the anchors into pixel coordinates, clips them, and stores them with the line's slope
 * and the handle rectangles in fields. GetMouseOverObject then hit-tests against those stored
 * values, so hit-testing always reflects the last painted frame. Placing takes a left click while
 * IsUnderCursor, then mouse moves that track the second anchor until the next left click. Settings
 * are data-contract members, saved and loaded as JSON defaults, and copied between instances
 * through ApplySettings.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using System.ComponentModel;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using ChartWindows;

namespace SyveFen.DrawingObjects
{
    /// <summary>
    /// Members marked DataMember take part in serialization, so the per-level private fields travel
    /// through their public properties and not directly.
    /// </summary>
    [DataContract]
    internal class FiboRetracement : DrawingObject
    {
        #region Fields
        /// <summary>
        /// Names the part of the drawing under the mouse. FirstRect and SecondRect are the two
        /// anchor handles, Line is the anchor line (its midpoint handle included), and NONE means
        /// no hit. GetMouseOverObject returns it, and _pressedElement holds it for the length of a
        /// drag.
        /// </summary>
        public enum Selection
        {
            FirstRect,
            SecondRect,
            NONE,
            Line,
        }

        /// <summary>
        /// Colour of the anchor line and of the selection handles: grey at alpha 128, so half
        /// transparent.
        /// </summary>
        private Color _color = System.Drawing.Color.FromArgb(128, 128, 128, 128);

        /// <summary>
        /// Left at its default enum value, DashStyle.Solid, until set through Style.
        /// </summary>
        private DashStyle _style ;

        private int _width = 1;

        /// <summary>
        /// Chooses where DrawLine places each level's label. DoNotShow suppresses every label,
        /// whatever the per-level flags say.
        /// </summary>
        public enum TextLocation
        {
            InsideLeft,
            InsideRight,
            ExtremeLeft,
            ExtremeRight,
            DoNotShow,
        }

        private TextLocation _textLocation;

        /// <summary>
        /// When true, DrawLine starts every level line at x = 0 instead of at the leftmost anchor.
        /// </summary>
        private bool _extendLinesLeft;
        /// <summary>
        /// When true, every level line runs to ПравыйНижнийУгол.X instead of stopping at the
        /// rightmost anchor. It also keeps levels drawn when both anchors are left of x = 0.
        /// </summary>
        private bool _extendLinesRight;
        private bool _showText;

        /// <summary>
        /// Per-level dash styles. Each starts as DashStyle.Solid because the field is left at its
        /// default.
        /// </summary>
        private DashStyle _style1;
        private DashStyle _style2;
        private DashStyle _style3;
        private DashStyle _style4;
        private DashStyle _style5;
        private DashStyle _style6;
        private DashStyle _style7;
        private DashStyle _style8;
        private DashStyle _style9;
        private DashStyle _style10;
        private DashStyle _style11;
        private DashStyle _style12;

        /// <summary>
        /// These flags, like _showText for level 1, go to DrawLine as its hidetext argument, so
        /// true suppresses that level's label. The property grid labels them "HideText".
        /// </summary>
        private bool _showText2;
        private bool _showText3;
        private bool _showText4;

        private bool _showText5;
        private bool _showText6;
        private bool _showText7;
        private bool _showText8;
        private bool _showText9;
        private bool _showText10;
        private bool _showText11;
        private bool _showText12;

        [DataMember]
        [LocalizedCategory(typeof(Resources), "_Main")]
        [LocalizedDisplayName(typeof(Resources), "ExtendLinesLeft")]
        public bool ExtendLinesLeft
        {
            get { return _extendLinesLeft; }
            set { _extendLinesLeft = value; }
        }
        [DataMember]
        [LocalizedCategory(typeof(Resources), "_Main")]
        [LocalizedDisplayName(typeof(Resources), "ExtendLinesRight")]
        public bool ExtendLinesRight
        {
            get { return _extendLinesRight; }
            set { _extendLinesRight = value; }
        }
        [DataMember]
        [LocalizedCategory(typeof(Resources), "_Main")]
        [LocalizedDisplayName(typeof(Resources), "TextLocation")]
        public TextLocation Textlocation
        {
            get { return _textLocation; }
            set { _textLocation = value; }
        }
        /// <summary>
        /// The property exposes a WPF media colour but stores a System.Drawing colour, converting
        /// both ways through ColorHelper, because GDI+ drawing uses the stored form.
        /// </summary>
        [DataMember]
        [LocalizedCategory(typeof(Resources), "Anchorline")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color
        {
            get { return ColorHelper.To(_color); }
            set { _color = ColorHelper.To(value); }
        }

        [DataMember]
        [LocalizedCategory(typeof(Resources), "Anchorline")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width
        {
            get { return _width; }
            set
            {
                // Widths below 1 are raised to 1: 0 or -3 both store 1, so a pen is never built
                // with zero or negative width.
                _width = Math.Max(value, 1);
            }
        }

        [DataMember]
        [LocalizedCategory(typeof(Resources), "Anchorline")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style
        {
            get { return _style; }
            set
            {

                // DashStyle.Custom is swapped for Solid, so only the predefined dash styles are
                // ever stored and used for pens. Every level style setter does the same.
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style = value;
            }
        }

        [DataMember]
        [Category("Level 1")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color1
        {
            get { return ColorHelper.To(_color1); }
            set { _color1 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 1")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width1
        {
            get { return _width1; }
            set
            {
                _width1 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 1")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style1
        {
            get { return _style1; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style1 = value;
            }
        }
        /// <summary>
        /// The level's position along the anchor span: 0 lands on SecondPrice, 100 on FirstPrice,
        /// and values above 100 (level 2 defaults to 200) extend past FirstPrice.
        /// </summary>
        [DataMember]
        [Category("Level 1")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage1
        {
            get { return _percentage1; }
            set { _percentage1 = value; }
        }
        [DataMember]
        [Category("Level 1")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show1
        {
            get { return _show1; }
            set { _show1 = value; }
        }
        /// <summary>
        /// Level 1 label flag. It goes to DrawLine as hidetext, so true hides the label.
        /// </summary>
        [DataMember]
        [Category("Level 1")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText
        {
            get { return _showText; }
            set { _showText = value; }
        }





        [DataMember]
        [Category("Level 2")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color2
        {
            get { return ColorHelper.To(_color2); }
            set { _color2 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 2")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width2
        {
            get { return _width2; }
            set
            {
                _width2 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 2")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style2
        {
            get { return _style2; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style2 = value;
            }
        }
        [DataMember]
        [Category("Level 2")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage2
        {
            get { return _percentage2; }
            set { _percentage2 = value; }
        }
        [DataMember]
        [Category("Level 2")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show2
        {
            get { return _show2; }
            set { _show2 = value; }
        }
        [DataMember]
        [Category("Level 2")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText2
        {
            get { return _showText2; }
            set { _showText2 = value; }
        }




        [DataMember]
        [Category("Level 3")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color3
        {
            get { return ColorHelper.To(_color3); }
            set { _color3 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 3")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width3
        {
            get { return _width3; }
            set
            {
                _width3 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 3")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style3
        {
            get { return _style3; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style3 = value;
            }
        }
        [DataMember]
        [Category("Level 3")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage3
        {
            get { return _percentage3; }
            set { _percentage3 = value; }
        }
        [DataMember]
        [Category("Level 3")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show3
        {
            get { return _show3; }
            set { _show3 = value; }
        }
        [DataMember]
        [Category("Level 3")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText3
        {
            get { return _showText3; }
            set { _showText3 = value; }
        }




        [DataMember]
        [Category("Level 4")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color4
        {
            get { return ColorHelper.To(_color4); }
            set { _color4 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 4")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width4
        {
            get { return _width4; }
            set
            {
                _width4 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 4")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style4
        {
            get { return _style4; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style4 = value;
            }
        }
        [DataMember]
        [Category("Level 4")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage4
        {
            get { return _percentage4; }
            set { _percentage4 = value; }
        }
        [DataMember]
        [Category("Level 4")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show4
        {
            get { return _show4; }
            // The setter also writes the static DefaulShow4, so the value last set on any instance
            // is what every instance sees through that field.
            set { _show4 = DefaulShow4 = value; }
        }
        [DataMember]
        [Category("Level 4")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText4
        {
            get { return _showText4; }
            set { _showText4 = value; }
        }


        [DataMember]
        [Category("Level 5")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color5
        {
            get { return ColorHelper.To(_color5); }
            set { _color5 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 5")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width5
        {
            get { return _width5; }
            set
            {
                _width5 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 5")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style5
        {
            get { return _style5; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style5 = value;
            }
        }

        [DataMember]
        [Category("Level 5")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage5
        {
            get { return _percentage5; }
            set { _percentage5 = value; }
        }
        [DataMember]
        [Category("Level 5")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show5
        {
            get { return _show5; }
            set { _show5 = value; }
        }
        [DataMember]
        [Category("Level 5")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText5
        {
            get { return _showText5; }
            set { _showText5 = value; }
        }





        [DataMember]
        [Category("Level 6")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color6
        {
            get { return ColorHelper.To(_color6); }
            set { _color6 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 6")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width6
        {
            get { return _width6; }
            set
            {
                _width6 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 6")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style6
        {
            get { return _style6; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style6 = value;
            }
        }
        [DataMember]
        [Category("Level 6")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage6
        {
            get { return _percentage6; }
            // Besides the instance field, it writes the static DefaulPercentage6, which all
            // instances share.
            set { _percentage6 = DefaulPercentage6 = value; }
        }
        [DataMember]
        [Category("Level 6")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show6
        {
            get { return _show6; }
            // Writes the static DefaulShow6 as well, which all instances share.
            set { _show6 = DefaulShow6 = value; }
        }
        [DataMember]
        [Category("Level 6")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText6
        {
            get { return _showText6; }
            set { _showText6 = value; }
        }






        [DataMember]
        [Category("Level 7")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color7
        {
            get { return ColorHelper.To(_color7); }
            set { _color7 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 7")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width7
        {
            get { return _width7; }
            set
            {
                _width7 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 7")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style7
        {
            get { return _style7; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style7 = value;
            }
        }
        [DataMember]
        [Category("Level 7")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage7
        {
            get { return _percentage7; }
            set { _percentage7 = value; }
        }
        [DataMember]
        [Category("Level 7")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show7
        {
            get { return _show7; }
            set { _show7 = value; }
        }
        [DataMember]
        [Category("Level 7")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText7
        {
            get { return _showText7; }
            set { _showText7 = value; }
        }







        [DataMember]
        [Category("Level 8")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color8
        {
            get { return ColorHelper.To(_color8); }
            set { _color8 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 8")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width8
        {
            get { return _width8; }
            set
            {
                _width8 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 8")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style8
        {
            get { return _style8; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style8 = value;
            }
        }
        [DataMember]
        [Category("Level 8")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage8
        {
            get { return _percentage8; }
            set { _percentage8 = value; }
        }
        [DataMember]
        [Category("Level 8")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show8
        {
            get { return _show8; }
            set { _show8 = value; }
        }
        [DataMember]
        [Category("Level 8")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText8
        {
            get { return _showText8; }
            set { _showText8 = value; }
        }





        [DataMember]
        [Category("Level 9")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color9
        {
            get { return ColorHelper.To(_color9); }
            set { _color9 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 9")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width9
        {
            get { return _width9; }
            set
            {
                _width9 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 9")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style9
        {
            get { return _style9; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style9 = value;
            }
        }
        [DataMember]
        [Category("Level 9")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage9
        {
            get { return _percentage9; }
            set { _percentage9 = value; }
        }
        [DataMember]
        [Category("Level 9")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show9
        {
            get { return _show9; }
            set { _show9 = value; }
        }
        [DataMember]
        [Category("Level 9")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText9
        {
            get { return _showText9; }
            set { _showText9 = value; }
        }





        [DataMember]
        [Category("Level 10")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color10
        {
            get { return ColorHelper.To(_color10); }
            set { _color10 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 10")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width10
        {
            get { return _width10; }
            set
            {
                _width10 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 10")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style10
        {
            get { return _style10; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style10 = value;
            }
        }
        [DataMember]
        [Category("Level 10")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage10
        {
            get { return _percentage10; }
            set { _percentage10 = value; }
        }
        [DataMember]
        [Category("Level 10")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show10
        {
            get { return _show10; }
            set { _show10 = value; }
        }
        [DataMember]
        [Category("Level 10")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText10
        {
            get { return _showText10; }
            set { _showText10 = value; }
        }






        [DataMember]
        [Category("Level 11")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color11
        {
            get { return ColorHelper.To(_color11); }
            set { _color11 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 11")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width11
        {
            get { return _width11; }
            set
            {
                _width11 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 11")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style11
        {
            get { return _style11; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style11 = value;
            }
        }
        [DataMember]
        [Category("Level 11")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage11
        {
            get { return _percentage11; }
            set { _percentage11 = value; }
        }
        [DataMember]
        [Category("Level 11")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show11
        {
            get { return _show11; }
            set { _show11 = value; }
        }
        [DataMember]
        [Category("Level 11")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText11
        {
            get { return _showText11; }
            set { _showText11 = value; }
        }






        [DataMember]
        [Category("Level 12")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color12
        {
            get { return ColorHelper.To(_color12); }
            set { _color12 = ColorHelper.To(value); }
        }
        [DataMember]
        [Category("Level 12")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width12
        {
            get { return _width12; }
            set
            {
                _width12 = Math.Max(value, 1);
            }
        }
        [DataMember]
        [Category("Level 12")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style12
        {
            get { return _style12; }
            set
            {
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style12 = value;
            }
        }
        [DataMember]
        [Category("Level 12")]
        [LocalizedDisplayName(typeof(Resources), "Percentage")]
        public double Percentage12
        {
            get { return _percentage12; }
            set { _percentage12 = value; }
        }
        [DataMember]
        [Category("Level 12")]
        [LocalizedDisplayName(typeof(Resources), "Show")]
        public bool Show12
        {
            get { return _show12; }
            set { _show12 = value; }
        }
        [DataMember]
        [Category("Level 12")]
        [LocalizedDisplayName(typeof(Resources), "HideText")]
        public bool ShowText12
        {
            get { return _showText12; }
            set { _showText12 = value; }
        }

        /// <summary>
        /// Static fields are shared by every instance. The Show4, Percentage6 and Show6 setters
        /// overwrite them.
        /// </summary>
        [DataMember]
        public static bool DefaulShow4 = true;
        [DataMember]
        public static double DefaulPercentage6 = 61.8;
        public static bool DefaulShow6 = true;
        /// <summary>
        /// Bar positions of the two anchors, -1 before placement. Recalculate rebuilds them from
        /// _firstTime and _secondTime, so the times are what keeps an anchor fixed to its bar.
        /// </summary>
        [DataMember]
        public int FirstPos = -1;
        [DataMember]
        public int SecondPos = -1;
        /// <summary>
        /// Prices of the two anchors. DrawLine interpolates every level between them, and
        /// Recalculate rescales both when the chart scale changes.
        /// </summary>
        [DataMember]
        public double FirstPrice;
        [DataMember]
        public double SecondPrice;
        /// <summary>
        /// True from the placing click until the next left click. While it is set, every mouse move
        /// moves the second anchor and the move is consumed.
        /// </summary>
        [DataMember]
        private bool _autoSetSecondPos;

        /// <summary>
        /// The element grabbed at mouse-down, NONE when nothing is being dragged. ProcessMouseUp
        /// always clears it.
        /// </summary>
        [DataMember]
        public Selection _pressedElement = Selection.NONE;

        /// <summary>
        /// Slope and intercept of the anchor line in pixels (y = _k * x + _b). Draw computes them,
        /// and the clipping in Draw and the line hit-test use them.
        /// </summary>
        private double _k;
        private double _b;

        /// <summary>
        /// Pixel coordinates of the anchors. Clipping in Draw overwrites them, so later hit-tests
        /// see the clipped end points.
        /// </summary>
        int _y;
        int _y1;

        int _x;
        int _x1;

        /// <summary>
        /// Visible bounds used for clipping and hit-testing: x up to ПравыйНижнийУгол.X, and y
        /// between _minY and _maxY, either the whole chart area or the owning panel's rectangle.
        /// </summary>
        int _maxX;
        int _maxY;

        int _minY;

        /// <summary>
        /// Time of the first anchor, kept so Recalculate can find its bar position again after the
        /// bars are rebuilt.
        /// </summary>
        [DataMember]
        public DateTime _firstTime;

        [DataMember]
        public DateTime _secondTime;

        /// <summary>
        /// Handle size. Handles are placed at the anchor minus 4 pixels, so the 8x8 square is
        /// centred on the anchor.
        /// </summary>
        private static Size _sizerect = new Size(8, 8);

        /// <summary>
        /// Handle rectangles from the last Draw while selected. An off-screen handle gets an empty
        /// rectangle.
        /// </summary>
        private Rectangle _rect1, _rect2;

        /// <summary>
        /// Price and bar under the mouse at the previous step of a line drag. They are refreshed on
        /// each move, so each move shifts the anchors only by the change since the last one.
        /// </summary>
        private double _pressedPrice;
        private int _pressedBar;
        /// <summary>
        /// The mouse-down event. ProcessMouseUp compares it with the release point to tell a click
        /// from a drag.
        /// </summary>
        private MouseEventArgs pressedPosition;

        // Level 1

        private Color _color1 = System.Drawing.Color.DodgerBlue;
        /// <summary>
        /// Level 1 defaults to 100%, which lands on FirstPrice, and is drawn 2 pixels wide.
        /// </summary>
        private int _width1 = 2;
        private double _percentage1 = 100;
        private bool _show1 = true;

        // Level 2

        private Color _color2 = System.Drawing.Color.DodgerBlue;
        private int _width2 = 1;
        private double _percentage2 = 200;
        private bool _show2 = true;

        // Level 3

        private Color _color3 = System.Drawing.Color.FromArgb(128, 128, 128, 128);
        private int _width3 = 1;
        private double _percentage3 = 23.6;
        private bool _show3 = true;

        // Level 4

        private Color _color4 = System.Drawing.Color.FromArgb(128, 128, 128, 128);

        private int _width4 = 1;
        private double _percentage4 = 38.2;
        private bool _show4 = true;

        // Level 5

        private Color _color5 = System.Drawing.Color.DodgerBlue;
        private int _width5 = 2;
        private double _percentage5 = 50;
        private bool _show5 = true;

        // Level 6

        private Color _color6 = System.Drawing.Color.FromArgb(128, 128, 128, 128);
        private int _width6 = 1;
        private double _percentage6 = 61.8;
        private bool _show6 = true;

        // Level 7

        private Color _color7 = System.Drawing.Color.FromArgb(128, 128, 128, 128);
        private int _width7 = 1;
        private double _percentage7 = 76.4;
        private bool _show7 = true;

        // Level 8
        private Color _color8 = System.Drawing.Color.DodgerBlue;
        private int _width8 = 2;
        /// <summary>
        /// Level 8 is shown by default with percentage 0, so it draws at SecondPrice.
        /// </summary>
        private double _percentage8;
        private bool _show8 = true;

        // Level 9
        private Color _color9 = System.Drawing.Color.DodgerBlue;
        private int _width9 = 2;
        private double _percentage9;
        /// <summary>
        /// Levels 9 to 12 start hidden with percentage 0, and stay blank until configured.
        /// </summary>
        private bool _show9;

        // Level 10
        private Color _color10 = System.Drawing.Color.DodgerBlue;
        private int _width10 = 2;
        private double _percentage10;
        private bool _show10;

        // Level 11
        private Color _color11 = System.Drawing.Color.DodgerBlue;
        private int _width11 = 2;
        private double _percentage11;
        private bool _show11;
        // Level 12
        private Color _color12 = System.Drawing.Color.DodgerBlue;
        private int _width12 = 2;
        private double _percentage12;
        private bool _show12;

        #endregion
    
        /// <summary>
        /// Every setting starts from the field initialisers. LoadDefault, Reset and ApplySettings
        /// replace them later.
        /// </summary>
        public FiboRetracement(ChartCore chartbox) : base(chartbox)
        {
        }

        #region Misc
        /// <summary>
        /// Converts the anchors to pixels, draws each shown level, draws the handles when selected,
        /// then clips the anchor line to the visible area and draws it last, so it lies above the
        /// levels.
        /// </summary>
        public override void Draw(Graphics g)
        {
            // While IsUnderCursor is set the tool has not been placed yet, so nothing is painted
            // and no coordinates are refreshed.
            if (IsUnderCursor)
                return;

            _x = Coordinates.FindColumnAt(FirstPos);

            _x1 = Coordinates.FindColumnAt(SecondPos);

            _maxX = ПравыйНижнийУгол.X;

            _minY = 0;

            // With no owning panel, prices map to rows through Coordinates after Convert.ToInt32,
            // which rounds to the nearest integer (halves go to the even neighbour). A panel maps
            // the exact double instead.
            if (Owner == null)
            {
                _y = Coordinates.GetRowY(Convert.ToInt32(FirstPrice));

                _y1 = Coordinates.GetRowY(Convert.ToInt32(SecondPrice));

                _maxY = ОбластьОтрисовкиКластеров.Height;
            }
            else
            {
                // Owner is cast to IPanel, so any non-null owner must implement it. The panel's
                // rectangle sets the vertical bounds.
                var panel = (IPanel)Owner;

                _y = panel.GetYByValue(FirstPrice);
                _y1 = panel.GetYByValue(SecondPrice);

                _minY = panel.Rectangle.Y;
                _maxY = panel.Rectangle.Y + panel.Rectangle.Height;
            }

            // DrawLine reads _x, _x1, _minY and _maxY, so those must be set before this point.
            // Levels use the unclipped anchor x values.
            if (_show1)
                DrawLine(_style1, _width1, g, _color1, _percentage1, ShowText);

            if (_show2)
                DrawLine(_style2, _width2, g, _color2, _percentage2, ShowText2);

            if (_show3)
                DrawLine(_style3, _width3, g, _color3, _percentage3, ShowText3);

            if (_show4)
                DrawLine(_style4, _width4, g, _color4, _percentage4, ShowText4);

            if (_show5)
                DrawLine(_style5, _width5, g, _color5, _percentage5, ShowText5);

            if (_show6)
                DrawLine(_style6, _width6, g, _color6, _percentage6, ShowText6);

            if (_show7)
                DrawLine( _style7, _width7, g, _color7, _percentage7, ShowText7);

            if (_show8)
                DrawLine(_style8, _width8, g, _color8, _percentage8, ShowText8);

            if (_show9)
                DrawLine(_style9, _width9, g, _color9, _percentage9, ShowText9);

            if (_show10)
                DrawLine(_style10, _width10, g, _color10, _percentage10, ShowText10);

            if (_show11)
                DrawLine(_style11, _width11, g, _color11, _percentage11, ShowText11);

            if (_show12)
                DrawLine(_style12, _width12, g, _color12, _percentage12, ShowText12);

            // Handle squares are drawn only when the tool is selected. A handle whose anchor lies
            // right of the edge or outside the vertical bounds gets an empty rectangle and is not
            // drawn.
            if (Selected)
            {
                if (_x < _maxX && _y >= _minY && _y <= _maxY)
                {
                    _rect1 = new Rectangle(new Point(_x - 4, _y - 4), _sizerect);

                    g.FillRectangle(new SolidBrush(_color), _rect1);
                }
                else
                    _rect1 = new Rectangle();

                if (_x1 < _maxX && _y1 >= _minY && _y1 <= _maxY)
                {
                    _rect2 = new Rectangle(new Point(_x1 - 4, _y1 - 4), _sizerect);

                    g.FillRectangle(new SolidBrush(_color), _rect2);
                }
                else
                    _rect2 = new Rectangle();

                // The midpoint handle is drawn but not stored. It sits on the line, so the line
                // hit-test covers it. For anchors (100,200) and (300,100) it is centred at
                // (200,150), drawn from (196,146).
                if ((_x + _x1) / 2 < _maxX && (_y + _y1) / 2 >= _minY && (_y + _y1) / 2 <= _maxY)
                {
                    var rect = new Rectangle(new Point((_x + _x1) / 2 - 4, (_y + _y1) / 2 - 4), _sizerect);

                    g.FillRectangle(new SolidBrush(_color), rect);
                }
            }

            // Slope of the anchor line. When both ends share a column it falls back to 1. For
            // (100,200) to (300,100): _k = -100/200 = -0.5 and _b = 200 - (-0.5 * 100) = 250.
            _k = _x1 - _x != 0 ? (_y1 - _y) / (double) (_x1 - _x) : 1;

            _b = _y - _k * _x;

            // If both ends are right of the edge, or both above or below the bounds, only the
            // anchor line is skipped. The levels and handles are already drawn.
            if(_x > _maxX && _x1 > _maxX)
                return;

            if (_y > _maxY && _y1 > _maxY)
                return;

            if (_y < _minY && _y1 < _minY)
                return;

            // An end right of the edge is pulled back along the line. With _k = -0.5, _b = 250 and
            // _maxX = 800, an end at x = 900 moves to (800, -150).
            if (_x > _maxX)
            {
                _x = _maxX;
                _y = Convert.ToInt32((_k) * (_x) + _b);
            }

            if (_x1 > _maxX)
            {
                _x1 = _maxX;
                _y1 = Convert.ToInt32(_k * _x1 + _b);
            }

            // Vertical clipping solves x = (y - _b) / _k and runs after the x clipping. Continuing
            // the example with _minY = 0, the end (800, -150) becomes (500, 0).
            if (_y < _minY)
            {
                _y = _minY;

                _x = Convert.ToInt32((_y - _b)/_k);
            }

            if (_y1 < _minY)
            {
                _y1 = _minY;

                _x1 = Convert.ToInt32((_y1 - _b) / _k);
            }

            if (_y > _maxY)
            {
                _y = _maxY;

                _x = Convert.ToInt32((_y - _b) / _k);
            }

            if (_y1 > _maxY)
            {
                _y1 = _maxY;

                _x1 = Convert.ToInt32((_y1 - _b) / _k);
            }

            // Uses the anchor colour, width and style, and the clipped coordinates that stay in
            // the fields for hit-testing.
            g.DrawLine(new Pen(_color, _width) { DashStyle = Style }, _x, _y, _x1, _y1);
        }

        /// <summary>
        /// Draws one horizontal level line and, unless hidden, its label. It returns early when the
        /// level or both anchors lie outside the visible area.
        /// </summary>
        private void DrawLine(DashStyle style, int width, Graphics g, Color color, double percentage, bool hidetext)
        {
            // With FirstPrice 110, SecondPrice 100 and 61.8%, the level is 100 + 10 * 0.618 =
            // 106.18.
            var level = SecondPrice + (FirstPrice - SecondPrice)*percentage/100;

            var percentText = string.Format(ResourceStrings.LookupString(-1879452776), percentage) + ResourceStrings.LookupString(-1879443535);

            var y = Owner == null
                ? Coordinates.GetRowY(Convert.ToInt32(level))
                : ((IPanel) Owner).GetYByValue(level);

            // A level above or below the visible bounds draws neither line nor label.
            if (y > _maxY || y < _minY)
                return;

            // Both anchors left of the area leave nothing to draw unless the lines are extended to
            // the right edge.
            if (_x < 0 && _x1 < 0 && !_extendLinesRight)
                return;

            if (_x > ПравыйНижнийУгол.X && _x1 > ПравыйНижнийУгол.X)
                return;

            // The label value uses a resource format string on a panel and GetPriceString on the
            // main chart.
            var getlocation = Owner != null ? string.Format(ResourceStrings.LookupString(-1879452791), level) : GetPriceString(level);

            var pen = new Pen(color, width) { DashStyle = style };

            // Left end of the line: 0 when extended left, otherwise the leftmost anchor x capped
            // at the right edge.
            var toX = !_extendLinesLeft
                ? Math.Min(ПравыйНижнийУгол.X, Math.Min(_x, _x1))
                : 0;

            // Right end of the line: the right edge when extended right, otherwise the rightmost
            // anchor x capped at that edge.
            var max = !_extendLinesRight ? Math.Min(ПравыйНижнийУгол.X, Math.Max(_x, _x1)) : ПравыйНижнийУгол.X;

            if (toX < 0)
                toX = 0;

            if (max < 0)
                max = 0;

            // Both ends clamped to 0 would give a zero-length line at the left border, so nothing
            // is drawn.
            if (toX == max && toX == 0)
                return;

            var width_t = 0;

            // The width d is measured on the value part only (prefix, value, suffix), not on the
            // percentage text. It is used to right-align labels.
            var d = (int) g.MeasureString(ResourceStrings.LookupString(-1879452806) + getlocation + ResourceStrings.LookupString(-1879452822), Parameters.Font).Width;

            // The label's x depends on Textlocation. Right-hand placements subtract d: with
            // anchors at 100 and 300 and d = 60, InsideRight starts at 240. DoNotShow leaves the x
            // at 0.
            if (Textlocation == TextLocation.InsideLeft)
                width_t = Math.Min(_x, _x1);
            else if (Textlocation == TextLocation.InsideRight)
                width_t = Math.Max(_x, _x1) - d;
            else if (Textlocation == TextLocation.ExtremeLeft)
                width_t = ExtendLinesLeft ? 0 : Math.Min(_x, _x1);
            else if (Textlocation == TextLocation.ExtremeRight)
                width_t = ExtendLinesRight ? ПравыйНижнийУгол.X - d : Math.Max(_x, _x1) - d;

            // Keeps the label from starting past the right edge minus its measured width.
            width_t = Math.Min(ПравыйНижнийУгол.X - d, width_t);

            // The label is drawn 15 pixels above the line in the level's colour. It needs both a
            // visible location and a false hidetext.
            if (Textlocation != TextLocation.DoNotShow && !hidetext)
                g.DrawString(percentText + ResourceStrings.LookupString(-1879452846) + getlocation + ResourceStrings.LookupString(-1879452822), Parameters.Font,
                    new SolidBrush(color), width_t, y - 15);

            g.DrawLine(pen, toX, y, max, y);
        }
        #endregion

        #region Events
        /// <summary>
        /// A left click while IsUnderCursor places the tool. Any other left click ends
        /// second-anchor tracking. A right click on the selected tool opens its settings dialog. It
        /// returns true only when the click was handled here.
        /// </summary>
        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // The scale at click time is kept so Recalculate can detect a later scale change and
            // rescale the prices.
            _lastScale = Parameters.ChartScale;
            
            if (e.Button == MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    var panel = Data.FindPanelAt(e.Y, Parameters.barsType);

                    IsUnderCursor = false;

                    // Both anchors start at the same bar and price, so the tool has zero size
                    // until mouse moves drag the second anchor.
                    FirstPos = SecondPos = Parameters.bottomMargin;

                    _firstTime = _secondTime = GetTimeByPos(FirstPos);

                    Owner = panel;

                    // The panel under the click becomes Owner, and its value at e.Y sets the
                    // price. With no panel, Parameters.topMargin is used instead.
                    FirstPrice = SecondPrice = panel == null ? Parameters.topMargin : panel.GetValueByY(e.Y);

                    _autoSetSecondPos = true;

                    return true;
                }
                else
                    _autoSetSecondPos = false;
            }
            else if (e.Button == MouseButtons.Right && Selected)
            {
                if (IsMouseOver(e))
                {
                    // The dialog is modal, so ShowDialog returns only after it is closed. Settings
                    // changed there apply to this instance.
                    var window = new DrawingObjectWindow(OwnerWindow, this);

                    window.ShowDialog();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the second anchor while placing, then applies any drag that started at
        /// mouse-down. Drag moves are consumed, as are all moves while placing; other moves go to
        /// the base class.
        /// </summary>
        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            if (_autoSetSecondPos)
            {
                SecondPos = Parameters.bottomMargin;

                _secondTime = GetTimeByPos(SecondPos);

                SecondPrice = Owner == null ? Parameters.topMargin : ((IPanel)Owner).GetValueByY(e.Y);
            }

            if (_pressedElement != Selection.NONE)
            {
                // A Ctrl drag copies the tool. The original is deselected and leaves drag mode,
                // the current move goes to the copy, and the copy is added after the drawing list
                // is backed up.
                if (CTRLPressed)
                {
                    CTRLPressed = false;

                    var r = Clone();

                    Selected = false;

                    _pressedElement = Selection.NONE;

                    r.ProcessMouseMove(e);

                    Data.BackupDrawingObjects();

                    Data.DrawingObjects.Add(r);

                    return true;
                }

                // Dragging a handle moves only that anchor, and its time is recomputed so
                // Recalculate keeps it in place.
                if (_pressedElement == Selection.FirstRect)
                {
                    FirstPos = Parameters.bottomMargin;

                    _firstTime = GetTimeByPos(FirstPos);

                    FirstPrice = Owner == null ? Parameters.topMargin : ((IPanel) Owner).GetValueByY(e.Y);

                    return true;
                }

                if (_pressedElement == Selection.SecondRect)
                {
                    SecondPos = Parameters.bottomMargin;

                    _secondTime = GetTimeByPos(SecondPos);

                    SecondPrice = Owner == null ? Parameters.topMargin : ((IPanel) Owner).GetValueByY(e.Y);

                    return true;
                }

                // Dragging the line shifts both anchors by the change since the last step. Going
                // from 105 to a mouse value of 107 gives over_p = -2, so both prices rise by 2.
                // Going from bar 50 to bar 48 gives over_bar = 2, so both positions drop by 2.
                if (_pressedElement == Selection.Line)
                {
                    var mouseVal = Owner == null ? Parameters.topMargin : ((IPanel) Owner).GetValueByY(e.Y);

                    var over_p = (_pressedPrice - mouseVal);
                    var over_bar = (_pressedBar - Parameters.bottomMargin);

                    FirstPos -= over_bar;
                    SecondPos -= over_bar;

                    FirstPrice -= over_p;
                    SecondPrice -= over_p;

                    _secondTime = GetTimeByPos(SecondPos);

                    _firstTime = GetTimeByPos(FirstPos);

                    // The reference point moves to the current one, so the next step adds only the
                    // new movement.
                    _pressedPrice = mouseVal;
                    _pressedBar = Parameters.bottomMargin;

                    return true;
                }
            }

            if (_autoSetSecondPos)
                return true;

            return base.ProcessMouseMove(e);
        }

        /// <summary>
        /// Hover is decided by GetMouseOverObject and so uses the geometry from the last Draw.
        /// </summary>
        public override bool IsMouseOver(MouseEventArgs e)
        {
            return GetMouseOverObject(e) != Selection.NONE;
        }

        /// <summary>
        /// Starts a drag only on the selected tool under the mouse, recording the grabbed part and
        /// the starting price and bar. The base class is always called after that.
        /// </summary>
        public override bool ProcessMouseDown(MouseEventArgs e)
        {
            // While placing, the press is not recorded, so the placing sequence does not count as
            // a select click.
            if (!_autoSetSecondPos)
                pressedPosition = e;

            if (IsMouseOver(e) && Selected)
            {
                if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
                {
                    CTRLPressed = true;
                }

                _pressedElement = GetMouseOverObject(e);

                _pressedPrice = Owner == null ? Parameters.topMargin : ((IPanel) Owner).GetValueByY(e.Y);

                _pressedBar = Parameters.bottomMargin;
            }

            return base.ProcessMouseDown(e);
        }

        /// <summary>
        /// The drag state is read before it is cleared, so the return value says whether a drag
        /// just ended.
        /// </summary>
        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            var isMouseOver = _pressedElement != Selection.NONE;

            _pressedElement = Selection.NONE;

            if (e.Button == MouseButtons.Left)
            {
                // A left release at exactly the press point over the tool counts as a click and
                // toggles selection. A move of even one pixel does not.
                if (pressedPosition != null && pressedPosition.X == e.X && pressedPosition.Y == e.Y && IsMouseOver(e))
                {
                    Selected = !Selected;
                    return true;
                }
            }

            return isMouseOver;
        }

        /// <summary>
        /// Shows a hand while placing, a move cursor over the line and a diagonal resize cursor
        /// over a handle. Handles and line change the cursor only when the tool is selected.
        /// </summary>
        public override Cursor GetCursor(MouseEventArgs e)
        {
            if (IsUnderCursor || _autoSetSecondPos)
                return Cursors.Hand;

            if (Selected)
            {
                var mo = GetMouseOverObject(e);

                if (mo == Selection.Line)
                    return Cursors.SizeAll;

                if (mo == Selection.FirstRect || mo == Selection.SecondRect)
                    return Cursors.SizeNESW;
            }

            return base.GetCursor(e);
        }

        /// <summary>
        /// Uses the same bounds as Draw and tests handles before the line, so a handle wins where
        /// the two overlap. The line test only runs between the two end rows.
        /// </summary>
        private Selection GetMouseOverObject(MouseEventArgs e)
        {
            var maxX = ПравыйНижнийУгол.X;
            int maxY;

            var minY = 0;

            if (Owner == null)
                maxY = ОбластьОтрисовкиКластеров.Height;
            else
            {
                var panel = (IPanel) Owner;

                minY = panel.Rectangle.Y;

                maxY = panel.Rectangle.Y + panel.Rectangle.Height;
            }

            if (e.X > maxX || e.Y < minY || e.Y > maxY)
                return Selection.NONE;

            if (e.Y >= _rect1.Y && e.Y <= _rect1.Y + _rect1.Height && e.X >= _rect1.X && e.X <= _rect1.X + _rect1.Width)
                return Selection.FirstRect;

            if (e.Y >= _rect2.Y && e.Y <= _rect2.Y + _rect2.Height && e.X >= _rect2.X && e.X <= _rect2.X + _rect2.Width)
                return Selection.SecondRect;

            // For a flat anchor line (_y == _y1) this band is a single row, so only that exact row
            // can hit.
            if (e.Y >= Math.Min(_y, _y1) && e.Y <= Math.Max(_y, _y1))
            {
                // A line with both ends in one column is hit within 4 pixels horizontally, because
                // _k does not describe it.
                if (_x1 == _x && Math.Abs(_x - e.X) <= 4)
                    return Selection.Line;

                // Otherwise the line's y at the mouse x must be within 4 pixels of the mouse y.
                // With _k = -0.5 and _b = 250, a mouse at (200,152) gives tY = 150, a hit.
                var tY = _k * e.X + _b;

                if (Math.Abs(tY - e.Y) <= 4)
                    return Selection.Line;
            }

            return Selection.NONE;
        }
        #endregion

        #region ApplySettings
        /// <summary>
        /// A freshly built instance carries only field initialiser values, so applying it restores
        /// the built-in settings before the base class reset runs.
        /// </summary>
        public override void Reset()
        {
            var p = new FiboRetracement(ChartCore);

            ApplySettings(p);

            base.Reset();
        }

        /// <summary>
        /// Serializes this instance to JSON and stores it under resource-named keys. Any failure is
        /// only logged at debug level, and the call returns normally.
        /// </summary>
        public override void SaveAsDefault()
        {
            try
            {
                var name = ResourceStrings.LookupString(-1879452839);

                var file = ResourceStrings.LookupString(-1879453476);

                var data = JSONHelper.Serialize(this);

                SettingsStorage.Save(name, file, data);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Loads and deserializes the stored settings and applies them. If loading or parsing
        /// throws, the current settings stay as they are and only a debug log is written.
        /// </summary>
        public sealed override void LoadDefault()
        {
            try
            {
                var name = ResourceStrings.LookupString(-1879452839);

                var file = ResourceStrings.LookupString(-1879453476);

                var data = SettingsStorage.Load(name, file);


                var p = JSONHelper.Deserialize<FiboRetracement>(data);

                ApplySettings(p);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds anchor bar positions from their stored times. If the chart scale changed since
        /// the last click, both prices are multiplied by old / new scale. Going from scale 2 to 4
        /// gives 0.5, so a price of 120 becomes 60.
        /// </summary>
        public override void Recalculate(ChartCore box)
        {
            ChartCore = box;

            FirstPos = GetPosByTime(_firstTime);

            SecondPos = GetPosByTime(_secondTime);

            if (_lastScale != Parameters.ChartScale)
            {
                // The cast to double avoids integer division. Without it, scales 2 and 4 would
                // give a ratio of 0.
                var change = _lastScale/ (double)Parameters.ChartScale;

                _lastScale = Parameters.ChartScale;

                FirstPrice *= change;
                SecondPrice *= change;

                _lastScale = Parameters.ChartScale;
            }
        }

        /// <summary>
        /// Copies appearance settings from another instance through the property setters, so width
        /// clamping and the Custom-to-Solid swap apply again. Anchors, prices and times are not
        /// copied. The Show4, Percentage6 and Show6 setters also update their shared static fields.
        /// </summary>
        private void ApplySettings(FiboRetracement fibo)
        {
            Color = fibo.Color;
            Width = fibo.Width;
            Style = fibo.Style;
            Textlocation = fibo.Textlocation;
            ExtendLinesLeft = fibo.ExtendLinesLeft;
            ExtendLinesRight = fibo.ExtendLinesRight;

            Color1 = fibo.Color1;
            Color2 = fibo.Color2;
            Color3 = fibo.Color3;
            Color4 = fibo.Color4;
            Color5 = fibo.Color5;
            Color6 = fibo.Color6;
            Color7 = fibo.Color7;
            Color8 = fibo.Color8;
            Color9 = fibo.Color9;
            Color10 = fibo.Color10;
            Color11 = fibo.Color11;
            Color12 = fibo.Color12;

            Width1 = fibo.Width1;
            Width2 = fibo.Width2;
            Width3 = fibo.Width3;
            Width4 = fibo.Width4;
            Width5 = fibo.Width5;
            Width6 = fibo.Width6;
            Width7 = fibo.Width7;
            Width8 = fibo.Width8;
            Width9 = fibo.Width9;
            Width10 = fibo.Width10;
            Width11 = fibo.Width11;
            Width12 = fibo.Width12;

            Style1 = fibo.Style1;
            Style2 = fibo.Style2;
            Style3 = fibo.Style3;
            Style4 = fibo.Style4;
            Style5 = fibo.Style5;
            Style6 = fibo.Style6;
            Style7 = fibo.Style7;
            Style8 = fibo.Style8;
            Style9 = fibo.Style9;
            Style10 = fibo.Style10;
            Style11 = fibo.Style11;
            Style12 = fibo.Style12;

            Percentage1 = fibo.Percentage1;
            Percentage2 = fibo.Percentage2;
            Percentage3 = fibo.Percentage3;
            Percentage4 = fibo.Percentage4;
            Percentage5 = fibo.Percentage5;
            Percentage6 = fibo.Percentage6;
            Percentage7 = fibo.Percentage7;
            Percentage8 = fibo.Percentage8;
            Percentage9 = fibo.Percentage9;
            Percentage10 = fibo.Percentage10;
            Percentage11 = fibo.Percentage11;
            Percentage12 = fibo.Percentage12;

            Show1 = fibo.Show1;
            Show2 = fibo.Show2;
            Show3 = fibo.Show3;
            Show4 = fibo.Show4;
            Show5 = fibo.Show5;
            Show6 = fibo.Show6;
            Show7 = fibo.Show7;
            Show8 = fibo.Show8;
            Show9 = fibo.Show9;
            Show10 = fibo.Show10;
            Show11 = fibo.Show11;
            Show12 = fibo.Show12;

            ShowText = fibo.ShowText;
            ShowText2 = fibo.ShowText2;
            ShowText3 = fibo.ShowText3;
            ShowText4 = fibo.ShowText4;
            ShowText5 = fibo.ShowText5;
            ShowText6 = fibo.ShowText6;
            ShowText7 = fibo.ShowText7;
            ShowText8 = fibo.ShowText8;
            ShowText9 = fibo.ShowText9;
            ShowText10 = fibo.ShowText10;
            ShowText11 = fibo.ShowText11;
            ShowText12 = fibo.ShowText12;

            // ApplyDefault runs last, after all level settings have been copied.
            ApplyDefault(fibo);
        }
        #endregion

        /// <summary>
        /// The displayed name comes from the resource table, not from the type name.
        /// </summary>
        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879452877);
        }
    }
}
