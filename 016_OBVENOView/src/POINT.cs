/*
 * A point made of two ints, with sequential layout keeping x before y for interop.
 */
using System.Runtime.InteropServices;

namespace OBVENO.View
{

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }
}
