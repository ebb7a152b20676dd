/*
 * Collects parameterless callbacks in insertion order; RunAll invokes each synchronously and
 * leaves the list as it was.
 */
using System;
using System.Collections.Generic;

public sealed class ActionQueue
{
    public List<Action> actions = new List<Action>();

    public void Enqueue(Action action)
    {
        this.actions.Add(action);
    }
    public void RunAll()
    {
        foreach (Action action in this.actions)
        {
            action();
        }
    }
}
