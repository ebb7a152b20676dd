/*
 * Combines four boolean flags into one readiness value and notifies listeners only when that value
 * flips. Each setter stores its flag, marks it as reported, then re-evaluates. Until all four
 * setters have run at least once, the evaluation returns early and no listener is called.
 * Listeners are added and removed with compare-and-swap loops, so concurrent subscriptions do not
 * overwrite each other.
 */
using System;
using System.Threading;

/// <summary>
/// Reports readiness once all four states are known and all of them are set.
/// </summary>
internal sealed class ReadinessGate
{
    /// <summary>
    /// Delegates are immutable, so each add or remove replaces this field with a new delegate
    /// rather than changing the one a notification is already using.
    /// </summary>
    private Action<bool> readyChanged;

    public bool isReady;

    private bool firstFlag;
    private bool firstKnown;
    private bool secondFlag;
    private bool secondKnown;
    private bool thirdFlag;
    private bool thirdKnown;
    private bool fourthFlag;
    private bool fourthKnown;

    public void AddListener(Action<bool> listener)
    {
        Action<bool> current = readyChanged;
        Action<bool> previous;
        do
        {
            previous = current;
            var combined = (Action<bool>)Delegate.Combine(previous, listener);
            // The combined delegate is stored only if no other thread changed the field since it
            // was read; otherwise the newer value comes back and the loop retries from it.
            current = Interlocked.CompareExchange(ref readyChanged, combined, previous);
        } while (current != previous);
    }

    public void RemoveListener(Action<bool> listener)
    {
        Action<bool> current = readyChanged;
        Action<bool> previous;
        do
        {
            previous = current;
            var reduced = (Action<bool>)Delegate.Remove(previous, listener);
            current = Interlocked.CompareExchange(ref readyChanged, reduced, previous);
        } while (current != previous);
    }

    public bool GetFirstFlag()
    {
        return firstFlag;
    }

    public void SetFirstFlag(bool value)
    {
        firstFlag = value;
        firstKnown = true;
        UpdateReadiness();
    }

    public bool GetSecondFlag()
    {
        return secondFlag;
    }

    public void SetSecondFlag(bool value)
    {
        secondFlag = value;
        secondKnown = true;
        UpdateReadiness();
    }

    public bool GetThirdFlag()
    {
        return thirdFlag;
    }

    public void SetThirdFlag(bool value)
    {
        thirdFlag = value;
        thirdKnown = true;
        UpdateReadiness();
    }

    public bool GetFourthFlag()
    {
        return fourthFlag;
    }

    public void SetFourthFlag(bool value)
    {
        fourthFlag = value;
        fourthKnown = true;
        UpdateReadiness();
    }

    private void UpdateReadiness()
    {
        // For example, after only the first three setters have run with true, fourthKnown is still
        // false, so isReady stays false and nothing is raised.
        if (!firstKnown || !secondKnown || !thirdKnown || !fourthKnown)
        {
            return;
        }

        if (firstFlag && secondFlag && thirdFlag && fourthFlag)
        {
            // Listeners hear only transitions, so repeated true settings raise nothing.
            if (!isReady)
            {
                isReady = true;
                OBVENO.Common.Extensions.SafeInvoke(readyChanged, isReady);
            }
        }
        else if (isReady)
        {
            // Any flag turning false after readiness, such as SetSecondFlag(false), clears isReady
            // and notifies listeners with false.
            isReady = false;
            OBVENO.Common.Extensions.SafeInvoke(readyChanged, isReady);
        }
    }
}
