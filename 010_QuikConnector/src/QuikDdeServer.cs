/*
 * Runs a DDE server that turns poked table data and locally published messages into calls on
 * registered message bridges. OnPoke and PublishMessage both put key and payload pairs on one
 * blocking queue. A single background worker, started by Register, drains that queue, finds the
 * bridge for each key and calls Process, so bridges see items in queue order on one thread. A
 * one-second timer probes the data source with Advise. Failures are logged and passed to handlers
 * added through AddErrorHandler, and Unregister stops the timer and cancels the worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.QuikConnector.Schemas;
using NDde.Server;
using Timer = System.Timers.Timer;

internal sealed class QuikDdeServer : DdeServer
{
  private readonly BlockingCollection<Tuple<string, object>> eventsQueue = new BlockingCollection<Tuple<string, object>>();
  private readonly Timer timer;
  /// <summary>
  /// Keys are case-insensitive, so a topic poked as ORDER finds a bridge registered as Order.
  /// </summary>
  private readonly Dictionary<string, IMessageBridge> topicSchemaMap = new Dictionary<string, IMessageBridge>(StringComparer.InvariantCultureIgnoreCase);
  private CancellationTokenSource cts;
  private Thread thread;
  private Action<Exception> onDataError;

  public QuikDdeServer(string service)
    : base(service)
  {
    // Using Context as the synchronizing object marshals Elapsed through it instead of running it
    // on a thread-pool thread.
    this.timer = new Timer { Interval = 1000, SynchronizingObject = this.Context };
    this.timer.Elapsed += this.TimerOnElapsed;
  }

  public IDictionary<string, IMessageBridge> GetSubscriptions()
  {
    // Returns the live map, so bridges the caller adds here are the ones the worker looks up.
    return this.topicSchemaMap;
  }

  public void AddErrorHandler(Action<Exception> handler)
  {
    var onError = this.onDataError;
    Action<Exception> tmp;
    // If another thread replaced the delegate between the read and the swap, CompareExchange
    // returns that newer value and the combine is retried against it.
    do
    {
      tmp = onError;
      var newValue = (Action<Exception>) Delegate.Combine(tmp, handler);
      onError = Interlocked.CompareExchange(ref this.onDataError, newValue, tmp);
    }
    while (onError != tmp);
  }

  public void RemoveErrorHandler(Action<Exception> handler)
  {
    var onError = this.onDataError;
    Action<Exception> tmp;
    do
    {
      tmp = onError;
      var newValue = (Action<Exception>)Delegate.Remove(tmp, handler);
      onError = Interlocked.CompareExchange(ref this.onDataError, newValue, tmp);
    }
    while (onError != tmp);
  }

  private void TimerOnElapsed(object sender, ElapsedEventArgs e)
  {
    try
    {
      // Checking for server liveness
      Advise("Data source is available", "Data source is available");
    }
    catch (Exception ex)
    {
      this.LogError("Unable to check for data source liveness", ex);
      this.onDataError.SafeInvoke(ex);
    }
  }

  private void Worker()
  {
    var token = cts.Token;

    while (!token.IsCancellationRequested)
    {
      try
      {
        // Blocks until an item arrives. Cancelling the token makes Take throw
        // OperationCanceledException, which ends the loop.
        var item = eventsQueue.Take(token);

        // Some items can have following format: [Order]OnInPlace
        // First part - scheme name
        // Second part - event
        var specialEvent = string.Empty;

        var scheme = item.Item1;

        // For [Order]OnInPlace the index is 6, so specialEvent becomes OnInPlace and scheme
        // becomes Order. Keys without a leading bracket keep an empty event.
        if (scheme[0] == '[')
        {
          var index = scheme.IndexOf(']');

          specialEvent = scheme.Substring(index + 1);
          scheme = scheme.Substring(1, index - 1);
        }

        IMessageBridge bridge;

        if (topicSchemaMap.TryGetValue(scheme, out bridge))
          bridge.Process(specialEvent, item.Item2);
        else
          this.LogWarn("No handler registered for {0}", scheme);
      }
      catch (OperationCanceledException)
      {
        this.LogWarn("Worker was cancelled");
        break;
      }
      catch (Exception ex)
      {
        this.LogError("Error while retrieving and raising next message", ex);
        this.onDataError.SafeInvoke(ex);
      }
    }
  }

  protected override PokeResult OnPoke(DdeConversation conversation, string item, byte[] data, int format)
  {
    try
    {
      eventsQueue.Add(new Tuple<string, object>(conversation.Topic, data));
    }
    catch (Exception ex)
    {
      this.LogError("Error while raising next message from OnPoke", ex);
      this.onDataError.SafeInvoke(ex);
    }

    // Processed is returned even when queueing failed, so errors reach only the registered
    // handlers.
    return PokeResult.Processed;
  }

  public override void Register()
  {
    this.LogInfo("Register Service {0}", Service);
    base.Register();

    this.timer.Start();

    thread = new Thread(Worker) { IsBackground = true, Name = "Quik Worker Thread" };

    // Created before Start because Worker reads cts.Token as its first step.
    cts = new CancellationTokenSource();

    this.thread.Start();

    this.LogInfo("Worker thread successfully started");
  }

  public override void Unregister()
  {
    this.LogInfo("Unregister Service {0}", Service);
    this.timer.Stop();
    this.cts.Cancel();
    base.Unregister();

    this.LogInfo("Worker thread successfully stopped");
  }

  public void PublishMessage(Message message)
  {
    // Keyed by table name, so the bridge for that table receives a Message object rather than the
    // raw bytes a poke carries.
    this.eventsQueue.Add(new Tuple<string, object>(message.Scheme.TableName, message));
  }
}
