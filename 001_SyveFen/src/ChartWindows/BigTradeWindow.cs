namespace ChartWindows
{
  using OBVENO.Common;
  using OBVENO.Common.Collections;
  using OBVENO.Types;
  using OBVENO.View;
  using System;
  using System.CodeDom.Compiler;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using System.Windows.Forms.Integration;
  using System.Windows.Markup;

  public sealed class BigTradeWindow : StyledWindow, IComponentConnector
  {
    private readonly TradeBubbleView bubbleView;

    private Instrument2 instrument;

    internal WindowsFormsHost canvasHost;

    private bool _contentLoaded;

    public SyncDictionary<BigTrade, TimedEntry> TradeBubbles = new SyncDictionary<BigTrade, TimedEntry>();

    public int MaxAgeSeconds = 5;

    public int DefaultSpeed = 2;

    private Random random = new Random();

    private Instrument2.BigTradeHandler bigTradesHandler;

    private volatile bool closed;

    public BigTradeWindow(Instrument2 instrument)
    {
      this.instrument = instrument;
      this.InitializeComponent();
      this.bubbleView = new TradeBubbleView(this);
      this.canvasHost.Child = this.bubbleView;
      this.instrument.AddBigTradesHandler(this.bigTradesHandler = new Instrument2.BigTradeHandler(delegate(List<BigTrade> trades)
      {
        List<BigTrade> expired = this.TradeBubbles.Where(pair => pair.Value.Timestamp < DateTime.Now.AddSeconds(-this.MaxAgeSeconds)).Select(GetTradeKey).ToList();
        foreach (BigTrade trade in expired)
        {
          this.TradeBubbles.Remove(trade);
        }
        foreach (BigTrade trade in trades)
        {
          TimedEntry entry = new TimedEntry();
          entry.Timestamp = DateTime.Now;
          entry.Index = this.random.Next(this.bubbleView.Width);
          entry.Count = this.random.Next(this.bubbleView.Height);
          this.TradeBubbles.Add(trade, entry);
        }
      }));
      ThreadPool.QueueUserWorkItem(delegate(object state)
      {
        this.RefreshLoop();
      });
    }

    private void RefreshLoop()
    {
      Action refresh = delegate
      {
        this.bubbleView.Refresh();
      };
      while (!this.closed)
      {
        Thread.Sleep(50);
        base.Dispatcher.GuiAsync(refresh);
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      this.closed = true;
      this.instrument.RemoveBigTradesHandler(this.bigTradesHandler);
      base.OnClosed(e);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
      {
        return;
      }
      this._contentLoaded = true;
      Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879496989), UriKind.Relative);
      Application.LoadComponent(this, resourceLocator);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      int num = connectionId;
      if (num == 1)
      {
        this.canvasHost = (WindowsFormsHost)target;
      }
      else
      {
        this._contentLoaded = true;
      }
    }

    private static BigTrade GetTradeKey(KeyValuePair<BigTrade, TimedEntry> pair)
    {
      return pair.Key;
    }
  }
}
