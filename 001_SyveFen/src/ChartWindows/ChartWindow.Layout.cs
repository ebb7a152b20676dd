using System;

namespace ChartWindows
{
	// ILayoutItem/IChartWindow members not written beside the others; each leads to the method that does the job.
	public sealed partial class ChartWindow
	{
		void ILayoutItem.Save() => RestoreWindowState();

		void IChartWindow.Save() => RestoreWindowState();

		void ILayoutItem.RenameLayout(string newName) => PropagateLayoutName(newName);

		void ILayoutItem.ApplyLayout(string layoutName) => SaveLayoutAs(layoutName);

		void IChartWindow.Activate() => Activate();

		void IChartWindow.SetInstrumentLabel(string name) => InstrumentLabel = name;

		void IChartWindow.AddSnapShotWindow(Action closeAction) => AddRefreshHandler(closeAction);

		// Nothing calls it and the window has no panel-closing code.
		void IChartWindow.ClosePanel(int panelIndex) { }
	}
}
