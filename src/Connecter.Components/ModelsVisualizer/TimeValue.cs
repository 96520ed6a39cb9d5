
/*
 * Wraps an int that is set once at construction and converts implicitly back to int.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal class TimeValue
    {
        public int Value { get; private set; }

        public TimeValue(int value)
        {
            Value = value;
        }

        // User-defined conversion to int
        static public implicit operator int(TimeValue v)
        {
            // Converting a null TimeValue throws NullReferenceException here.
            return v.Value;
        }
    }
}
