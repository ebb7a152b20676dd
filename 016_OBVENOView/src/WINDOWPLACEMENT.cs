/*
 * A serializable struct that holds a window's placement: length, flags, show command, minimized
 * and maximized points, and normal rectangle.
 */
using System;

namespace OBVENO.View
{

    [Serializable]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
