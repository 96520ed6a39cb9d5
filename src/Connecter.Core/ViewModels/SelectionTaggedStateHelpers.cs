/*
 * Maps the three SelectionTaggedState values to and from a three-state bool?, in which null stands
 * for Some, false for None and true for All.
 */
using System;

namespace Connecter.ViewModels
{
    public enum SelectionTaggedState { None, Some, All }

    public static class SelectionTaggedStateExtensions
    {
        public static bool? ToBoolean(this SelectionTaggedState state)
        {
            bool? result = null;

            switch (state)
            {
            case SelectionTaggedState.None:
                result = false;
                break;
            case SelectionTaggedState.Some:
                result = null;
                break;
            case SelectionTaggedState.All:
                result = true;
                break;
            default:
                // Reached only by values outside the three named members, such as
                // (SelectionTaggedState)5.
                throw new NotSupportedException($"this {nameof(SelectionTaggedState)} is not supported: {state}");
            }

            return result;
        }

        public static SelectionTaggedState ToSelectionTaggedState(this bool? state)
        {
            // The inverse of ToBoolean, so each state round-trips: All gives true, and true gives
            // All back.
            return state == null ?
                SelectionTaggedState.Some :
                state == false ?
                    SelectionTaggedState.None :
                    SelectionTaggedState.All;
        }
    }
}
