/*
 * Describes an allowed numeric span as boxed minimum and maximum plus a float step. The typed
 * factories box int, long, float or double bounds through Create. The Is properties report which
 * type was used by checking the runtime type of MinValue alone. MinValueAs and MaxValueAs unbox
 * the bounds back to a requested type.
 */
using System;

namespace Connecter
{
    public class ParamRange
    {
        public static ParamRange Int(int minValue, int maxValue, int step = 1)
        {
            return Create(minValue, maxValue, step);
        }

        /// <summary>
        /// The int step becomes a float, which holds integers exactly only up to 16777216, so a
        /// step of 16777217 is stored as 16777216.
        /// </summary>
        public static ParamRange Long(long minValue, long maxValue, int step = 1)
        {
            return Create(minValue, maxValue, step);
        }

        public static ParamRange Float(float minValue, float maxValue, float step = 1)
        {
            return Create(minValue, maxValue, step);
        }

        public static ParamRange Double(double minValue, double maxValue, float step = 1)
        {
            return Create(minValue, maxValue, step);
        }

        public static ParamRange Create<T>(T minValue, T maxValue, float step)
        {
            return new ParamRange(minValue, maxValue, step);
        }
       
        public object MinValue { get; private set; }
        public object MaxValue { get; private set; }

        public float Step { get; private set; }

        /// <summary>
        /// Only MinValue is inspected, so a range with an int minimum and a long maximum reports
        /// IsInt. A null MinValue throws NullReferenceException.
        /// </summary>
        public bool IsInt { get { return MinValue.GetType() == typeof(int); } }
        public bool IsLong { get { return MinValue.GetType() == typeof(long); } }
        public bool IsFloat { get { return MinValue.GetType() == typeof(float); } }
        public bool IsDouble { get { return MinValue.GetType() == typeof(double); } }

        public ParamRange(object minValue, object maxValue, float step)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            Step = step;
        }

        /// <summary>
        /// Unboxing needs the exact stored type: Int(0, 10).MinValueAs&lt;long&gt;() throws
        /// InvalidCastException even though int widens to long.
        /// </summary>
        public T MinValueAs<T>()
        {
            return (T)MinValue;
        }

        public T MaxValueAs<T>()
        {
            return (T)MaxValue;
        }
    }
}
