/*
 * Interpolates Assimp vector and quaternion keyframes at an integer time, blending linearly
 * between a start key and an end key.
 */
using Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
  internal static class Interpolater
  {
    /// <summary>
    /// Returns the start value unless the time lies strictly between the keys, which blends them,
    /// or equals the end time, which gives the end value. With equal keys, as after the last key,
    /// the start value comes back.
    /// </summary>
    public static Vector3 GetVector(VectorKey startKeyFrame, VectorKey endKeyFrame, int timePosition)
    {
      var nextPosition = startKeyFrame.Value.ToOpenTKVector();

      if (timePosition > startKeyFrame.Time && timePosition < endKeyFrame.Time)
      {
        nextPosition = InterpolateVector(startKeyFrame, endKeyFrame, timePosition);
      }
      else if (timePosition == endKeyFrame.Time)
      {
        nextPosition = endKeyFrame.Value.ToOpenTKVector();
      }

      return nextPosition;
    }

    public static OpenTK.Quaternion GetQuaternion(QuaternionKey startKeyFrame, QuaternionKey endKeyFrame, int timePosition)
    {
      var quaternion = startKeyFrame.Value.ToOpenTKQuaternion();

      if (timePosition > startKeyFrame.Time && timePosition < endKeyFrame.Time)
      {
        quaternion = InterpolateQuaternion(startKeyFrame, endKeyFrame, timePosition);
      }
      else if (timePosition == endKeyFrame.Time)
      {
        quaternion = endKeyFrame.Value.ToOpenTKQuaternion();
      }

      return quaternion;
    }

    /// <summary>
    /// Reached from GetVector only when start.Time &lt; time &lt; end.Time, so timeDelta is
    /// positive. Example: start t=10 X=0, end t=20 X=100 at time 15 gives 0 + 100/10*5 = 50.
    /// </summary>
    public static Vector3 InterpolateVector(VectorKey startKeyFrame, VectorKey endKeyFrame, int timePosition)
    {
      double timeDelta = (endKeyFrame.Time - startKeyFrame.Time);
      double p = timePosition - startKeyFrame.Time;

      return new Vector3
      {
        X = startKeyFrame.Value.X + (float)((endKeyFrame.Value.X - startKeyFrame.Value.X) / timeDelta * p),
        Y = startKeyFrame.Value.Y + (float)((endKeyFrame.Value.Y - startKeyFrame.Value.Y) / timeDelta * p),
        Z = startKeyFrame.Value.Z + (float)((endKeyFrame.Value.Z - startKeyFrame.Value.Z) / timeDelta * p)
      };
    }

    /// <summary>
    /// Blends the four quaternion components one by one, with the same formula as
    /// InterpolateVector.
    /// </summary>
    public static OpenTK.Quaternion InterpolateQuaternion(QuaternionKey startKeyFrame, QuaternionKey endKeyFrame, int timePosition)
    {
      double timeDelta = (endKeyFrame.Time - startKeyFrame.Time);
      double p = timePosition - startKeyFrame.Time;

      var positionQuat = new OpenTK.Quaternion
      {
        X = startKeyFrame.Value.X + (float)((endKeyFrame.Value.X - startKeyFrame.Value.X) / timeDelta * p),
        Y = startKeyFrame.Value.Y + (float)((endKeyFrame.Value.Y - startKeyFrame.Value.Y) / timeDelta * p),
        Z = startKeyFrame.Value.Z + (float)((endKeyFrame.Value.Z - startKeyFrame.Value.Z) / timeDelta * p),
        W = startKeyFrame.Value.W + (float)((endKeyFrame.Value.W - startKeyFrame.Value.W) / timeDelta * p)
      };

      return positionQuat;
    }

    /// <summary>
    /// Ignores the end key and the time and copies the start value.
    /// </summary>
    public static Vector3 NonInterpolatedStartVector(VectorKey startKeyFrame, VectorKey endKeyFrame, int timePosition)
    {
      return new Vector3
      {
        X = startKeyFrame.Value.X,
        Y = startKeyFrame.Value.Y,
        Z = startKeyFrame.Value.Z
      };
    }

    /// <summary>
    /// Ignores the end key and the time and copies the start quaternion's four components.
    /// </summary>
    public static OpenTK.Quaternion NonInterpolatedStartQuaternion(QuaternionKey startKeyFrame, QuaternionKey endKeyFrame, int timePosition)
    {
      var positionQuat = new OpenTK.Quaternion
      {
        X = startKeyFrame.Value.X,
        Y = startKeyFrame.Value.Y,
        Z = startKeyFrame.Value.Z,
        W = startKeyFrame.Value.W
      };

      return positionQuat;
    }
  }
}
