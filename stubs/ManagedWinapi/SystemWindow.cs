// Stand-in for ManagedWinapi's SystemWindow: the called members over user32 (Windows only).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ManagedWinapi.Windows
{
    public class SystemWindow
    {
        delegate bool EnumProc(IntPtr hWnd, IntPtr lParam);
        [DllImport("user32.dll")] static extern bool EnumWindows(EnumProc proc, IntPtr lParam);
        [DllImport("user32.dll")] static extern bool EnumChildWindows(IntPtr parent, EnumProc proc, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)] static extern int GetClassName(IntPtr hWnd, StringBuilder sb, int max);
        [DllImport("user32.dll", CharSet = CharSet.Auto)] static extern int GetWindowText(IntPtr hWnd, StringBuilder sb, int max);
        [DllImport("user32.dll", CharSet = CharSet.Auto)] static extern int GetWindowTextLength(IntPtr hWnd);
        [DllImport("user32.dll")] static extern IntPtr GetParent(IntPtr hWnd);
        [DllImport("user32.dll")] static extern int GetDlgCtrlID(IntPtr hWnd);

        public SystemWindow(IntPtr hWnd) { HWnd = hWnd; }

        public IntPtr HWnd { get; }

        public string ClassName { get { var sb = new StringBuilder(256); GetClassName(HWnd, sb, sb.Capacity); return sb.ToString(); } }

        public string Title { get { var sb = new StringBuilder(GetWindowTextLength(HWnd) + 1); GetWindowText(HWnd, sb, sb.Capacity); return sb.ToString(); } }

        public SystemWindow Parent { get { var p = GetParent(HWnd); return p == IntPtr.Zero ? null : new SystemWindow(p); } }

        public int DialogID => GetDlgCtrlID(HWnd);

        /// <summary>Children at every depth.</summary>
        public SystemWindow[] AllChildWindows
        {
            get
            {
                var list = new List<SystemWindow>();
                EnumChildWindows(HWnd, (h, l) => { list.Add(new SystemWindow(h)); return true; }, IntPtr.Zero);
                return list.ToArray();
            }
        }

        public static SystemWindow[] FilterToplevelWindows(Predicate<SystemWindow> predicate)
        {
            var list = new List<SystemWindow>();
            EnumWindows((h, l) => { var w = new SystemWindow(h); if (predicate(w)) list.Add(w); return true; }, IntPtr.Zero);
            return list.ToArray();
        }
    }
}
