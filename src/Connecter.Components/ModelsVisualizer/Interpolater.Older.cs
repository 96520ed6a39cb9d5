/*
 * Computes an animation channel's vector or quaternion at an integer time between two Assimp key
 * frames and returns it as an OpenTK type. GetVector and GetQuaternion pick the case. Strictly
 * between the key times they interpolate linearly; exactly at the end time they return the end
 * value; at or before the start time, or after the end time, they return the start value.
 * Quaternions are interpolated one component at a time without normalization, so values between
 * keys need not have unit length.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using Assimp;
    using OpenTK;

    internal class Interpolater
    {
        /// <summary>
        /// Example with keys at times 10 and 20: time 15 interpolates, time 20 returns the end
        /// value, and times 5 or 25 return the start value.
        /// </summary>
        public Vector3 GetVector(VectorKey startKeyFrame, VectorKey endKeyFrame, int timePosition)
        {
            Vector3 returnData = startKeyFrame.Value.ToOpenTKVector();
            if (timePosition > startKeyFrame.Time && timePosition < endKeyFrame.Time)
                returnData = InterpolateVector(startKeyFrame, endKeyFrame, timePosition);
            else if (timePosition == endKeyFrame.Time)
                returnData = endKeyFrame.Value.ToOpenTKVector();

            return returnData;
        }

        public OpenTK.Quaternion GetQuaternion(QuaternionKey startKeyFrame, QuaternionKey endKeyFrame, int timePosition)
        {
            OpenTK.Quaternion returnData = startKeyFrame.Value.ToOpenTKQuaternion();
            if (timePosition > startKeyFrame.Time && timePosition < endKeyFrame.Time)
                returnData = InterpolateQuaternion(startKeyFrame, endKeyFrame, timePosition);
            else if (timePosition == endKeyFrame.Time)
                returnData = endKeyFrame.Value.ToOpenTKQuaternion();

            return returnData;
        }

        /// <summary>
        /// Linear formula start + (end - start) / (t1 - t0) * (t - t0). For example, X = 2 at time
        /// 10 and X = 6 at time 20 give 2 + 4 / 10 * 5 = 4 at time 15. Equal key times make the
        /// divisor zero, but GetVector never calls this method then, since no integer lies strictly
        /// between them.
        /// </summary>
        public Vector3 InterpolateVector(VectorKey startKeyFrame, VectorKey endKeyFrame, int timePosition)
        {
            double endTime = endKeyFrame.Time - startKeyFrame.Time;
            double percentOfTime = timePosition - startKeyFrame.Time;
            Vector3 returnData;
            returnData.X = startKeyFrame.Value.X + (float)((endKeyFrame.Value.X - startKeyFrame.Value.X) / endTime * percentOfTime);
            returnData.Y = startKeyFrame.Value.Y + (float)((endKeyFrame.Value.Y - startKeyFrame.Value.Y) / endTime * percentOfTime);
            returnData.Z = startKeyFrame.Value.Z + (float)((endKeyFrame.Value.Z - startKeyFrame.Value.Z) / endTime * percentOfTime);
            return returnData;
        }

        /// <summary>
        /// Applies the same formula to X, Y, Z and W separately. Halfway between (0,0,0,1) and
        /// (0,1,0,0) it gives (0,0.5,0,0.5), whose length is about 0.71.
        /// </summary>
        public OpenTK.Quaternion InterpolateQuaternion(QuaternionKey startKeyFrame, QuaternionKey endKeyFrame, int timePosition)
        {
            double endTime = endKeyFrame.Time - startKeyFrame.Time;
            double percentOfTime = timePosition - startKeyFrame.Time;
            OpenTK.Quaternion quaternion = new OpenTK.Quaternion();
            quaternion.X = startKeyFrame.Value.X + (float)((endKeyFrame.Value.X - startKeyFrame.Value.X) / endTime * percentOfTime);
            quaternion.Y = startKeyFrame.Value.Y + (float)((endKeyFrame.Value.Y - startKeyFrame.Value.Y) / endTime * percentOfTime);
            quaternion.Z = startKeyFrame.Value.Z + (float)((endKeyFrame.Value.Z - startKeyFrame.Value.Z) / endTime * percentOfTime);
            quaternion.W = startKeyFrame.Value.W + (float)((endKeyFrame.Value.W - startKeyFrame.Value.W) / endTime * percentOfTime);

            return quaternion;
        }

        /// <summary>
        /// Ignores endKeyFrame and timePosition and returns the start key's value, a held step with
        /// no interpolation.
        /// </summary>
        public OpenTK.Vector3 NonInterpolatedStartVector(Assimp.VectorKey startKeyFrame, Assimp.VectorKey endKeyFrame, int timePosition)
        {
            OpenTK.Vector3 returnData;
            returnData.X = startKeyFrame.Value.X;
            returnData.Y = startKeyFrame.Value.Y;
            returnData.Z = startKeyFrame.Value.Z;
            return returnData;
        }

        /// <summary>
        /// Quaternion counterpart of NonInterpolatedStartVector: returns the start key's components
        /// unchanged.
        /// </summary>
        public OpenTK.Quaternion NonInterpolatedStartQuaternion(Assimp.QuaternionKey startKeyFrame, Assimp.QuaternionKey endKeyFrame, int timePosition)
        {
            return new OpenTK.Quaternion()
            {
                X = startKeyFrame.Value.X,
                Y = startKeyFrame.Value.Y,
                Z = startKeyFrame.Value.Z,
                W = startKeyFrame.Value.W
            };
        }
    }
}
