/*
 * Holds one account, its lines, and an auto-reset handle releasing one waiter per signal.
 */
using System.Collections.Generic;
using System.Threading;
using com.omnesys.rapi;

internal sealed class AccountSession
{
    public AccountInfo Account;
    public List<LineInfo> Lines = new List<LineInfo>();
    public EventWaitHandle ReadyHandle = new EventWaitHandle (false, EventResetMode.AutoReset);
}
