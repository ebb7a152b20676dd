using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls.Primitives;

internal sealed class ResizeAdorner : Adorner
{
    // Resizing adorner uses Thumbs for visual elements.
    // The Thumbs have built-in mouse input handling.
    Thumb topLeft, topRight, bottomLeft, bottomRight;

    // To store and manage the adorner's visual children.
    VisualCollection visualChildren;

    // Initialize the ResizeAdorner.
    public ResizeAdorner(UIElement adornedElement)
        : base(adornedElement)
    {
        visualChildren = new VisualCollection(this);

        // Call a helper method to initialize the Thumbs
        // with a customized cursors.
        BuildAdornerCorner(ref topLeft, Cursors.SizeNWSE);
        BuildAdornerCorner(ref topRight, Cursors.SizeNESW);
        BuildAdornerCorner(ref bottomLeft, Cursors.SizeNESW);
        BuildAdornerCorner(ref bottomRight, Cursors.SizeNWSE);

        // Listen for DragDelta event fired by the Thumbs.
        bottomLeft.DragDelta += new DragDeltaEventHandler((sender, args) =>
        {
            // Bottom-left corner: the height grows downward, while the width changes from the
            // left, so the left edge moves by the width change to keep the right edge fixed.
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;

            if (element == null || thumb == null)
                return;

            // Sizes must be explicit before reading Width and Height, since an unset size is NaN
            // and would spread NaN into the math.
            SetInitialSize(element);

            // Change the element's height.
            element.Height = Math.Max(args.VerticalChange + element.Height, thumb.DesiredSize.Height);

            // Change the element's width and left edge.
            var width = element.Width;
            // Dragging left (a negative change) widens the element; the thumb's desired width is
            // the floor.
            var Twidth = Math.Max((element).Width - args.HorizontalChange,
                                                  thumb.DesiredSize.Width);
            var left = Canvas.GetLeft(element);
            element.Width = Twidth;
            Canvas.SetLeft(element, left - (Twidth - width));
        });

        bottomRight.DragDelta += new DragDeltaEventHandler(onDragDelta);

        // Listen for DragDelta event on TopLeft Thumb.
        topLeft.DragDelta += new DragDeltaEventHandler((sender, args) =>
        {
            var element = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;

            if (element == null || thumb == null)
                return;

            SetInitialSize(element);

            // Change the element's width and left edge.
            var width = element.Width;
            // Top-left corner moves both the left and top edges so the bottom-right corner stays
            // in place.
            var Twidth = Math.Max(element.Width - args.HorizontalChange, thumb.DesiredSize.Width);

            var left = Canvas.GetLeft(element);
            element.Width = Twidth;
            Canvas.SetLeft(element, left - (Twidth - width));

            // Change the element's height and top edge.
            var height = element.Height;
            // The height is clamped before the offset is worked out, so at the minimum the top
            // edge stops moving too.
            var TheigHT = Math.Max(element.Height - args.VerticalChange, thumb.DesiredSize.Height);

            var top = Canvas.GetTop(element);
            element.Height = TheigHT;

            Canvas.SetTop(element, top - (TheigHT - height));
        });

        // Listen for DragDelta event on TopRight Thumb.
        topRight.DragDelta += new DragDeltaEventHandler(topRight_DragDelta);
    }

    void onDragDelta(object sender, DragDeltaEventArgs args)
    {
        FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
        Thumb adorner = sender as Thumb;

        if (adornedElement == null || adorner == null)
            return;

        SetInitialSize(adornedElement);

        _ = adornedElement.Parent;

        // Change the size by the amount the user drags the mouse, as long as it's larger 
        // than the thumb's size.
        adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, adorner.DesiredSize.Width);
        adornedElement.Height = Math.Max(args.VerticalChange + adornedElement.Height, adorner.DesiredSize.Height);
    }

    // Handler for DragDelta event on TopRight Thumb.
    void topRight_DragDelta(object sender, DragDeltaEventArgs args)
    {
        FrameworkElement adornedElement = AdornedElement as FrameworkElement;
        Thumb adorner = sender as Thumb;

        if (adornedElement == null || adorner == null)
            return;

        _ = adornedElement.Parent;

        SetInitialSize(adornedElement);

        // Change the size by the amount the user drags the mouse, as long as it's larger 
        // than the thumb's size.
        adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, adorner.DesiredSize.Width);

        // Change the element's height and top edge.
        var height = adornedElement.Height;
        // Top-right corner: the width grows to the right, and height changes move the top edge,
        // keeping the bottom fixed.
        var Theight = Math.Max(adornedElement.Height - args.VerticalChange, adorner.DesiredSize.Height);

        var top = Canvas.GetTop(adornedElement);
        adornedElement.Height = Theight;
        Canvas.SetTop(adornedElement, top - (Theight - height));
    }

    // Arrange the Adorners.
    protected override Size ArrangeOverride(Size finalSize)
    {
        double desiredWidth = AdornedElement.DesiredSize.Width;
        double desiredHeight = AdornedElement.DesiredSize.Height;

        // adornerWidth & adornerHeight are used for placement as well.
        double adornerWidth = this.DesiredSize.Width;
        double adornerHeight = this.DesiredSize.Height;

        // Each thumb is centred on its corner, so half of it lies outside the adorned element.
        topLeft.Arrange(new Rect(-adornerWidth / 2,
            -adornerHeight / 2, adornerWidth, adornerHeight));
        topRight.Arrange(new Rect(desiredWidth - adornerWidth / 2,
            -adornerHeight / 2, adornerWidth, adornerHeight));
        bottomLeft.Arrange(new Rect(-adornerWidth / 2,
            desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));
        bottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2,
            desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));

        // Return the final size.
        return finalSize;
    }

    // Helper method to instantiate the corner Thumbs, set the Cursor property, 
    // set some appearance properties, and add the elements to the visual tree.
    void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
    {
        // Returns early when the thumb already exists, so a second call never adds a duplicate
        // child.
        if (cornerThumb != null)
            return;

        cornerThumb = new Thumb
        {
            Cursor = customizedCursor,
            Height = 10,
            Width = 10,
            Opacity = 0.4,
            Background = new SolidColorBrush(Colors.MediumBlue)
        };

        visualChildren.Add(cornerThumb);
    }

    void SetInitialSize(FrameworkElement element)
    {
        // NaN never equals itself under ==, so Equals is what catches an unset (auto) size here.
        if (element.Width.Equals(Double.NaN))
            element.Width = element.DesiredSize.Width;

        if (element.Height.Equals(Double.NaN))
            element.Height = element.DesiredSize.Height;

        FrameworkElement parent = element.Parent as FrameworkElement;
        if (parent != null)
        {
            // The maximum size is limited to the parent's current actual size, so the element
            // can't be dragged larger than its container.
            element.MaxHeight = parent.ActualHeight;
            element.MaxWidth = parent.ActualWidth;
        }
    }

    // override the VisualChildrenCount and GetVisualChild properties to interface with 
    // the adorner's visual collection.
    protected override int VisualChildrenCount { get { return visualChildren.Count; } }
    protected override Visual GetVisualChild(int index) { return visualChildren[index]; }
}
