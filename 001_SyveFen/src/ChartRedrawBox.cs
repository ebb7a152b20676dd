/*
 * Throttles chart repaints. Callers signal an auto-reset event, and a background thread wakes on
 * each signal, waits until the next allowed draw time, then invalidates the control. OnPaint then
 * lays out the chart through the core's drawer.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using OBVENO.Common.Logging;
using SyveFen.Chartingg;

public sealed class ChartRedrawBox : PictureBox
{
	private DateTime lastdraw;
	private readonly Thread thread;
	private readonly ChartCore core;
	private readonly object locker = new object();
	private readonly EventWaitHandle wh = new EventWaitHandle(false, EventResetMode.AutoReset);

	public ChartRedrawBox(ChartCore core)
	{
		this.core = core;
		thread = new Thread(ThreadProc) {IsBackground = true};
		thread.Start();
	}

	public void StopRedrawThread()
	{
		try
		{
			thread.Abort();
		}
		catch
		{
		}
	}
	public void RequestRedraw(bool forceltlt)
	{
		try
		{
			if (!core.IsVisible)
				return;

			if (forceltlt)
				lastdraw = new DateTime();
			
			wh.Set();
		}
		catch
		{
		}
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		core.Drawer.UpdateAllLayouts(e.Graphics);
	}

	private void ThreadProc()
	{
		try
		{
			// Invalidate needs a window handle, so the thread waits until one exists.
			while (!IsHandleCreated)
				Thread.Sleep(150);
			while (true)
			{
				wh.WaitOne();

				// lastdraw holds the earliest time the next invalidate may happen.
				while (lastdraw > DateTime.Now)
					Thread.Sleep(5);
				try
				{
					lock (locker)
					{
						Invalidate();
						lastdraw = DateTime.Now.AddMilliseconds(core.Parameters.Settings.RedrawInterval);
					}
				}
				catch (Exception e)
				{
					LoggerHelper.LogDebug(this, e.Message);
				}
			}
		}
		catch
		{
		}
	}
}
