/*
 * Supplies the OEC client with timers and action dispatch. Send and Post both run the action
 * immediately on the calling thread.
 */
using System;
using System.Threading;
using OEC.API;

namespace OBVENO.OecConnector
{
	internal class OecThreadingPolicy : ThreadingPolicy, IDisposable
	{
	    object ThreadingPolicy.SetTimer(int timeout, EventHandler action)
	    {
	        var delta = TimeSpan.FromMilliseconds(timeout);
	        // The due time and period are both the timeout, so the timer repeats until KillTimer
	        // disposes it.
	        return new Timer(o => action.Invoke(this, new EventArgs()), null, delta, delta);
	    }

	    void ThreadingPolicy.KillTimer(object timerObject)
	    {
	        (timerObject as Timer)?.Dispose();
	    }

	    void ThreadingPolicy.Send(APIAction action)
	    {
	        action();
	    }

	    void ThreadingPolicy.Post(APIAction action)
	    {
	        action();
	    }

	    void IDisposable.Dispose()
	    {
	    }
	}
}
