using Connecter.Input;
using System;
using System.Windows;
using System.Windows.Input;
using sybelio.Diagnostics;
using System.Threading.Tasks;

namespace Connecter {
    /// <summary>
    /// All handlers share one low-level mouse hook. It is installed on the first registration and
    /// removed when the last handler unregisters.
    /// </summary>
    public static class GlobalInputEventsService {

        private static IntPtr mHookPointer;
        /// <summary>
        /// The delegate is kept in a static field for as long as the hook is installed, so the
        /// garbage collector cannot reclaim it while native code still calls it.
        /// </summary>
        private static User32NativeMethods.HookProc mHook;
        private static readonly EventDispatcher mDispatcher = new EventDispatcher();
        private static bool mIsLeftMouseButtonDown;
        private static bool mIsRightMouseButtonDown;

        public static void RegisterHandler(Action<MouseButtonInputEvent> handler) {
            try {
                if (mDispatcher.RegisterHandler(handler, EventRegistrationOptions.None)) {
                    // Only the registration that brings the count to one installs the hook. Later
                    // registrations reuse it.
                    if (mDispatcher.EntriesCount == 1) {
                        mHook = new User32NativeMethods.HookProc(OnMouseEventHandler);
                        mHookPointer = User32NativeMethods.SetWindowsHookEx(User32NativeMethods.HookType.WH_MOUSE_LL, mHook, IntPtr.Zero, 0 /* All threads */);
                        // On failure the handler stays registered without a hook. No new install
                        // is tried until the count drops to zero and rises to one again.
                        if (mHookPointer == IntPtr.Zero) {
                            mHook = null;
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Errors are logged on the thread pool and never reach the caller.
                Task.Run(() => Log.Error(ex, "Error while ristering handler"));
            }
        }

        public static void UnregisterHandler(Action<MouseButtonInputEvent> handler) {
            try {
                if (mDispatcher.UnregisterHandler(handler)) {
                    if (mDispatcher.EntriesCount == 0 && mHookPointer != IntPtr.Zero) {
                        bool unhooked = User32NativeMethods.UnhookWindowsHookEx(mHookPointer);
                        if (!unhooked) {
                            Task.Run(() => Log.Error("Error while underistering handler with UnhookWindowsHookEx function"));
                        }
                        mHookPointer = IntPtr.Zero;
                        mHook = null;
                    }
                }
            }
            catch (Exception ex) {
                Task.Run(() => Log.Error(ex, "Error while underistering handler"));
            }
        }

        static IntPtr OnMouseEventHandler(int code, IntPtr wParam, IntPtr lParam) {
            // The flags force down and up to alternate per button, so repeated messages of one
            // kind dispatch once. The point is always empty, so subscribers get no position.
            switch (wParam.ToInt32()) {
                case 513:
                if (!mIsLeftMouseButtonDown) {
                    mIsLeftMouseButtonDown = true;
                    mDispatcher.Dispatch(MouseButtonInputEvent.MouseDown(MouseButton.Left, new Point(), 1));
                }
                break;
                case 514:
                if (mIsLeftMouseButtonDown) {
                    mIsLeftMouseButtonDown = false;
                    mDispatcher.Dispatch(MouseButtonInputEvent.MouseUp(MouseButton.Left, new Point(), 1));
                }
                break;
                case 516:
                if (!mIsRightMouseButtonDown) {
                    mIsRightMouseButtonDown = true;
                    mDispatcher.Dispatch(MouseButtonInputEvent.MouseDown(MouseButton.Right, new Point(), 1));
                }
                break;
                case 517:
                if (mIsRightMouseButtonDown) {
                    mIsRightMouseButtonDown = false;
                    mDispatcher.Dispatch(MouseButtonInputEvent.MouseUp(MouseButton.Right, new Point(), 1));
                }
                break;
            }
            return IntPtr.Zero; // return "something" to allow other applications to get this event
        }
    }
}
