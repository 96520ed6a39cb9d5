using System;

namespace Sybelio.Graphics
{
    public enum AngleUnit
    {
        Radians,
        Degrees
    }

    /// <summary>
    /// An angle value with its unit. Converting to a number gives radians.
    /// </summary>
    public struct Angle
    {
        public float Value { get; private set; }

        public AngleUnit Unit { get; private set; }

        public Angle(float value, AngleUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        /// <summary>
        /// An angle given in degrees, held in radians: 180 gives π.
        /// </summary>
        public static Angle InRadianceFromDegrees(double degrees)
        {
            return new Angle((float)(degrees * Math.PI / 180.0), AngleUnit.Radians);
        }

        public Angle ToDegrees()
        {
            return Unit == AngleUnit.Degrees ? this : new Angle((float)(Value * 180.0 / Math.PI), AngleUnit.Degrees);
        }

        public Angle ToRadians()
        {
            return Unit == AngleUnit.Radians ? this : new Angle((float)(Value * Math.PI / 180.0), AngleUnit.Radians);
        }

        public static explicit operator float(Angle angle)
        {
            return angle.ToRadians().Value;
        }

        /// <summary>
        /// A number is taken as radians.
        /// </summary>
        public static explicit operator Angle(float radians)
        {
            return new Angle(radians, AngleUnit.Radians);
        }
    }
}
