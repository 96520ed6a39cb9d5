/*
 * Routes the main window's keyboard input to registered handlers and to key events. Registering a
 * combination creates one KeyCombinationHandlingHelper for it, stores the helper in
 * mKeyCombinationsRegistry and adds a KeyBinding for its Command to the main window, so pressing
 * that gesture runs every handler of the combination. Separately, the preview key handlers queue
 * KeyPressed, KeyReleased and the modifier events through the dispatcher service, and the focus
 * handlers raise modifier releases that happened while the window lacked focus. Key events flow
 * only after Initialize has hooked the window, and registration needs
 * Application.Current.MainWindow to exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Threading;

namespace Connecter.Input
{
    /// <summary>
    /// Exported as one shared instance under both contracts, so every importer gets the same
    /// registry and events.
    /// </summary>
    [Export(typeof(IKeyboardService))]
    [Export(typeof(Extensibility.IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class KeyboardService : Extensibility.ApplicationComponentBase, IKeyboardService
    {
        #region Private Data Members

        private readonly Services.IDispatcherService mDispatcher;
        /// <summary>
        /// Entries and their KeyBindings are only ever added; unregistering leaves an empty helper
        /// that is reused if the combination is registered again.
        /// </summary>
        private readonly Dictionary<KeyCombination, KeyCombinationHandlingHelper> mKeyCombinationsRegistry;
        /// <summary>
        /// Modifiers held when focus last left, or None once focus has returned.
        /// </summary>
        private ModifierKeys mModifiersBeforeLostFocus;

        #endregion

        #region Ctor

        [ImportingConstructor]
        public KeyboardService(Services.IDispatcherService dispatcher)
        {
            mDispatcher = dispatcher;
            mKeyCombinationsRegistry = new Dictionary<KeyCombination, KeyCombinationHandlingHelper>();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Preview events tunnel from the window down, so strokes are seen before a focused element
        /// inside can handle them; nothing here sets Handled, so input still reaches its target.
        /// </summary>
        public override Extensibility.AppComponentInitResult Initialize()
        {
            Application.Current.MainWindow.PreviewKeyDown += OnMainWindowPreviewKeyDownEventHandler;
            Application.Current.MainWindow.PreviewKeyUp += OnMainWindowPreviewKeyUpEventHandler;
            Application.Current.MainWindow.PreviewGotKeyboardFocus += OnMainWindowGotKeyboardFocusEventHandler;
            Application.Current.MainWindow.PreviewLostKeyboardFocus += OnMainWindowLostKeyboardFocusEventHandler;

            return Extensibility.AppComponentInitResult.Keep;
        }

        #endregion
        #region IKeyboardService implementation

        /// <summary>
        /// KeyCombinations is read here and again in UnregisterHandler, so it must yield the same
        /// combinations both times for the handler to be removed everywhere.
        /// </summary>
        public void RegisterHandler(IKeyCombinationHandler handler)
        {
            foreach (var keyCombination in handler.KeyCombinations)
            {
                var keyCombinationHelper = GetOrCreateHelperFor(keyCombination);
                keyCombinationHelper.AddHandler(handler);
            }
        }

        public void UnregisterHandler(IKeyCombinationHandler handler)
        {
            foreach (var keyCombination in handler.KeyCombinations)
            {
                mKeyCombinationsRegistry.OnValue(keyCombination, (helper) =>
                {
                    helper.RemoveHandler(handler);
                });
            }
        }

        /// <summary>
        /// AddHandler skips a delegate already present, so registering one Action twice and
        /// unregistering it once removes it.
        /// </summary>
        public void RegisterHandler(KeyCombination keyCombination, Action handler)
        {
            var keyCombinationHelper = GetOrCreateHelperFor(keyCombination);
            keyCombinationHelper.AddHandler(handler);
        }

        public void UnregisterHandler(KeyCombination keyCombination, Action handler)
        {
            mKeyCombinationsRegistry.OnValue(keyCombination, (helper) =>
            {
                helper.RemoveHandler(handler);
            });
        }

        public void RegisterHandler(Key key, ModifierKeys modifierKeys, Action handler)
        {
            var keyCombination = new KeyCombination(key, modifierKeys);
            RegisterHandler(keyCombination, handler);
        }

        public void UnregisterHandler(Key key, ModifierKeys modifierKeys, Action handler)
        {
            var keyCombination = new KeyCombination(key, modifierKeys);
            UnregisterHandler(keyCombination, handler);
        }

        /// <summary>
        /// Each Async overload sends the matching synchronous call through
        /// mDispatcher.SendWorkAsync and returns that Task; the synchronous overloads touch
        /// MainWindow directly.
        /// </summary>
        public Task RegisterHandlerAsync(KeyCombination keyCombination, Action handler)
        {
            return mDispatcher.SendWorkAsync(() =>
            {
                RegisterHandler(keyCombination, handler);
            });
        }

        public Task UnregisterHandlerAsync(KeyCombination keyCombination, Action handler)
        {
            return mDispatcher.SendWorkAsync(() =>
            {
                UnregisterHandler(keyCombination, handler);
            });
        }

        public Task RegisterHandlerAsync(Key key, ModifierKeys modifierKeys, Action handler)
        {
            return mDispatcher.SendWorkAsync(() =>
            {
                RegisterHandler(key, modifierKeys, handler);
            });
        }

        public Task UnregisterHandlerAsync(Key key, ModifierKeys modifierKeys, Action handler)
        {
            return mDispatcher.SendWorkAsync(() =>
            {
                UnregisterHandler(key, modifierKeys, handler);
            });
        }

        /// <summary>
        /// On first use of a combination, creates the helper and binds its Command to the gesture;
        /// an equal combination registered later reuses the stored helper and adds no second
        /// KeyBinding.
        /// </summary>
        private KeyCombinationHandlingHelper GetOrCreateHelperFor(KeyCombination keyCombination)
        {
            KeyCombinationHandlingHelper helper = null;
            if (!mKeyCombinationsRegistry.TryGetValue(keyCombination, out helper))
            {
                helper = new KeyCombinationHandlingHelper(keyCombination);
                mKeyCombinationsRegistry.Add(keyCombination, helper);
                Application.Current.MainWindow.InputBindings.Add(new KeyBinding(helper.Command, keyCombination.Key, keyCombination.ModifierKeys));
            }
            return helper;
        }

        #endregion

        #region Private helper methods

        private void RaiseKeyPressed(Key key)
        {
            // Copying the delegate keeps the null check and the call on one invocation list.
            // Unlike the modifier events, listener exceptions are not caught here.
            var localEvent = KeyPressed;
            if (localEvent != null)
            {
                localEvent(this, key);
            }
        }

        private void RaiseKeyReleased(Key key)
        {
            var localEvent = KeyReleased;
            if (localEvent != null)
            {
                localEvent(this, key);
            }
        }

        /// <summary>
        /// A throwing listener is logged instead of breaking the key or focus handler that raised
        /// the event, though later listeners in the same invocation list are skipped.
        /// </summary>
        private void RaiseModifierKeyPressed(ModifierKeys key)
        {
            var localEvent = ModifierKeyPressed;
            if (localEvent != null)
            {
                try
                {
                    localEvent(this, key);
                }
                catch (Exception outerEx)
                {
                    Log.Error(outerEx, "Error while dispaching ModifierKeyPressed");
                }
            }
        }

        private void RaiseModifierKeyReleased(ModifierKeys key)
        {
            var localEvent = ModifierKeyReleased;
            if (localEvent != null)
            {
                try
                {
                    localEvent(this, key);
                }
                catch (Exception outerEx)
                {
                    Log.Error(outerEx, "Error while dispaching ModifierKeyReleased");
                }
            }
        }

        #endregion

        #region Private EventHandlers

        private void OnMainWindowPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // Deferred to ApplicationIdle priority, so listeners run after pending input and
            // render work rather than inside the preview event; e is read when the callback runs.
            mDispatcher.BeginInvoke(() =>
            {
                // WPF reports Alt and Alt-combined strokes as Key.System with the real key in
                // SystemKey; mapping it back lets LeftAlt reach the Alt branch.
                Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

                // A modifier stroke raises both events: pressing RightShift raises
                // ModifierKeyPressed(Shift), then KeyPressed(RightShift).
                if (key == Key.LeftCtrl || key == Key.RightCtrl)
                {
                    RaiseModifierKeyPressed(ModifierKeys.Control);
                }
                else if (key == Key.LeftAlt || key == Key.RightAlt)
                {
                    RaiseModifierKeyPressed(ModifierKeys.Alt);
                }
                else if (key == Key.LeftShift || key == Key.RightShift)
                {
                    RaiseModifierKeyPressed(ModifierKeys.Shift);
                }
             
                RaiseKeyPressed(key);
            }, DispatcherPriority.ApplicationIdle);

         
        }

        private void OnMainWindowPreviewKeyUpEventHandler(object sender, KeyEventArgs e)
        {
            mDispatcher.BeginInvoke(() =>
            {
                Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

                if (key == Key.LeftCtrl || key == Key.RightCtrl)
                {
                    RaiseModifierKeyReleased(ModifierKeys.Control);
                }
                else if (key == Key.LeftAlt || key == Key.RightAlt)
                {
                    RaiseModifierKeyReleased(ModifierKeys.Alt);
                }
                else if (key == Key.LeftShift || key == Key.RightShift)
                {
                    RaiseModifierKeyReleased(ModifierKeys.Shift);
                }


                RaiseKeyReleased(key);
            });
        }

        /// <summary>
        /// Raises a release for each of Control, Alt and Shift held when focus left and not held
        /// now, since its key-up never reached this window. Example: Ctrl down, focus moves away,
        /// Ctrl released; on return the saved value is Control and Keyboard.Modifiers is None, so
        /// ModifierKeyReleased(Control) fires once.
        /// </summary>
        private void OnMainWindowGotKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (mModifiersBeforeLostFocus.HasFlag(ModifierKeys.Control) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    RaiseModifierKeyReleased(ModifierKeys.Control);
                }

                if (mModifiersBeforeLostFocus.HasFlag(ModifierKeys.Alt) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                {
                    RaiseModifierKeyReleased(ModifierKeys.Alt);
                }

                if (mModifiersBeforeLostFocus.HasFlag(ModifierKeys.Shift) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    RaiseModifierKeyReleased(ModifierKeys.Shift);
                }
            }
            finally
            {
                // Reset in finally, so a focus gain without a preceding loss compares against None
                // and raises nothing.
                mModifiersBeforeLostFocus = ModifierKeys.None;
            }
        }

        private void OnMainWindowLostKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moves between elements inside the window also pass through here; the modifiers
            // are then unchanged at the next got-focus and no release is raised.
            mModifiersBeforeLostFocus = Keyboard.Modifiers;
        }

        #endregion

        #region IKeyboardService Implementation

        public event EventHandler<Key> KeyPressed;
        public event EventHandler<Key> KeyReleased;
        public event EventHandler<ModifierKeys> ModifierKeyPressed;
        public event EventHandler<ModifierKeys> ModifierKeyReleased;
        public ModifierKeys ActiveModifierKeys
        {
            get
            {
                return Keyboard.Modifiers;
            }
        }

        #endregion

        #region Nested helper type

        private class KeyCombinationHandlingHelper
        {
            #region Constructor

            public KeyCombinationHandlingHelper(KeyCombination keyCombination)
            {
                KeyCombination = keyCombination;
                Command = new DelegateCommand(ExecuteHandlers);
            }

            #endregion

            #region Public Fields

            public readonly ICommand Command;
            public readonly KeyCombination KeyCombination;

            #endregion

            #region Public helper methods

            /// <summary>
            /// The arrays are replaced on every change, so ExecuteHandlers can iterate a snapshot
            /// while handlers add or remove others.
            /// </summary>
            public void AddHandler(Action handler)
            {
                if (!mActionHandlers.Contains(handler))
                {
                    mActionHandlers = mActionHandlers.Add(handler);
                }
            }

            public void RemoveHandler(Action handler)
            {
                // ImmutableArray.Remove returns the array unchanged when the handler is absent, so
                // removing an unknown handler has no effect.
                mActionHandlers = mActionHandlers.Remove(handler);
            }

            public void AddHandler(IKeyCombinationHandler handler)
            {
                if (!mHandlers.Contains(handler))
                {
                    mHandlers = mHandlers.Add(handler);
                }
            }

            public void RemoveHandler(IKeyCombinationHandler handler)
            {
                mHandlers = mHandlers.Remove(handler);
            }

            #endregion

            #region Private helper methods

            /// <summary>
            /// Changes made by a running handler apply from the next press. Action handlers all run
            /// before IKeyCombinationHandler ones, and each call is wrapped so one throwing handler
            /// is logged without stopping the rest.
            /// </summary>
            private void ExecuteHandlers()
            {
                var oldHandlers = mHandlers;
                var oldActionHandlers = mActionHandlers;

                foreach (var handler in oldActionHandlers)
                {
                    try
                    {
                        handler();
                    }
                    catch (Exception outerEx)
                    {
                        Log.Error(outerEx, "Error while executing key combination handler for {0}", KeyCombination);
                    }
                }

                foreach (var handler in oldHandlers)
                {
                    try
                    {
                        handler.Handle();
                    }
                    catch (Exception outerEx)
                    {
                        Log.Error(outerEx, "Error while executing key combination handler for {0}", KeyCombination);
                    }
                }
            }

            #endregion Private helper methods

            #region Private Fields

            /// <summary>
            /// Start as Empty rather than default, since a default ImmutableArray throws on
            /// Contains and enumeration.
            /// </summary>
            private System.Collections.Immutable.ImmutableArray<Action> mActionHandlers = 
                System.Collections.Immutable.ImmutableArray<Action>.Empty;

            private System.Collections.Immutable.ImmutableArray<IKeyCombinationHandler> mHandlers = 
                System.Collections.Immutable.ImmutableArray<IKeyCombinationHandler>.Empty;

            #endregion
        }

        #endregion
    }
}
