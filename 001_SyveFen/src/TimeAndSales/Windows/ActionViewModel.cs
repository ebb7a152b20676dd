using System;

namespace TimeAndSales.Windows
{
    /// <summary>The data context of a SplashWindow: the action its text runs when clicked.</summary>
    public sealed class ActionViewModel
    {
        public Action GetClickAction() => null;
    }
}
