using System;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
    internal static class AngleExtensions
    {
        /// <summary>
        /// The same direction within one turn, [0, 2π) in radians: 2.5π gives 0.5π, -0.5π gives 1.5π.
        /// </summary>
        public static Angle Clip(this Angle angle)
        {
            const double fullTurn = 2 * Math.PI;
            double radians = angle.ToRadians().Value % fullTurn;
            if (radians < 0)
            {
                radians += fullTurn;
            }
            return new Angle((float)radians, AngleUnit.Radians);
        }
    }
}
