/*
 * A serializable sealed class that wraps one WINDOWPLACEMENT value in a public field.
 */
using System;

namespace OBVENO.View
{

    [Serializable]
    public sealed class WindowPlacementPosition
    {
        public WINDOWPLACEMENT Placement;
    }
}
