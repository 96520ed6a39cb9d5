/*
 * Dispatches messages of a common base type to handlers registered for the exact message type,
 * using copy-on-write storage. Registering and unregistering build a new immutable dictionary with
 * fresh handler arrays under a lock, then swap the field. Dispatch therefore reads a snapshot
 * without locking, and concurrent changes do not disturb it. Handlers run in registration order on
 * the caller's thread.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

#endregion

namespace Connecter {
    public class MessageDispatcher <TMessageBase> {
        #region Fields

        /// <summary>
        /// Replaced as a whole on each change and never mutated; arrays stored in it are not
        /// altered after insertion.
        /// </summary>
        private ImmutableDictionary <Type, Delegate[]> mHandlers;

        private readonly object mLock = new object();

        #endregion

        #region Constructor

        public MessageDispatcher() {
            mHandlers = ImmutableDictionary <Type, Delegate[]>.Empty;
        }

        #endregion

        #region Public Methods

        public void Dispatch <TMessage>(TMessage message) where TMessage : TMessageBase {
            // Reading the field once gives a consistent snapshot for the whole loop, even if a
            // handler registers or unregisters meanwhile.
            var handlers = mHandlers;
            Delegate[] array = null;

            // Lookup uses the runtime type, so Dispatch<Base>(derived) finds handlers registered
            // for Derived. Action<Derived> cannot be cast to Action<Base>, so those calls fall
            // back to DynamicInvoke. A handler's exception propagates and stops the remaining
            // handlers.
            if (handlers.TryGetValue(message.GetType(), out array)) {
                foreach (var handler in array) {
                    var handlerAction = handler as Action <TMessage>;

                    if (handlerAction != null) {
                        handlerAction(message);
                    } else {
                        handler.DynamicInvoke(message);
                    }
                }
            }
        }

        public void RegisterHandler <TMessage>(Action <TMessage> handler) where TMessage : TMessageBase {
            lock (mLock) {
                var messageType = typeof (TMessage);
                var messageHandlerList = new List <Delegate>();
                Delegate[] messageTypeDelegateArray = null;

                if (mHandlers.TryGetValue(messageType, out messageTypeDelegateArray)) {
                    messageHandlerList.AddRange(messageTypeDelegateArray);
                }

                // Duplicates are kept: registering the same delegate twice makes it run twice per
                // message.
                messageHandlerList.Add(handler);

                var oldHandlers = mHandlers;
                // The key is removed first because ImmutableDictionary.Add throws when the key
                // already exists with a different value.
                oldHandlers = oldHandlers.Remove(messageType);
                oldHandlers = oldHandlers.Add(messageType, messageHandlerList.ToArray());

                mHandlers = oldHandlers;
            }
        }

        public void UnregisterHandler <TMessage>(Action <TMessage> handler) where TMessage : TMessageBase {
            lock (mLock) {
                var messageType = typeof (TMessage);
                Delegate[] delegateArray = null;

                if (!mHandlers.TryGetValue(messageType, out delegateArray)) {
                    return;
                }

                // Contains and List.Remove use delegate equality (same target and method), and
                // only the first matching occurrence is removed.
                if (!delegateArray.Contains(handler)) {
                    return;
                }

                var oldHandlers = mHandlers;
                oldHandlers = oldHandlers.Remove(messageType);

                // When the last handler goes, the type's key is dropped rather than left holding
                // an empty array.
                if (delegateArray.Length == 1) {
                    mHandlers = oldHandlers;
                    return;
                }

                var messageHandlerList = delegateArray.ToList();
                messageHandlerList.Remove(handler);


                oldHandlers = oldHandlers.Add(messageType, messageHandlerList.ToArray());

                mHandlers = oldHandlers;
            }
        }

        #endregion
    }
}
