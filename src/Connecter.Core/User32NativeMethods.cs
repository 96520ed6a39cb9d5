using System;
using System.Runtime.InteropServices;

namespace Connecter
{
    /// <summary>
    /// P/Invoke declarations for Win32 hook APIs. Values must match user32 exactly, because they
    /// are passed unchanged to native code.
    /// </summary>
    public static class User32NativeMethods
    {
        /// <summary>
        /// Hook identifiers as defined by SetWindowsHookEx; renumbering them would install a
        /// different hook.
        /// </summary>
        public enum HookType : int
        {
            /// <summary>
            /// Records input messages posted to the system message queue. This hook is useful for 
            /// recording macros.
            /// </summary>
            WH_JOURNALRECORD = 0,

            /// <summary>
            /// Posts messages previously recorded by a WH_JOURNALRECORD hook. 
            /// </summary>
            WH_JOURNALPLAYBACK = 1,

            /// <summary>
            /// Monitors keystroke messages. For more information, see the KeyboardProc hook procedure.
            /// </summary>
            WH_KEYBOARD = 2,

            /// <summary>
            /// Monitors messages posted to a message queue. For more information, see the GetMsgProc hook procedure.
            /// </summary>
            WH_GETMESSAGE = 3,

            /// <summary>
            /// Monitors messages before the system sends them to the destination window procedure. For more information, see the CallWndProc hook procedure. 
            /// </summary>
            WH_CALLWNDPROC = 4,

            /// <summary>
            /// Receives notifications useful to a computer-based training (CBT) application. For more information, see the CBTProc hook procedure.
            /// </summary>
            WH_CBT = 5,

            /// <summary>
            /// Monitors messages from dialog boxes, message boxes, menus and scroll bars across the
            /// system.
            /// </summary>
            WH_SYSMSGFILTER = 6,

            /// <summary>
            /// Monitors mouse messages. For more information, see the MouseProc hook procedure.
            /// </summary>
            WH_MOUSE = 7,

            /// <summary>
            /// Hook identifier 8, kept in sequence with the values around it.
            /// </summary>
            WH_HARDWARE = 8,

            /// <summary>
            /// Defines a system-wide hook procedure useful for debugging other hook procedures. For more information, see the DebugProc hook procedure.
            /// </summary>
            WH_DEBUG = 9,

            /// <summary>
            /// Enables a shell application to receive notifications useful to shell applications. For more information, see the ShellProc hook procedure.
            /// </summary>
            WH_SHELL = 10,

            /// <summary>
            /// Receives notifications when calls to the GetMessage or PeekMessage function are exhausted. For more information, see the ForegroundIdleProc hook procedure.
            /// </summary>
            WH_FOREGROUNDIDLE = 11,

            /// <summary>
            /// Receives notifications after the system has processed the message sent to the specified window. For more information, see the CallWndRetProc hook procedure.
            /// </summary>
            WH_CALLWNDPROCRET = 12,

            /// <summary>
            /// Low-level keyboard hook; it does not need a DLL to be injected into other processes.
            /// </summary>
            WH_KEYBOARD_LL = 13,

            /// <summary>
            /// Monitors mouse messages. For more information, see the LowLevelMouseProc hook procedure.
            /// </summary>
            WH_MOUSE_LL = 14,
        }

        /// <summary>
        /// Callback signature for a hook. The delegate must be kept referenced while the hook is
        /// installed, or the garbage collector can free it under native code.
        /// </summary>
        public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        #region Native methods
        /// <summary>
        /// Returns IntPtr.Zero on failure; because SetLastError is true, Marshal.GetLastWin32Error
        /// gives the reason.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(HookType hookType, HookProc lpfn, IntPtr hMod, UInt32 dwThreadId);

        /// <summary>
        /// Each handle from SetWindowsHookEx should be passed here exactly once.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern Boolean UnhookWindowsHookEx(IntPtr hhk);

        /// <summary>
        /// Hook procedures pass the event on through this call, so other hooks in the chain still
        /// receive it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, Int32 nCode, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Known mouse events

        /// <summary>
        /// Window message codes as they arrive in wParam of the mouse hook.
        /// </summary>
        public const Int32 MouseMoveCode = 0x200;

        public const Int32 MouseLeftButtonUpCode = 0x201;

        public const Int32 MouseLeftButtonDownCode = 0x202;
        
        public const Int32 MouseRightButtonUpCode = 0x204;

        public const Int32 MouseRightButtonDownCode = 0x205;

        #endregion
    }
}
