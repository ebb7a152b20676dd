/*
 * Lets the user rearrange the canvas's children at run time. In design mode, clicking a child
 * selects it, attaches a ResizeAdorner and opens a popup PropertyGrid that edits that child's
 * DesigningCanvasElement; dragging or the arrow keys then move the child. Each child's
 * Canvas.Left/Top, Width, Height, Visibility and attached Fixed/Stretch flags are bound to its
 * design object, which is kept in elementDesigns. That object is built from the child's current
 * values on first need, or taken from settings passed to LoadSettings. When the canvas itself
 * resizes, children not fixed on an axis move by the size change and stretching children grow by
 * it. The attached Show*Settings flags decide which extra properties a child gets bound and shown
 * in the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SyveFen.Layouts;
using OBVENO.Common;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace TimeAndSales.Windows
{
    internal sealed class DesigningCanvas : Canvas
	{
        /// <summary>
        /// Focusable lets the canvas take keyboard focus, so arrow keys reach OnPreviewKeyDown.
        /// Auto-generation is off, so the grid shows only the properties named in its
        /// PropertyDefinitions.
        /// </summary>
        public DesigningCanvas()
		{
			this.Focusable = true;
			this.propertyGrid = new PropertyGrid
			{
				ShowSearchBox = false,
				ShowAdvancedOptions = false,
				ShowSortOptions = false,
				ShowTitle = false,
				IsCategorized = false,
				ShowSummary = false,
				AutoGenerateProperties = false
			};
			// This base definition applies to every child and must stay at index 0, because
			// ClearSelection removes only the per-element definition at index 1.
			this.propertyGrid.PropertyDefinitions.Add(new PropertyDefinition
			{
				TargetProperties = new List<string>
				{
					"FixedX",
					"FixedY",
					"StretchHorizontally",
					"StretchVertically",
					"X",
					"Y",
					"Width",
					"Height",
					"Visibility"
				}
			});
			// StaysOpen keeps the grid open while the user clicks on the canvas to drag. The popup
			// sits 5 units to the right of the canvas.
			this.settingsPopup = new Popup
			{
				Child = this.propertyGrid,
				Width = 300.0,
				PlacementTarget = this,
				Placement = PlacementMode.Right,
				StaysOpen = true,
				HorizontalOffset = 5.0
			};
		}

		/// <summary>
		/// Like every attached getter here, a null element reads as false rather than throwing, and
		/// the matching setter ignores null.
		/// </summary>
		public static bool GetStretchHorizontally(UIElement e)
		{
			bool result;
			if (e == null)
			{
				result = false;
			}
			else
			{
				result = (bool)e.GetValue(DesigningCanvas.StretchHorizontallyProperty);
			}
			return result;
		}

		public static void SetStretchHorizontally(UIElement e, bool value)
		{
			if (e != null)
			{
				e.SetValue(DesigningCanvas.StretchHorizontallyProperty, value);
			}
		}

		public static bool GetStretchVertically(UIElement e)
		{
			bool result;
			if (e == null)
			{
				result = false;
			}
			else
			{
				result = (bool)e.GetValue(DesigningCanvas.StretchVerticallyProperty);
			}
			return result;
		}

		public static void SetStretchVertically(UIElement e, bool value)
		{
			if (e != null)
			{
				e.SetValue(DesigningCanvas.StretchVerticallyProperty, value);
			}
		}

		/// <summary>
		/// The registered default is true, so a child without the attribute keeps its position when
		/// the canvas resizes. A null element still reads false.
		/// </summary>
		public static bool GetFixedX(UIElement e)
		{
			bool result;
			if (e == null)
			{
				result = false;
			}
			else
			{
				result = (bool)e.GetValue(DesigningCanvas.FixedXProperty);
			}
			return result;
		}

		public static void SetFixedX(UIElement e, bool value)
		{
			if (e != null)
			{
				e.SetValue(DesigningCanvas.FixedXProperty, value);
			}
		}

		public static bool GetFixedY(UIElement e)
		{
			bool result;
			if (e == null)
			{
				result = false;
			}
			else
			{
				result = (bool)e.GetValue(DesigningCanvas.FixedYProperty);
			}
			return result;
		}

		public static void SetFixedY(UIElement e, bool value)
		{
			if (e != null)
			{
				e.SetValue(DesigningCanvas.FixedYProperty, value);
			}
		}

		/// <summary>
		/// The three Show*Settings flags select binding groups in BindElement, value capture in
		/// CreateElementDesign and grid rows in GetExtraPropertyNames. Those three methods must
		/// agree.
		/// </summary>
		public static bool GetShowButtonSettings(UIElement e)
		{
			bool result;
			if (e == null)
			{
				result = false;
			}
			else
			{
				result = (bool)e.GetValue(DesigningCanvas.ShowButtonSettingsProperty);
			}
			return result;
		}

		public static void SetShowButtonSettings(UIElement e, bool value)
		{
			if (e != null)
			{
				e.SetValue(DesigningCanvas.ShowButtonSettingsProperty, value);
			}
		}

		public static bool GetShowColoredTextBlockSettings(UIElement e)
		{
			bool result;
			if (e == null)
			{
				result = false;
			}
			else
			{
				result = (bool)e.GetValue(DesigningCanvas.ShowColoredTextBlockSettingsProperty);
			}
			return result;
		}

		public static void SetShowColoredTextBlockSettings(UIElement e, bool value)
		{
			if (e != null)
			{
				e.SetValue(DesigningCanvas.ShowColoredTextBlockSettingsProperty, value);
			}
		}

		public static bool GetShowVolumeButtonSettings(UIElement e)
		{
			bool result;
			if (e == null)
			{
				result = false;
			}
			else
			{
				result = (bool)e.GetValue(DesigningCanvas.ShowVolumeButtonSettingsProperty);
			}
			return result;
		}

		public static void SetShowVolumeButtonSettings(UIElement e, bool value)
		{
			if (e != null)
			{
				e.SetValue(DesigningCanvas.ShowVolumeButtonSettingsProperty, value);
			}
		}

		/// <summary>
		/// The property is registered on DesigningCanvas, so the owner passed in is this canvas
		/// type.
		/// </summary>
		private static void OnDesignModeChanged(DependencyObject e, DependencyPropertyChangedEventArgs args)
		{
			((DesigningCanvas)e).ApplyDesignMode((bool)args.NewValue);
		}

		/// <summary>
		/// Binds two-way by default. Every change runs ApplyDesignMode through OnDesignModeChanged.
		/// </summary>
		public bool DesignMode
		{
			get
			{
				return (bool)this.GetValue(DesigningCanvas.DesignModeProperty);
			}
			set
			{
				this.SetValue(DesigningCanvas.DesignModeProperty, value);
			}
		}

		public FrameworkElement GetSelectedElement()
		{
			return this.selectedElement;
		}

		private void SetSelectedElement(FrameworkElement element)
		{
			this.selectedElement = element;
		}

		/// <summary>
		/// Records the design for this element, replacing any earlier entry, and ties the element's
		/// layout, visibility and flag properties to the design's same-named properties. If a child
		/// carries more than one Show flag, FontSize is bound more than once and the last
		/// SetBinding wins.
		/// </summary>
		private void BindElement(FrameworkElement element, DesigningCanvasElement design)
		{
			this.elementDesigns[element] = design;
			element.SetBinding(System.Windows.Controls.Canvas.LeftProperty, design, "X");
			element.SetBinding(System.Windows.Controls.Canvas.TopProperty, design, "Y");
			element.SetBinding(FrameworkElement.WidthProperty, design, "Width");
			element.SetBinding(FrameworkElement.HeightProperty, design, "Height");
			// The design stores ElementVisibility. The converter maps it to Visible or Hidden,
			// never Collapsed, so hidden panels keep their space.
			element.SetBinding(System.Windows.UIElement.VisibilityProperty, design, "Visibility", new DesigningCanvas.BoolToVisibilityConverter());
			element.SetBinding(DesigningCanvas.FixedXProperty, design, "FixedX");
			element.SetBinding(DesigningCanvas.FixedYProperty, design, "FixedY");
			element.SetBinding(DesigningCanvas.StretchHorizontallyProperty, design, "StretchHorizontally");
			element.SetBinding(DesigningCanvas.StretchVerticallyProperty, design, "StretchVertically");
			if (DesigningCanvas.GetShowButtonSettings(element))
			{
				// Brushes go through the design's Background and Foreground objects and their own
				// Bind call, not through a plain SetBinding.
				design.Background.Bind(element, Control.BackgroundProperty);
				design.Foreground.Bind(element, Control.ForegroundProperty);
				element.SetBinding(Control.FontSizeProperty, design, "FontSize");
				element.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, design, "Content");
			}
			if (DesigningCanvas.GetShowColoredTextBlockSettings(element))
			{
				element.SetBinding(ChartWindows.ValueDisplay.PositiveColorProperty, design, "PositiveColor");
				element.SetBinding(ChartWindows.ValueDisplay.PositiveBackgroundProperty, design, "PositiveBackground");
				element.SetBinding(ChartWindows.ValueDisplay.NegativeColorProperty, design, "NegativeColor");
				element.SetBinding(ChartWindows.ValueDisplay.NegativeBackgroundProperty, design, "NegativeBackground");
				element.SetBinding(ChartWindows.ValueDisplay.ZeroColorProperty, design, "ZeroColor");
				element.SetBinding(ChartWindows.ValueDisplay.ZeroBackgroundProperty, design, "ZeroBackground");
				element.SetBinding(Control.FontSizeProperty, design, "FontSize");
			}
			if (DesigningCanvas.GetShowVolumeButtonSettings(element))
			{
				design.Background.Bind(element, Control.BackgroundProperty);
				design.Foreground.Bind(element, Control.ForegroundProperty);
				element.SetBinding(Control.FontSizeProperty, design, "FontSize");
				element.SetBinding(VolumeCell.VolumeProperty, design, "Volume");
			}
		}

		/// <summary>
		/// This captures the element's current values as a new design object. Elements flagged for
		/// button settings must be ContentControls with string Content, coloured text blocks must
		/// be ValueDisplay, and volume elements must be VolumeCell, or the casts throw.
		/// </summary>
		private DesigningCanvasElement CreateElementDesign(FrameworkElement sourceControl)
		{
			DesigningCanvasElement designingCanvasElement = new DesigningCanvasElement();
			designingCanvasElement.Name = sourceControl.Name;
			designingCanvasElement.FixedX = DesigningCanvas.GetFixedX(sourceControl);
			designingCanvasElement.FixedY = DesigningCanvas.GetFixedY(sourceControl);
			designingCanvasElement.StretchHorizontally = DesigningCanvas.GetStretchHorizontally(sourceControl);
			designingCanvasElement.StretchVertically = DesigningCanvas.GetStretchVertically(sourceControl);
			// Canvas.GetLeft/GetTop return NaN for a child that never had a position set, and
			// Width/Height are NaN when left to auto-size. Those NaNs are copied into the design
			// as they are.
			designingCanvasElement.X = System.Windows.Controls.Canvas.GetLeft(sourceControl);
			designingCanvasElement.Y = System.Windows.Controls.Canvas.GetTop(sourceControl);
			designingCanvasElement.Width = sourceControl.Width;
			designingCanvasElement.Height = sourceControl.Height;
			// Only Visible maps to Visible; both Hidden and Collapsed become Hidden.
			designingCanvasElement.Visibility = (sourceControl.Visibility == Visibility.Visible) ? ElementVisibility.Visible : ElementVisibility.Hidden;
			DesigningCanvasElement designingCanvasElement2 = designingCanvasElement;
			if (DesigningCanvas.GetShowButtonSettings(sourceControl))
			{
				ContentControl contentControl = (ContentControl)sourceControl;
				designingCanvasElement2.Background.Brush = contentControl.Background;
				designingCanvasElement2.Foreground.Brush = contentControl.Foreground;
				designingCanvasElement2.FontSize = contentControl.FontSize;
				designingCanvasElement2.Content = (string)contentControl.Content;
			}
			if (DesigningCanvas.GetShowColoredTextBlockSettings(sourceControl))
			{
				ChartWindows.ValueDisplay coloredTextBlock = (ChartWindows.ValueDisplay)sourceControl;
				// The display's colours are stored as nullable Color values on the design.
				designingCanvasElement2.PositiveColor = new Color?(coloredTextBlock.PositiveColor);
				designingCanvasElement2.PositiveBackground = new Color?(coloredTextBlock.PositiveBackground);
				designingCanvasElement2.NegativeColor = new Color?(coloredTextBlock.NegativeColor);
				designingCanvasElement2.NegativeBackground = new Color?(coloredTextBlock.NegativeBackground);
				designingCanvasElement2.ZeroColor = new Color?(coloredTextBlock.ZeroColor);
				designingCanvasElement2.ZeroBackground = new Color?(coloredTextBlock.ZeroBackground);
				designingCanvasElement2.FontSize = coloredTextBlock.FontSize;
			}
			if (DesigningCanvas.GetShowVolumeButtonSettings(sourceControl))
			{
				VolumeCell volumeCell = (VolumeCell)sourceControl;
				designingCanvasElement2.Background.Brush = volumeCell.Background;
				designingCanvasElement2.Foreground.Brush = volumeCell.Foreground;
				designingCanvasElement2.FontSize = volumeCell.FontSize;
				designingCanvasElement2.Volume = volumeCell.Volume;
			}
			return designingCanvasElement2;
		}

		/// <summary>
		/// Lazy lookup used by resizing, selection and visibility rebinding. The first call for an
		/// element both builds the design and binds the element to it, so every later call returns
		/// that same bound object.
		/// </summary>
		private DesigningCanvasElement GetOrCreateElementDesign(FrameworkElement element)
		{
			DesigningCanvasElement designingCanvasElement = this.elementDesigns.TryGetValue(element);
			DesigningCanvasElement result;
			if (designingCanvasElement != null)
			{
				result = designingCanvasElement;
			}
			else
			{
				designingCanvasElement = this.CreateElementDesign(element);
				this.BindElement(element, designingCanvasElement);
				result = designingCanvasElement;
			}
			return result;
		}

		/// <summary>
		/// Outside design mode, returns false so the click is left unhandled and reaches the child
		/// as normal. Any earlier selection is cleared first. A click on the bare canvas only
		/// deselects and returns false. Any other source starts a drag and returns true, even when
		/// no direct child is found.
		/// </summary>
		public bool BeginDrag(DependencyObject source, Point designerMouseDown)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			bool result;
			if (!this.DesignMode)
			{
				result = false;
			}
			else
			{
				this.ClearSelection();
				bool flag = object.Equals(source, this);
				if (flag)
				{
					result = false;
				}
				else
				{
					// The drag flag is set before the child is located. UpdateDrag checks both the
					// flag and the selection, so a drag with nothing selected moves nothing.
					this.isDragging = true;
					this.mouseDownPosition = designerMouseDown;
					this.SetSelectedElement(this.FindChildElement(source));
					bool flag2 = this.GetSelectedElement() == null;
					if (flag2)
					{
						result = true;
					}
					else
					{
						this.SelectElement();
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true only when a drag was in progress, which marks the matching mouse-up as
		/// handled.
		/// </summary>
		public bool EndDrag()
		{
			bool result;
			if (!this.DesignMode)
			{
				result = false;
			}
			else
			{
				bool flag = !this.isDragging;
				if (flag)
				{
					result = false;
				}
				else
				{
					this.isDragging = false;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps the grab offset between pointer and element constant. Example: the element's Left
		/// is 100 and the press was at X 130, giving an offset of 30; a move to X 200 sets Left to
		/// 200 - (130 - 100) = 170.
		/// </summary>
		public void UpdateDrag(Point designerMouseMove)
		{
			bool designMode = this.DesignMode;
			if (designMode)
			{
				bool flag = !this.isDragging || this.GetSelectedElement() == null;
				if (!flag)
				{
					System.Windows.Controls.Canvas.SetTop(this.GetSelectedElement(), designerMouseMove.Y - (this.mouseDownPosition.Y - this.selectedTop));
					System.Windows.Controls.Canvas.SetLeft(this.GetSelectedElement(), designerMouseMove.X - (this.mouseDownPosition.X - this.selectedLeft));
				}
			}
		}

		/// <summary>
		/// Includes only named children that already have a design object, in Children order. A
		/// child that was never selected, resized or loaded has no entry and is left out.
		/// </summary>
		public DesigningCanvasSettings SaveSettings()
		{
			DesigningCanvasSettings designingCanvasSettings = new DesigningCanvasSettings();
			foreach (FrameworkElement frameworkElement in from fe in this.Children.OfType<FrameworkElement>()
			where !string.IsNullOrEmpty(fe.Name)
			select fe)
			{
				DesigningCanvasElement designingCanvasElement = this.elementDesigns.TryGetValue(frameworkElement);
				if (designingCanvasElement != null)
				{
					designingCanvasSettings.Elements.Add(designingCanvasElement);
				}
			}
			return designingCanvasSettings;
		}

		/// <summary>
		/// ToDictionary throws if two saved entries share a name. A child whose name matches no
		/// entry gets a fresh design from its current values. Every FrameworkElement child is
		/// rebound, replacing any previous design for it.
		/// </summary>
		public void LoadSettings(DesigningCanvasSettings settings)
		{
			Dictionary<string, DesigningCanvasElement> dictionary = settings.Elements.ToDictionary(x => x.Name);
			foreach (FrameworkElement element in this.Children.OfType<FrameworkElement>())
			{
				this.BindElement(element, dictionary.TryGetValue(element.Name) ?? this.CreateElementDesign(element));
			}
			// Runs after all rebinding so that every design now recorded gets its brushes reset.
			this.ResetBrushes();
		}

		/// <summary>
		/// Calls ResetBrush on the background and foreground objects of every design recorded so
		/// far.
		/// </summary>
		public void ResetBrushes()
		{
			foreach (DesigningCanvasElement design in this.elementDesigns.Values)
			{
				design.Background.ResetBrush();
				design.Foreground.ResetBrush();
			}
		}

		/// <summary>
		/// Marking the press handled when BeginDrag returns true keeps design-mode clicks from
		/// reaching the child controls.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs args)
		{
			base.OnPreviewMouseLeftButtonDown(args);
			args.Handled = this.BeginDrag(args.Source as UIElement, Mouse.GetPosition(this));
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs args)
		{
			base.OnPreviewMouseLeftButtonUp(args);
			args.Handled = this.EndDrag();
		}

		/// <summary>
		/// Every move is forwarded; UpdateDrag itself ignores moves outside design mode or when no
		/// drag is active.
		/// </summary>
		protected override void OnPreviewMouseMove(MouseEventArgs args)
		{
			base.OnPreviewMouseMove(args);
			this.UpdateDrag(Mouse.GetPosition(this));
		}

		/// <summary>
		/// If the button was released while the pointer was outside the canvas, the mouse-up was
		/// never seen. Re-entering with the button up ends that stale drag.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			bool designMode = this.DesignMode;
			if (designMode)
			{
				bool flag = !this.isDragging;
				if (!flag)
				{
					bool flag2 = e.LeftButton != MouseButtonState.Pressed;
					if (flag2)
					{
						this.EndDrag();
					}
				}
			}
		}

		/// <summary>
		/// Every child gets its design, created and bound if needed, and IsFrozen is set while it
		/// is adjusted. Example: the height grows from 400 to 450, so the delta is 50. A vertically
		/// stretching child's DesignHeight goes from 100 to 150 and is applied. A child not fixed
		/// on Y has DesignY moved from 300 to 350, and that becomes its Top.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			foreach (object obj in this.Children)
			{
				FrameworkElement frameworkElement = obj as FrameworkElement;
				bool flag = frameworkElement == null;
				if (flag)
				{
					return;
				}
				DesigningCanvasElement designingCanvasElement = this.GetOrCreateElementDesign(frameworkElement);
				designingCanvasElement.IsFrozen = true;
				// The change is taken only when the height actually changed and the previous
				// height was non-zero.
				bool heightChanged = sizeInfo.HeightChanged && Math.Abs(sizeInfo.PreviousSize.Height) >= double.Epsilon;
				if (heightChanged)
				{
					// A previous size of zero means the first layout pass. A delta taken from it
					// would shift every child by the whole canvas size, so the adjustment is skipped.
					bool flag2 = Math.Abs(sizeInfo.PreviousSize.Height) < double.Epsilon;
					if (flag2)
					{
						continue;
					}
					double num = sizeInfo.NewSize.Height - sizeInfo.PreviousSize.Height;
					bool stretchVertically = DesigningCanvas.GetStretchVertically(frameworkElement);
					if (stretchVertically)
					{
						// The running Design value keeps every delta, even when the result is not
						// positive and so is not applied. Example: DesignY 20, shrink by 50 gives
						// -30, which is not applied and Top stays 20; growing by 50 again gives
						// 20, which is applied.
						designingCanvasElement.DesignHeight += num;
						bool flag3 = designingCanvasElement.DesignHeight > 0.0;
						if (flag3)
						{
							frameworkElement.Height = designingCanvasElement.DesignHeight;
						}
					}
					bool flag4 = !DesigningCanvas.GetFixedY(frameworkElement);
					if (flag4)
					{
						designingCanvasElement.DesignY += num;
						bool flag5 = designingCanvasElement.DesignY > 0.0;
						if (flag5)
						{
							System.Windows.Controls.Canvas.SetTop(frameworkElement, designingCanvasElement.DesignY);
						}
					}
				}
				// Same handling as for height, on the horizontal axis, using StretchHorizontally
				// and FixedX.
				bool widthChanged = sizeInfo.WidthChanged && Math.Abs(sizeInfo.PreviousSize.Width) >= double.Epsilon;
				if (widthChanged)
				{
					bool flag6 = Math.Abs(sizeInfo.PreviousSize.Width) < double.Epsilon;
					if (flag6)
					{
						continue;
					}
					double num2 = sizeInfo.NewSize.Width - sizeInfo.PreviousSize.Width;
					bool stretchHorizontally = DesigningCanvas.GetStretchHorizontally(frameworkElement);
					if (stretchHorizontally)
					{
						designingCanvasElement.DesignWidth += num2;
						bool flag7 = designingCanvasElement.DesignWidth > 0.0;
						if (flag7)
						{
							frameworkElement.Width = designingCanvasElement.DesignWidth;
						}
					}
					bool flag8 = !DesigningCanvas.GetFixedX(frameworkElement);
					if (flag8)
					{
						designingCanvasElement.DesignX += num2;
						bool flag9 = designingCanvasElement.DesignX > 0.0;
						if (flag9)
						{
							System.Windows.Controls.Canvas.SetLeft(frameworkElement, designingCanvasElement.DesignX);
						}
					}
				}
				designingCanvasElement.IsFrozen = false;
			}
		}

		/// <summary>
		/// With a child selected in design mode, the arrow keys nudge it one unit. Every key press
		/// is marked handled, so children do not receive keys while something is selected.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			bool designMode = this.DesignMode;
			if (designMode)
			{
				bool flag = this.GetSelectedElement() == null;
				if (!flag)
				{
					switch (e.Key)
					{
					case Key.Left:
						System.Windows.Controls.Canvas.SetLeft(this.GetSelectedElement(), System.Windows.Controls.Canvas.GetLeft(this.GetSelectedElement()) - 1.0);
						break;
					case Key.Up:
						System.Windows.Controls.Canvas.SetTop(this.GetSelectedElement(), System.Windows.Controls.Canvas.GetTop(this.GetSelectedElement()) - 1.0);
						break;
					case Key.Right:
						System.Windows.Controls.Canvas.SetLeft(this.GetSelectedElement(), System.Windows.Controls.Canvas.GetLeft(this.GetSelectedElement()) + 1.0);
						break;
					case Key.Down:
						System.Windows.Controls.Canvas.SetTop(this.GetSelectedElement(), System.Windows.Controls.Canvas.GetTop(this.GetSelectedElement()) + 1.0);
						break;
					}
					// Re-reads the position so the stored start values keep up with the nudged
					// element.
					this.selectedLeft = System.Windows.Controls.Canvas.GetLeft(this.GetSelectedElement());
					this.selectedTop = System.Windows.Controls.Canvas.GetTop(this.GetSelectedElement());
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Expects selectedElement to be set. Stores the start position for UpdateDrag and adds a
		/// ResizeAdorner. Adds the element's extra grid rows as the definition at index 1, points
		/// the grid at the element's design and opens the popup.
		/// </summary>
		private void SelectElement()
		{
			this.selectedLeft = System.Windows.Controls.Canvas.GetLeft(this.GetSelectedElement());
			this.selectedTop = System.Windows.Controls.Canvas.GetTop(this.GetSelectedElement());
			this.adornerLayer = AdornerLayer.GetAdornerLayer(this.GetSelectedElement());
			this.adornerLayer.Add(new ResizeAdorner(this.GetSelectedElement()));
			IList list = DesigningCanvas.GetExtraPropertyNames(this.GetSelectedElement());
			bool flag = list.Count > 0;
			if (flag)
			{
				this.propertyGrid.PropertyDefinitions.Add(new PropertyDefinition
				{
					TargetProperties = list
				});
			}
			this.propertyGrid.SelectedObject = this.GetOrCreateElementDesign(this.GetSelectedElement());
			this.settingsPopup.IsOpen = true;
			// Takes focus back from the children to the canvas, so arrow keys reach
			// OnPreviewKeyDown.
			this.UpdateFocusability(true);
		}

		/// <summary>
		/// Does nothing when nothing is selected. Otherwise removes the first adorner on the
		/// element, which is the one SelectElement added, closes the popup and drops the
		/// per-element grid definition.
		/// </summary>
		private void ClearSelection()
		{
			bool flag = this.GetSelectedElement() == null;
			if (!flag)
			{
				Adorner[] adorners = this.adornerLayer.GetAdorners(this.GetSelectedElement());
				bool flag2 = adorners != null;
				if (flag2)
				{
					this.adornerLayer.Remove(adorners[0]);
				}
				this.settingsPopup.IsOpen = false;
				this.propertyGrid.SelectedObject = null;
				// The count is checked because SelectElement adds a second definition only when
				// the element has extra properties.
				bool flag3 = this.propertyGrid.PropertyDefinitions.Count > 1;
				if (flag3)
				{
					this.propertyGrid.PropertyDefinitions.RemoveAt(1);
				}
				this.SetSelectedElement(null);
			}
		}

		/// <summary>
		/// Clearing first closes any open popup and adorner before the mode changes.
		/// </summary>
		private void ApplyDesignMode(bool designMode)
		{
			this.ClearSelection();
			this.UpdateVisibilityBindings(designMode);
			this.UpdateFocusability(designMode);
			this.Background = (designMode ? Brushes.LightGray : Brushes.Transparent);
		}

		/// <summary>
		/// In design mode, visibility bindings are removed and every child is shown, so hidden
		/// children can still be found and edited. Leaving design mode binds each child back to its
		/// design's Visibility, creating designs where none exist.
		/// </summary>
		private void UpdateVisibilityBindings(bool designMode)
		{
			foreach (FrameworkElement frameworkElement in this.Children.OfType<FrameworkElement>())
			{
				if (designMode)
				{
					BindingOperations.ClearBinding(frameworkElement, System.Windows.UIElement.VisibilityProperty);
					frameworkElement.Visibility = Visibility.Visible;
				}
				else
				{
					frameworkElement.SetBinding(System.Windows.UIElement.VisibilityProperty, this.GetOrCreateElementDesign(frameworkElement), "Visibility", new DesigningCanvas.BoolToVisibilityConverter());
				}
			}
		}

		/// <summary>
		/// Children cannot take keyboard focus in design mode. Keyboard focus is then put on the
		/// canvas in either mode.
		/// </summary>
		private void UpdateFocusability(bool designMode)
		{
			foreach (FrameworkElement frameworkElement in from x in this.Children.OfType<FrameworkElement>()
			select x)
			{
				frameworkElement.Focusable = !designMode;
			}
			Keyboard.Focus(this);
		}

		/// <summary>
		/// Walks upward from the clicked object. It uses the visual tree for Visual and Visual3D
		/// nodes and the logical tree for anything else, such as text content elements. It stops at
		/// the first FrameworkElement that is a direct child of this canvas, and returns null if
		/// the walk reaches the root without finding one.
		/// </summary>
		private FrameworkElement FindChildElement(DependencyObject source)
		{
			FrameworkElement frameworkElement = null;
			while (source != null)
			{
				FrameworkElement frameworkElement2 = source as FrameworkElement;
				bool flag = frameworkElement2 != null;
				if (flag)
				{
					frameworkElement = frameworkElement2;
					bool flag2 = this.Children.Contains(frameworkElement);
					if (flag2)
					{
						break;
					}
				}
				bool flag3 = !(source is Visual) && !(source is Visual3D);
				if (flag3)
				{
					source = LogicalTreeHelper.GetParent(source);
				}
				else
				{
					source = VisualTreeHelper.GetParent(source);
				}
			}
			return source as FrameworkElement;
		}

		/// <summary>
		/// Lists the design properties to show in the grid for an element's Show flags. FontSize
		/// and the brushes repeat when several flags are set. An empty list means no extra
		/// definition is added.
		/// </summary>
		private static IList GetExtraPropertyNames(UIElement e)
		{
			List<string> list = new List<string>();
			bool showButtonSettings = DesigningCanvas.GetShowButtonSettings(e);
			if (showButtonSettings)
			{
				list.AddRange(new string[]
				{
					"Background",
					"Foreground",
					"FontSize",
					"Content"
				});
			}
			bool showColoredTextBlockSettings = DesigningCanvas.GetShowColoredTextBlockSettings(e);
			if (showColoredTextBlockSettings)
			{
				list.AddRange(new string[]
				{
					"PositiveColor",
					"PositiveBackground",
					"NegativeColor",
					"NegativeBackground",
					"ZeroColor",
					"ZeroBackground",
					"FontSize"
				});
			}
			bool showVolumeButtonSettings = DesigningCanvas.GetShowVolumeButtonSettings(e);
			if (showVolumeButtonSettings)
			{
				list.AddRange(new string[]
				{
					"Background",
					"Foreground",
					"FontSize",
					"Volume"
				});
			}
			return list;
		}

		/// <summary>
		/// Stretch and Show* flags default to false, and the Fixed flags default to true, so a
		/// child neither moves nor resizes with the canvas unless it opts in.
		/// </summary>
		public static readonly DependencyProperty StretchHorizontallyProperty = DependencyProperty.RegisterAttached("StretchHorizontally", typeof(bool), typeof(DesigningCanvas), new UIPropertyMetadata(false));

		public static readonly DependencyProperty StretchVerticallyProperty = DependencyProperty.RegisterAttached("StretchVertically", typeof(bool), typeof(DesigningCanvas), new UIPropertyMetadata(false));

		public static readonly DependencyProperty FixedXProperty = DependencyProperty.RegisterAttached("FixedX", typeof(bool), typeof(DesigningCanvas), new UIPropertyMetadata(true));

		public static readonly DependencyProperty FixedYProperty = DependencyProperty.RegisterAttached("FixedY", typeof(bool), typeof(DesigningCanvas), new UIPropertyMetadata(true));

		public static readonly DependencyProperty ShowButtonSettingsProperty = DependencyProperty.RegisterAttached("ShowButtonSettings", typeof(bool), typeof(DesigningCanvas), new UIPropertyMetadata(false));

		public static readonly DependencyProperty ShowColoredTextBlockSettingsProperty = DependencyProperty.RegisterAttached("ShowColoredTextBlockSettings", typeof(bool), typeof(DesigningCanvas), new UIPropertyMetadata(false));

		public static readonly DependencyProperty ShowVolumeButtonSettingsProperty = DependencyProperty.RegisterAttached("ShowVolumeButtonSettings", typeof(bool), typeof(DesigningCanvas), new UIPropertyMetadata(false));

		/// <summary>
		/// Bound two-way by default; changes go to OnDesignModeChanged.
		/// </summary>
		public static readonly DependencyProperty DesignModeProperty = DependencyProperty.Register("DesignMode", typeof(bool), typeof(DesigningCanvas), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(DesigningCanvas.OnDesignModeChanged)));

		/// <summary>
		/// Maps each child instance to its design object. BindElement adds or replaces the entries,
		/// and SaveSettings and ResetBrushes read them.
		/// </summary>
		private readonly Dictionary<FrameworkElement, DesigningCanvasElement> elementDesigns = new Dictionary<FrameworkElement, DesigningCanvasElement>();

		/// <summary>
		/// The layer that the current ResizeAdorner was added to, reused by ClearSelection to
		/// remove it.
		/// </summary>
		private AdornerLayer adornerLayer;

		/// <summary>
		/// The pointer position at the start of the drag, in canvas coordinates.
		/// </summary>
		private Point mouseDownPosition;

		private bool isDragging;

		/// <summary>
		/// The selected child's Left and Top when it was selected or last nudged, which is the base
		/// for the drag offset.
		/// </summary>
		private double selectedLeft;

		private double selectedTop;

		private readonly Popup settingsPopup;

		private readonly PropertyGrid propertyGrid;

		private FrameworkElement selectedElement;

		/// <summary>
		/// Converts the design's ElementVisibility to Visibility. Going back, both Hidden and
		/// Collapsed become Hidden.
		/// </summary>
		private sealed class BoolToVisibilityConverter : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return ((ElementVisibility)value == ElementVisibility.Visible) ? Visibility.Visible : Visibility.Hidden;
			}

			public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			{
				return ((Visibility)value == Visibility.Visible) ? ElementVisibility.Visible : ElementVisibility.Hidden;
			}
		}
	}
}
