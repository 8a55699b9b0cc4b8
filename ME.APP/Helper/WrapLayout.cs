/*
 * Flows its visible children into rows within the given width. Measuring and laying out share the
 * single pass in Arrange, which places children only when it is given an origin, so the size
 * OnMeasure reports is the size LayoutChildren fills.
 */
using System;
using Xamarin.Forms;

namespace ME.APP.Helper
{
    /// <summary>Lays its children out left to right, starting a new row when a child does not fit.</summary>
    public class WrapLayout : Layout<View>
    {
        const double Spacing = 5;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint) =>
            new SizeRequest(Arrange(widthConstraint, null));

        protected override void LayoutChildren(double x, double y, double width, double height) =>
            Arrange(width, new Point(x, y));

        /// <summary>Places the children when origin is given; returns the size they take.</summary>
        Size Arrange(double width, Point? origin)
        {
            double rowX = 0, rowY = 0, rowHeight = 0, usedWidth = 0;
            foreach (View child in Children)
            {
                // Hidden children take no space and never cause a wrap.
                if (!child.IsVisible)
                    continue;
                Size size = child.Measure(width, double.PositiveInfinity).Request;
                // rowX > 0 keeps a child wider than the whole width on the current row instead of
                // opening an empty one first. With width 100 and children 40 wide, the first goes
                // at 0, the second at 45, and the third would end at 130, so it wraps to a new
                // row.
                if (rowX > 0 && rowX + size.Width > width)
                {
                    rowX = 0;
                    rowY += rowHeight + Spacing;
                    rowHeight = 0;
                }
                if (origin.HasValue)
                    LayoutChildIntoBoundingRegion(child, new Rectangle(origin.Value.X + rowX, origin.Value.Y + rowY, size.Width, size.Height));
                // usedWidth is taken before the spacing is added, so the reported width has no
                // trailing gap.
                usedWidth = Math.Max(usedWidth, rowX + size.Width);
                rowX += size.Width + Spacing;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            // The height is the rows already closed plus the last row; with no visible child the
            // size is zero.
            return new Size(usedWidth, rowY + rowHeight);
        }
    }
}
