using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;

public sealed class TradeBubbleView : PictureBox
{
    private BigTradeWindow window;

    private Color buyColor = Color.Green;

    private Color sellColor = Color.Red;

    private Random random = new Random();

	public TradeBubbleView(BigTradeWindow window)
	{
		this.window = window;
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		try
		{
			Graphics graphics = e.Graphics;
			graphics.SmoothingMode = SmoothingMode.HighQuality;
			Rectangle rect = new Rectangle(0, 0, Width, Height);
			graphics.FillRectangle(Brushes.Black, rect);
			foreach (KeyValuePair<BigTrade, TimedEntry> item in window.TradeBubbles)
			{
				// Bubble diameter scales with volume: volume 10 at speed 3 gives 30 pixels.
				int num = item.Key.CumulativeVol * window.DefaultSpeed;
				double totalMilliseconds = (DateTime.Now - item.Value.Timestamp).TotalMilliseconds;
				// Alpha falls linearly from 200 to 0 over MaxAgeSeconds: with 10 seconds, a 5000
				// ms old trade gets 200 - 100 = 100.
				int num2 = 200 - Convert.ToInt32(200.0 * totalMilliseconds / (double)(window.MaxAgeSeconds * 1000));
				// Trades older than the max age would give negative alpha, so they are not drawn.
				if (num2 < 0)
				{
					continue;
				}
				// Grey is used for any direction other than buy or sell.
				Color color = Color.Gray;
				if (item.Key.Direction == TradeDirection.Buy)
				{
					color = Color.FromArgb(num2, buyColor);
				}
				else if (item.Key.Direction == TradeDirection.Sell)
				{
					color = Color.FromArgb(num2, sellColor);
				}
				// The bubble is centred on Index and Count.
				Rectangle rectangle = new Rectangle(item.Value.Index - num / 2, item.Value.Count - num / 2, num, num);
				graphics.FillEllipse(new SolidBrush(color), rectangle);
			}
		}
		catch (Exception)
		{
		}
	}
}
