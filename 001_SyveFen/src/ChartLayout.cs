/*
 * Maps price rows and bar columns to pixel positions inside plotArea, using the row height, grid
 * step and column sizes from the shared TimeAndSalesSettings. Rows count upward from gridStep at
 * the bottom edge, shifted by bottomPadding. Columns count leftward from anchorPoint.X in steps of
 * candleCount plus clusterWidth. Callers fill the public layout fields before asking for
 * coordinates.
 */
using System;
using System.Drawing;
using SyveFen.Indicators.other;

public sealed class ChartLayout
{
    public Point anchorPoint;
    public Point offsetPoint;
    public int columnOffset;
    public int paddingTop;
    public int bottomPadding;
    public int rowSlack;
    public Rectangle plotArea;
    public int overflowMarker;
    public int lastBoundary;
    private readonly TimeAndSalesSettings VPaintVars;
    /// <summary>
    /// Starts at -1 and is only stored and returned by the row accessors.
    /// </summary>
    private int ПозицияЛевойСвечи = -1;
	public bool isEnabled=true;
    
    public ChartLayout(TimeAndSalesSettings settings)
    {
        this.VPaintVars = settings;
    }
    
    public int GetCurrentRow()
    {
        return this.ПозицияЛевойСвечи;
    }
    
    public void SetCurrentRow(int row)
    {
        this.ПозицияЛевойСвечи = row;
    }
    
    public int GetRowY(int row, bool top = false)
    {
        return this.GetRowYClamped(row, top, true);
    }
    
    public int ValueToY(double value)
    {
        // Uses the same row-centre formula as GetRowYClamped with top false, but takes fractional
        // values and rounds instead of truncating. With Height 400, gridStep 100, row height 10
        // and no padding, value 100 gives 395.
        int y = Convert.ToInt32((double)this.plotArea.Height - ((value - (double)this.VPaintVars.gridStep + 0.5) * this.VPaintVars.ВысотаСтрок - (double)this.bottomPadding));
        if (y > this.plotArea.Height)
            y = this.overflowMarker + 10;
        return y;
    }
    
    public int GetRowYClamped(int row, bool top, bool markOverflow)
    {
        // With Height 400, gridStep 100, row height 10 and no padding, row 100 gives 390 at its
        // top and 395 at its centre. Row 99's centre is 405, which is past the plot, so it becomes
        // overflowMarker + 10 when markOverflow is set.
        int num1 = row-this.VPaintVars.gridStep;
        double num2 = (double)this.plotArea.Height - ((double)((num1 + 1) * this.VPaintVars.ВысотаСтрок) - (double)this.bottomPadding);
        if (!top)
            num2 = (double)this.plotArea.Height - ((double)(num1 * this.VPaintVars.ВысотаСтрок) + ((double)this.VPaintVars.ВысотаСтрок / 2.0) - (double)this.bottomPadding);
        int num3 = (int)num2;
        if (markOverflow && num3 > this.plotArea.Height)
            num3 = this.overflowMarker + 10;
        return num3;
    }
    
    public int GetRowYBounded(int row, bool top)
    {
        int num1 = row-this.VPaintVars.gridStep;
        double num2 = (double)this.plotArea.Height-((double)((num1 + 1) * this.VPaintVars.ВысотаСтрок) - (double)this.bottomPadding);
        if (!top)
            num2 = (double)this.plotArea.Height - ((double)(num1 * this.VPaintVars.ВысотаСтрок) + ((double)this.VPaintVars.ВысотаСтрок / 2.0) - (double)this.bottomPadding);
        int num3 = (int)num2;
        // Unlike GetRowYClamped, an overflowing row is clamped to the bottom edge rather than sent
        // to the marker.
        if (num3 > this.plotArea.Height)
            num3 = this.plotArea.Height;
        return num3;
    }

    public int ValueToPanelY(double value, IPanel panel)
    {
        // Panels that are not overlaid on price, or not flagged IsNewVersion, map values
        // themselves. Otherwise the price is turned into row units by dividing by minPriceStep.
        if (!panel.OverlayOnPrice || !panel.IsNewVersion)
            return panel.GetYByValue(value);
        return this.ValueToY(value / (double)this.VPaintVars.minPriceStep);
    }
    
    public double GetRowHeight(IPanel panel)
    {
        if (!panel.OverlayOnPrice || !panel.IsNewVersion)
            return panel.GetHeightByRange(this.VPaintVars.minPriceStep);
        return this.VPaintVars.ВысотаСтрок;
    }
    
    public int GetVisibleRowCount()
    {
        return Convert.ToInt32((double)this.plotArea.Height / (double)this.VPaintVars.ВысотаСтрок);
    }
    
    public int GetColumnX(int column)
    {
        // With anchor X 1000, maxTradeSize 100, no offset, candleCount 8 and clusterWidth 2,
        // column 0 starts at 890 and column 1 at 880.
        return this.anchorPoint.X - this.VPaintVars.maxTradeSize + this.columnOffset - (column + 1)*(this.VPaintVars.candleCount + this.VPaintVars.clusterWidth);
    }
    
    public int FindColumnAt(int position, bool left = false)
    {
        int column = this.VPaintVars.minTradeSize - position;
        int num = this.GetColumnX(column);
        // Returns -1 when the column start falls outside the open range from 0 to anchor X.
        // candleCount / 2 is integer division, so the rounding never changes the result.
        if (num > 0 && num < this.anchorPoint.X)
        {
            if (!left)
                return Convert.ToInt32(Math.Round(Convert.ToDouble(num + 1 + this.VPaintVars.candleCount / 2), 0));
            return num;
        }
        return -1;
    }
    
    public int GetColumnCenter(int position, bool left)
    {
        int column = this.VPaintVars.minTradeSize - position;
        int num = this.GetColumnX(column);
        if (!left)
            return Convert.ToInt32(Math.Round(Convert.ToDouble(num + 1 + this.VPaintVars.candleCount / 2), 0));
        return num - this.VPaintVars.clusterWidth / 2;
    }
    
    public int GetColumnIndexAt()
    {
        // Inverts GetColumnX at x = 0. With the numbers above, (1000 - 100) / 10 - 1 = 89, and
        // GetColumnX(89) is exactly 0.
        return (this.anchorPoint.X - this.VPaintVars.maxTradeSize + this.columnOffset) / (this.VPaintVars.candleCount + this.VPaintVars.clusterWidth) - 1;
    }
    
    public int GetFirstVisibleRow()
    {
        int startBar = this.VPaintVars.gridStep;
        if (this.bottomPadding > 0)
            ++startBar;
        return startBar;
    }
}
