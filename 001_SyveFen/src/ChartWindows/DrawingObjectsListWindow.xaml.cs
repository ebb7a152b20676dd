/*
 * Shows a dialog that lists a chart's drawing objects and lets the user select, edit or delete
 * them. The list passed in is shared with the chart, and every access to it takes a Monitor lock
 * on that list instance. The list is copied into an observable collection for binding. After each
 * change, RefreshObjects rebuilds that copy and DrawNow tells the chart to redraw its drawing
 * objects.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using SyveFen.Chartingg;
using SyveFen.DrawingObjects;
using OBVENO.View;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ChartWindows
{
	public sealed partial class DrawingObjectsListWindow : StyledWindow
	{
		/// <summary>
		/// Bound copy of the shared list's references. It is rebuilt from scratch by RefreshObjects
		/// and never edited directly by the handlers.
		/// </summary>
		private readonly ObservableCollection<DrawingObject> objects = new ObservableCollection<DrawingObject>();

		/// <summary>
		/// Shared with the chart and used as its own lock object, so any code locking the same list
		/// is kept out while this window reads or changes it.
		/// </summary>
		private List<DrawingObject> drawingObjects;

		private ChartCore chart;

		public DrawingObjectsListWindow(List<DrawingObject> e, ChartCore g)
		{
			this.InitializeComponent();
			this.chart = g;
			base.DataContext = this;
			this.drawingObjects = e;
			this.RefreshObjects();
		}

		public ObservableCollection<DrawingObject> Objects
		{
			get
			{
				return this.objects;
			}
		}

		private void RefreshObjects()
		{
			this.objects.Clear();
			bool lockTaken = false;
			try
			{
				// Enumerating without the lock could fail if other code that locks this list
				// changes it mid-loop.
				Monitor.Enter(this.drawingObjects, ref lockTaken);
				foreach (DrawingObject current in this.drawingObjects)
				{
					this.objects.Add(current);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.drawingObjects);
				}
			}
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void OnDeleteSelectedClick(object sender, RoutedEventArgs e)
		{
			try
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(this.drawingObjects, ref lockTaken);
					// Removes every object whose Selected flag is true. If none are selected,
					// nothing is removed, but the window still refreshes and redraws.
					this.drawingObjects.RemoveAll(item => item.Selected);
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.drawingObjects);
					}
				}
				// Runs after the lock is released, since RefreshObjects takes the same lock
				// itself.
				this.RefreshObjects();
				this.chart.DrawNow(ChartControl.ChartChangedArgs.DrawingObjects);
			}
			catch
			{
			}
		}

		private void OnSelectionChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				// Redraws so the chart shows the current selection state. Any exception from
				// drawing is discarded.
				this.chart.DrawNow(ChartControl.ChartChangedArgs.DrawingObjects);
			}
			catch
			{
			}
		}

		private void OnWindowKeyDown(object sender, KeyEventArgs e)
		{
			bool flag = e.Key == Key.Escape || e.Key == Key.Return;
			if (flag)
			{
				base.Close();
			}
		}

		private void OnEditClick(object sender, RoutedEventArgs e)
		{
			// The clicked row's DataContext is its DrawingObject. If it is not one, null is passed
			// on. The editor is modal and owned by this window's owner.
			DrawingObject drawingObject = ((FrameworkElement)sender).DataContext as DrawingObject;
			new DrawingObjectWindow(base.Owner, drawingObject).ShowDialog();
		}

		private void OnDeleteObjectClick(object sender, RoutedEventArgs e)
		{
			try
			{
				DrawingObject drawingObject = ((FrameworkElement)sender).DataContext as DrawingObject;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(this.drawingObjects, ref lockTaken);
					// Removes only the first matching reference. A null or missing object leaves
					// the list unchanged.
					this.drawingObjects.Remove(drawingObject);
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.drawingObjects);
					}
				}
				this.RefreshObjects();
				this.chart.DrawNow(ChartControl.ChartChangedArgs.DrawingObjects);
			}
			catch
			{
			}
		}

		private void OnSelectAllClick(object sender, RoutedEventArgs e)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.drawingObjects, ref lockTaken);
				// Flags every object as selected in the shared list. The refresh then lets the
				// bound rows pick up the new state.
				this.drawingObjects.ForEach(item => item.Selected = true);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.drawingObjects);
				}
			}
			this.RefreshObjects();
			this.chart.DrawNow(ChartControl.ChartChangedArgs.DrawingObjects);
		}

		private void OnDeselectAllClick(object sender, RoutedEventArgs e)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.drawingObjects, ref lockTaken);
				this.drawingObjects.ForEach(item => item.Selected = false);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.drawingObjects);
				}
			}
			this.RefreshObjects();
			this.chart.DrawNow(ChartControl.ChartChangedArgs.DrawingObjects);
		}

		private void OnDeleteAllClick(object sender, RoutedEventArgs e)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.drawingObjects, ref lockTaken);
				// Empties the shared list itself, so the chart loses all its drawing objects, not
				// just this view of them.
				this.drawingObjects.Clear();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.drawingObjects);
				}
			}
			this.RefreshObjects();
			this.chart.DrawNow(ChartControl.ChartChangedArgs.DrawingObjects);
		}
	}
}
