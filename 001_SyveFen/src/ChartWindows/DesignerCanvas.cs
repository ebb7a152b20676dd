/*
 * A WPF canvas that lets the user rearrange its direct children at run time while DesignMode is
 * on, and keeps each child's layout and look in a per-child DesigningCanvasElement settings
 * object. Mouse handlers select a child, attach a ResizeAdorner, open a property-grid popup on its
 * settings and drag it by moving Canvas.Left/Top, while arrow keys nudge it one unit at a time.
 * Settings objects are built on demand from the child's current values and bound back onto the
 * child, and GetSettings/ApplySettings export and restore them by element name. When the canvas
 * itself resizes, children can grow with it or shift by the same amount, as chosen by attached
 * boolean flags that also pick which extra bindings and grid rows a child gets.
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
using SyveFen.Layouts;
using OBVENO.Common;
using OBVENO.View;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace ChartWindows
{
    internal sealed class DesignerCanvas : Canvas
    {
        /// <summary>
        /// Maps each child to the settings object bound to it; entries are added or replaced only
        /// in BindElement, so every key here has had its bindings set up.
        /// </summary>
        private readonly Dictionary<FrameworkElement, DesigningCanvasElement> elementSettings = new Dictionary<FrameworkElement, DesigningCanvasElement>();
        /// <summary>
        /// The adorner layer found for the last selection; ClearSelection reuses it to remove that
        /// selection's adorner.
        /// </summary>
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Pointer position in canvas coordinates at the mouse-down that started the current drag.
        /// </summary>
        private Point dragStart;
        private bool isDragging;
        /// <summary>
        /// Canvas Left/Top of the selected element, taken when it is selected and refreshed after
        /// each key nudge; both the drag offset and the nudge steps are computed from these rather
        /// than from the live position.
        /// </summary>
        private double selectedX;
        private double selectedY;
        private readonly Popup propertiesPopup;
        private readonly global::Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid propertyGrid;

        public DesignerCanvas()
        {
            // Needed so LockChildrenFocus can move keyboard focus onto the canvas and arrow keys
            // reach OnPreviewKeyDown.
            Focusable = true;

            // With AutoGenerateProperties off, the grid shows only the names listed in
            // PropertyDefinitions.
            propertyGrid = new global::Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid
            {
                ShowSearchBox = false,
                ShowAdvancedOptions = false,
                ShowSortOptions = false,
                ShowTitle = false,
                IsCategorized = false,
                ShowSummary = false,
                AutoGenerateProperties = false
            };
            // This first definition holds the names shown for every element and stays for the
            // canvas lifetime; ShowSelection may add a second, type-specific one at index 1, which
            // ClearSelection removes.
            propertyGrid.PropertyDefinitions.Add(new PropertyDefinition
            {
                TargetProperties = new List<string>()
                {
                    ResourceStrings.LookupString(-1879461209),
                    ResourceStrings.LookupString(-1879461206),
                    ResourceStrings.LookupString(-1879461219),
                    ResourceStrings.LookupString(-1879461261),
                    ResourceStrings.LookupString(-1879464716),
                    ResourceStrings.LookupString(-1879461269),
                    ResourceStrings.LookupString(-1879461293),
                    ResourceStrings.LookupString(-1879461305),
                    ResourceStrings.LookupString(-1879461302),
                }
            });

            // Opens beside the canvas, not the selected element, and StaysOpen keeps it up on
            // outside clicks, so only ShowSelection and ClearSelection open and close it.
            propertiesPopup = new Popup
            {
                Child = propertyGrid,
                Width = 300,
                PlacementTarget = this,
                Placement = PlacementMode.Right,
                StaysOpen = true,
                HorizontalOffset = 5.0
            };
        }

        /// <summary>
        /// Attached flags set per child. Stretch flags default to false and Fixed flags to true, so
        /// by default a child neither resizes nor moves when the canvas size changes.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StretchHorizontallyProperty = DependencyProperty.RegisterAttached(ResourceStrings.LookupString(-1879461219), typeof(bool), typeof(DesignerCanvas), new UIPropertyMetadata(false));
        public static readonly System.Windows.DependencyProperty StretchVerticallyProperty = DependencyProperty.RegisterAttached(ResourceStrings.LookupString(-1879461261), typeof(bool), typeof(DesignerCanvas), new UIPropertyMetadata(false));
        public static readonly System.Windows.DependencyProperty FixedXProperty = DependencyProperty.RegisterAttached(ResourceStrings.LookupString(-1879461209), typeof(bool), typeof(DesignerCanvas), new UIPropertyMetadata(true));
        public static readonly System.Windows.DependencyProperty FixedYProperty = DependencyProperty.RegisterAttached(ResourceStrings.LookupString(-1879461206), typeof(bool), typeof(DesignerCanvas), new UIPropertyMetadata(true));

        /// <summary>
        /// These flags select which extra settings are copied, bound and shown in the grid; each
        /// one assumes the child is of the matching control type.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowButtonSettingsProperty = DependencyProperty.RegisterAttached(ResourceStrings.LookupString(-1879461319), typeof(bool), typeof(DesignerCanvas), new UIPropertyMetadata(false));
        public static readonly System.Windows.DependencyProperty ShowColoredTextBlockSettingsProperty = DependencyProperty.RegisterAttached(ResourceStrings.LookupString(-1879461360), typeof(bool), typeof(DesignerCanvas), new UIPropertyMetadata(false));
        public static readonly System.Windows.DependencyProperty ShowVolumeButtonSettingsProperty = DependencyProperty.RegisterAttached(ResourceStrings.LookupString(-1879460355), typeof(bool), typeof(DesignerCanvas), new UIPropertyMetadata(false));

        /// <summary>
        /// The `is true` pattern makes every getter return false for a null element, and the
        /// setters do nothing on null.
        /// </summary>
        public static bool GetStretchHorizontally(UIElement e) => e?.GetValue(StretchHorizontallyProperty) is true;

        public static void SetStretchHorizontally(UIElement e, bool value) => e?.SetValue(StretchHorizontallyProperty, value);

        public static bool GetStretchVertically(UIElement e) => e?.GetValue(StretchVerticallyProperty) is true;

        public static void SetStretchVertically(UIElement e, bool value) => e?.SetValue(StretchVerticallyProperty, value);

        public static bool GetFixedX(UIElement e) => e?.GetValue(FixedXProperty) is true;

        public static void SetFixedX(UIElement e, bool value) => e?.SetValue(FixedXProperty, value);

        public static bool GetFixedY(UIElement e) => e?.GetValue(FixedYProperty) is true;

        public static void SetFixedY(UIElement e, bool value) => e?.SetValue(FixedYProperty, value);

        public static bool GetShowButtonSettings(UIElement e) => e?.GetValue(ShowButtonSettingsProperty) is true;

        public static void SetShowButtonSettings(UIElement e, bool value) => e?.SetValue(ShowButtonSettingsProperty, value);

        public static bool GetShowColoredTextBlockSettings(UIElement e) => e?.GetValue(ShowColoredTextBlockSettingsProperty) is true;

        public static void SetShowColoredTextBlockSettings(UIElement e, bool value) => e?.SetValue(ShowColoredTextBlockSettingsProperty, value);

        public static bool GetShowVolumeButtonSettings(UIElement e) => e?.GetValue(ShowVolumeButtonSettingsProperty) is true;

        public static void SetShowVolumeButtonSettings(UIElement e, bool value) => e?.SetValue(ShowVolumeButtonSettingsProperty, value);

        /// <summary>
        /// Two-way by default so a bound view-model flag follows changes made here; every change
        /// runs ApplyDesignMode.
        /// </summary>
        public static readonly DependencyProperty DesignModeProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879460386), typeof(bool), typeof(DesignerCanvas), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DesignModeChangedCallback));

        private static void DesignModeChangedCallback(DependencyObject e, DependencyPropertyChangedEventArgs args) => ((DesignerCanvas)e).ApplyDesignMode((bool)args.NewValue);

        public bool DesignMode
        {
            get => (bool)GetValue(DesignModeProperty);
            set => SetValue(DesignModeProperty, value);
        }

        /// <summary>
        /// The child currently selected in design mode, or null; always a direct child found
        /// through FindChildElement.
        /// </summary>
        private FrameworkElement selectedElement;

        public FrameworkElement GetSelectedElement() => selectedElement;

        private void SetSelectedElement(FrameworkElement e) => selectedElement = e;

        /// <summary>
        /// Records g as the element's settings, replacing any earlier entry, then binds the
        /// element's Canvas position, size, visibility and the four layout flags to properties of
        /// g. The extra blocks add appearance bindings according to the Show flags; several flags
        /// on one element each rebind FontSize, and the last one set wins.
        /// </summary>
        private void BindElement(FrameworkElement e, DesigningCanvasElement g)
        {
            elementSettings[e] = g;
            e.SetBinding(Canvas.LeftProperty, g, ResourceStrings.LookupString(-1879464716));
            e.SetBinding(Canvas.TopProperty, g, ResourceStrings.LookupString(-1879461269));
            e.SetBinding(WidthProperty, g, ResourceStrings.LookupString(-1879461293));
            e.SetBinding(HeightProperty, g, ResourceStrings.LookupString(-1879461305));
            e.SetBinding(VisibilityProperty, g, ResourceStrings.LookupString(-1879461302), new DesignerCanvas.VisibilityConverter());

            e.SetBinding(FixedXProperty, g, ResourceStrings.LookupString(-1879461209));
            e.SetBinding(FixedYProperty, g, ResourceStrings.LookupString(-1879461206));
            e.SetBinding(StretchHorizontallyProperty, g, ResourceStrings.LookupString(-1879461219));
            e.SetBinding(StretchVerticallyProperty, g, ResourceStrings.LookupString(-1879461261));

            if (GetShowButtonSettings(e))
            {
                g.Background.Bind(e, ContentControl.BackgroundProperty);
                g.Foreground.Bind(e, ContentControl.ForegroundProperty);
                e.SetBinding(Control.FontSizeProperty, g, ResourceStrings.LookupString(-1879460403));
                e.SetBinding(ContentControl.ContentProperty, g, ResourceStrings.LookupString(-1879460418));
            }

            if (GetShowColoredTextBlockSettings(e))
            {
                e.SetBinding(ValueDisplay.PositiveColorProperty, g, ResourceStrings.LookupString(-1879452148));
                e.SetBinding(ValueDisplay.PositiveBackgroundProperty, g, ResourceStrings.LookupString(-1879451185));
                e.SetBinding(ValueDisplay.NegativeColorProperty, g, ResourceStrings.LookupString(-1879451144));
                e.SetBinding(ValueDisplay.NegativeBackgroundProperty, g, ResourceStrings.LookupString(-1879451226));
                e.SetBinding(ValueDisplay.ZeroColorProperty, g, ResourceStrings.LookupString(-1879452132));
                e.SetBinding(ValueDisplay.ZeroBackgroundProperty, g, ResourceStrings.LookupString(-1879451180));
                e.SetBinding(Control.FontSizeProperty, g, ResourceStrings.LookupString(-1879460403));
            }

            if (GetShowVolumeButtonSettings(e))
            {
                g.Background.Bind(e, ContentControl.BackgroundProperty);
                g.Foreground.Bind(e, ContentControl.ForegroundProperty);
                e.SetBinding(Control.FontSizeProperty, g, ResourceStrings.LookupString(-1879460403));
                e.SetBinding(VolumeCell.VolumeProperty, g, ResourceStrings.LookupString(-1879465703));
            }
        }

        /// <summary>
        /// Snapshots the element's current state into a new settings object. Left, Top, Width and
        /// Height are read as they stand, so an element without explicit values yields NaN there,
        /// as WPF returns for unset values. The casts require each Show flag to sit on a matching
        /// control type, otherwise InvalidCastException is thrown; button content must be a string
        /// or null.
        /// </summary>
        private DesigningCanvasElement CreateElementSettings(FrameworkElement e)
        {
            var g = new DesigningCanvasElement()
            {
                Name = e.Name,
                FixedX = GetFixedX(e),
                FixedY = GetFixedY(e),
                StretchHorizontally = GetStretchHorizontally(e),
                StretchVertically = GetStretchVertically(e),
                X = GetLeft(e),
                Y = GetTop(e),
                Width = e.Width,
                Height = e.Height,
                Visibility = e.Visibility == Visibility.Visible ? ElementVisibility.Visible : ElementVisibility.Hidden
            };

            if (GetShowButtonSettings(e))
            {
                var control = (ContentControl)e;
                g.Background.Brush = control.Background;
                g.Foreground.Brush = control.Foreground;
                g.FontSize = control.FontSize;
                g.Content = (string)control.Content;
            }

            if (GetShowColoredTextBlockSettings(e))
            {
                var control = (ValueDisplay)e;
                g.PositiveColor = control.PositiveColor;
                g.PositiveBackground = control.PositiveBackground;
                g.NegativeColor = control.NegativeColor;
                g.NegativeBackground = control.NegativeBackground;
                g.ZeroColor = control.ZeroColor;
                g.ZeroBackground = control.ZeroBackground;
                g.FontSize = control.FontSize;
            }

            if (GetShowVolumeButtonSettings(e))
            {
                var control = (VolumeCell)e;
                g.Background.Brush = control.Background;
                g.Foreground.Brush = control.Foreground;
                g.FontSize = control.FontSize;
                g.Volume = control.Volume;
            }

            return g;
        }

        /// <summary>
        /// Returns the cached settings for the element, or builds them from its current values and
        /// binds them once, so later calls reuse the same object.
        /// </summary>
        private DesigningCanvasElement GetElementSettings(FrameworkElement e)
        {
            var g = elementSettings.TryGetValue(e);

            if (g != null)
                return g;

            g = CreateElementSettings(e);
            BindElement(e, g);

            return g;
        }

        /// <summary>
        /// Returns whether the event is consumed. Outside design mode the click passes through
        /// untouched. The selection is cleared before the self-check so clicking empty canvas
        /// deselects. A click inside a child that resolves to no direct child still returns true,
        /// swallowing the click with nothing selected.
        /// </summary>
        public bool HandleMouseDown(DependencyObject e, Point g)
        {
            if (e == null)
                throw new ArgumentNullException(ResourceStrings.LookupString(-1879460448));

            if (!DesignMode)
                return false;

            ClearSelection();

            if (Equals(e, this))
                return false;

            // Dragging is armed before the target is resolved; HandleMouseMove ignores it while
            // nothing is selected.
            isDragging = true;
            dragStart = g;
            SetSelectedElement(FindChildElement(e));

            if (GetSelectedElement() == null)
                return true;

            ShowSelection();

            return true;
        }

        /// <summary>
        /// Returns true only when it ends a drag started in design mode, so unrelated mouse-ups are
        /// left unhandled.
        /// </summary>
        public bool HandleMouseUp()
        {
            if (!DesignMode)
                return false;

            if (!isDragging)
                return false;

            isDragging = false;

            return true;
        }

        public void HandleMouseMove(Point e)
        {
            if (!DesignMode)
                return;

            if (!isDragging)
                return;

            if (GetSelectedElement() == null)
                return;

            // Keeps the pointer's offset inside the element constant. Example: element at Left 100
            // picked at X 130 (offset 30); with the pointer at 150 the new Left is 150 - (130 -
            // 100) = 120.
            SetTop(GetSelectedElement(), e.Y - (dragStart.Y - selectedY));
            SetLeft(GetSelectedElement(), e.X - (dragStart.X - selectedX));
        }

        /// <summary>
        /// Collects the settings of named children in Children order; children never given settings
        /// are left out.
        /// </summary>
        public DesigningCanvasSettings GetSettings()
        {
            var result = new DesigningCanvasSettings();

            foreach (var fe in Children.OfType<FrameworkElement>())
            {
                if (fe.Name == null)
                    continue;

                var dce = elementSettings.TryGetValue(fe);

                if (dce != null)
                    result.Elements.Add(dce);
            }

            return result;
        }

        /// <summary>
        /// Entries with blank names are dropped, and two entries with the same name make
        /// ToDictionary throw ArgumentException. Every child is then rebound to its saved entry, or
        /// to fresh settings taken from its current values when none matches.
        /// </summary>
        public void ApplySettings(DesigningCanvasSettings e)
        {
            var le = e.Elements
                .Where(_ => !string.IsNullOrWhiteSpace(_.Name))
                .ToDictionary(_ => _.Name);

            foreach (var fe in Children.OfType<FrameworkElement>())
                BindElement(fe, le.TryGetValue(fe.Name) ?? CreateElementSettings(fe));

            ResetBrushes();
        }

        /// <summary>
        /// Calls ResetBrush on both brushes of every tracked settings object; children without
        /// settings are not touched.
        /// </summary>
        public void ResetBrushes()
        {
            foreach (var dce in elementSettings.Values)
            {
                dce.Background.ResetBrush();
                dce.Foreground.ResetBrush();
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // The source is the element that raised the event, which HandleMouseDown walks up to a
            // direct child; handling it in the preview phase stops the children from acting on the
            // click in design mode.
            e.Handled = HandleMouseDown(e.Source as DependencyObject, Mouse.GetPosition(this));
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            e.Handled = HandleMouseUp();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            HandleMouseMove(Mouse.GetPosition(this));
        }

        /// <summary>
        /// Ends a drag whose button was released while the pointer was outside the canvas, since
        /// that mouse-up never reached this control.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (!DesignMode)
                return;

            if (!isDragging)
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                HandleMouseUp();
        }

        /// <summary>
        /// Applies the canvas size change to each child through its settings, creating them if
        /// needed. The Design values accumulate every delta even when not applied, so a shrink
        /// below zero is undone by a later equal grow. Example: DesignHeight 50, canvas shrinks by
        /// 80 to give -30 with Height left at 50; growing by 80 gives 50 again and it is applied.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo e)
        {
            base.OnRenderSizeChanged(e);

            foreach (object element in Children)
            {
                if (!(element is FrameworkElement fe))
                    return;

                var dce = GetElementSettings(fe);

                // Held true only while the Design values and the element are adjusted, and set
                // back to false at the end of each pass.
                dce.IsFrozen = true;

                // Skipped when the previous height is zero, so the first layout from nothing moves
                // no child. Example: height 400 to 450 gives delta 50; a child not fixed on Y with
                // DesignY 300 moves to Top 350, and a vertically stretching one grows by 50.
                if (e.HeightChanged && Math.Abs(e.PreviousSize.Height) >= double.Epsilon)
                {
                    if (Math.Abs(e.PreviousSize.Height) < double.Epsilon)
                        continue;

                    var deltaHeight = e.NewSize.Height - e.PreviousSize.Height;

                    if (GetStretchVertically(fe))
                    {
                        dce.DesignHeight += deltaHeight;

                        // Non-positive results are kept in the settings but not written to the
                        // element.
                        if (dce.DesignHeight > 0)
                            fe.Height = dce.DesignHeight;
                    }

                    if (!GetFixedY(fe))
                    {
                        dce.DesignY += deltaHeight;

                        if (dce.DesignY > 0)
                            SetTop(fe, dce.DesignY);
                    }
                }

                // Same rules as the height branch, applied to width with DesignWidth and DesignX
                // and fixed on X.
                if (e.WidthChanged && Math.Abs(e.PreviousSize.Width) >= double.Epsilon)
                {
                    if (Math.Abs(e.PreviousSize.Width) < double.Epsilon)
                        continue;

                    var deltaWidth = e.NewSize.Width - e.PreviousSize.Width;

                    if (GetStretchHorizontally(fe))
                    {
                        dce.DesignWidth += deltaWidth;

                        if (dce.DesignWidth > 0)
                            fe.Width = dce.DesignWidth;
                    }

                    if (!GetFixedX(fe))
                    {
                        dce.DesignX += deltaWidth;

                        if (dce.DesignX > 0)
                            SetLeft(fe, dce.DesignX);
                    }
                }

                dce.IsFrozen = false;
            }
        }

        /// <summary>
        /// Maps only Visible to Visible; every other value, Collapsed included, becomes Hidden on
        /// the way back, and every non-Visible setting becomes Hidden on the element.
        /// </summary>
        private sealed class VisibilityConverter : IValueConverter
        {
            public object Convert(object e, Type g, object i, CultureInfo o) => ((ElementVisibility)e) == ElementVisibility.Visible ? Visibility.Visible : Visibility.Hidden;

            public object ConvertBack(object e, Type g, object i, CultureInfo o) => ((Visibility)e) == Visibility.Visible ? ElementVisibility.Visible : ElementVisibility.Hidden;
        }

        /// <summary>
        /// Arrow keys move the selection one unit from the stored position, then the stored
        /// position is re-read from the element. Example: Left 100, Right gives 101. Any key
        /// pressed while an element is selected in design mode is marked handled, not just the
        /// arrows.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (!DesignMode)
                return;

            if (GetSelectedElement() == null)
                return;

            switch (e.Key)
            {
                case Key.Left:
                    SetLeft(GetSelectedElement(), selectedX - 1);
                    break;
                case Key.Up:
                    SetTop(GetSelectedElement(), selectedY - 1);
                    break;
                case Key.Right:
                    SetLeft(GetSelectedElement(), selectedX + 1);
                    break;
                case Key.Down:
                    SetTop(GetSelectedElement(), selectedY + 1);
                    break;
            }

            selectedX = GetLeft(GetSelectedElement());
            selectedY = GetTop(GetSelectedElement());

            e.Handled = true;
        }

        /// <summary>
        /// Requires a selected element. Stores its start position, adds a ResizeAdorner, adds a
        /// second grid definition when the element has type-specific names, points the grid at its
        /// settings (creating and binding them on first use) and locks child focus so keys reach
        /// the canvas.
        /// </summary>
        private void ShowSelection()
        {
            selectedX = GetLeft(GetSelectedElement());
            selectedY = GetTop(GetSelectedElement());

            adornerLayer = AdornerLayer.GetAdornerLayer(GetSelectedElement());
            adornerLayer.Add(new ResizeAdorner(GetSelectedElement()));

            var targetProperties = GetTargetProperties(GetSelectedElement());

            if (targetProperties.Count > 0)
            {
                propertyGrid.PropertyDefinitions.Add(new PropertyDefinition
                {
                    TargetProperties = targetProperties
                });
            }

            propertyGrid.SelectedObject = GetElementSettings(GetSelectedElement());
            propertiesPopup.IsOpen = true;
            LockChildrenFocus(true);
        }

        /// <summary>
        /// Removes the first adorner found on the selected element, closes the popup, detaches the
        /// grid and drops the type-specific definition, leaving only the shared one at index 0.
        /// </summary>
        private void ClearSelection()
        {
            if (GetSelectedElement() == null)
                return;

            var adorners = adornerLayer.GetAdorners(GetSelectedElement());

            if (adorners != null)
                adornerLayer.Remove(adorners[0]);

            propertiesPopup.IsOpen = false;
            propertyGrid.SelectedObject = null;

            if (propertyGrid.PropertyDefinitions.Count > 1)
                propertyGrid.PropertyDefinitions.RemoveAt(1);

            SetSelectedElement(null);
        }

        /// <summary>
        /// Clearing the selection first makes sure no adorner or popup survives a switch out of
        /// design mode.
        /// </summary>
        private void ApplyDesignMode(bool designMode)
        {
            ClearSelection();
            UpdateChildrenVisibility(designMode);
            LockChildrenFocus(designMode);
            Background = designMode ? Brushes.LightGray : Brushes.Transparent;
        }

        /// <summary>
        /// In design mode the visibility binding is cleared and every child shown, so hidden
        /// children can still be placed; leaving design mode rebinds visibility to the settings,
        /// creating them where absent.
        /// </summary>
        private void UpdateChildrenVisibility(bool e)
        {
            foreach (var element in Children.OfType<FrameworkElement>())
            {
                if (e)
                {
                    BindingOperations.ClearBinding(element, VisibilityProperty);
                    element.Visibility = Visibility.Visible;
                }
                else
                {
                    element.SetBinding(VisibilityProperty, GetElementSettings(element), ResourceStrings.LookupString(-1879461302), new DesignerCanvas.VisibilityConverter());
                }
            }
        }

        /// <summary>
        /// Children cannot take focus while locked; the canvas always takes keyboard focus at the
        /// end, in both cases.
        /// </summary>
        private void LockChildrenFocus(bool e)
        {
            foreach (var element in Children.OfType<FrameworkElement>())
                element.Focusable = !e;

            Keyboard.Focus(this);
        }

        /// <summary>
        /// Walks up from the hit source to the first FrameworkElement that is a direct child of
        /// this canvas. Visual and Visual3D nodes use the visual parent and other nodes the logical
        /// parent, since non-visual content elements have no visual parent. Returns null when the
        /// root is passed without a match.
        /// </summary>
        private FrameworkElement FindChildElement(DependencyObject e)
        {
            FrameworkElement fe = null;

            while (e != null)
            {
                fe = e as FrameworkElement;

                if (fe != null)
                    if (Children.Contains(fe))
                        break;

                e = e is Visual || e is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(e)
                    : LogicalTreeHelper.GetParent(e);
            }

            return e as FrameworkElement;
        }

        /// <summary>
        /// Builds the type-specific grid names from the element's Show flags, in flag order; an
        /// element with none set yields an empty list and ShowSelection adds no second definition.
        /// </summary>
        private static IList GetTargetProperties(UIElement e)
        {
            var result = new List<string>();

            if (GetShowButtonSettings(e))
            {
                result.AddRange(new[]
                {
                    ResourceStrings.LookupString(-1879460459),
                    ResourceStrings.LookupString(-1879460476),
                    ResourceStrings.LookupString(-1879460403),
                    ResourceStrings.LookupString(-1879460418)
                });
            }

            if (GetShowColoredTextBlockSettings(e))
            {
                result.AddRange(new[]
                {
                    ResourceStrings.LookupString(-1879452148),
                    ResourceStrings.LookupString(-1879451185),
                    ResourceStrings.LookupString(-1879451144),
                    ResourceStrings.LookupString(-1879451226),
                    ResourceStrings.LookupString(-1879452132),
                    ResourceStrings.LookupString(-1879451180),
                    ResourceStrings.LookupString(-1879460403)
                });
            }

            if (GetShowVolumeButtonSettings(e))
            {
                result.AddRange(new[]
                {
                    ResourceStrings.LookupString(-1879460459),
                    ResourceStrings.LookupString(-1879460476),
                    ResourceStrings.LookupString(-1879460403),
                    ResourceStrings.LookupString(-1879465703)
                });
            }

            return result;
        }
    }
}
