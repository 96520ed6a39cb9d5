/*
 * An immutable box defined by two opposite corners. Its centre is computed once in the
 * constructor, and every other corner, edge direction and size is derived on demand. "Front" means
 * the Max.Z face and "top" means the Max.Y side. Min and max are not required to be ordered:
 * Width, Height and Depth take absolute differences, while the axis vectors flip sign when a min
 * component exceeds its max.
 */
using OpenTK;
using System;

namespace Sybelio.Graphics
{
    public struct AxisAlignedBoundingBox
    {
        readonly Vector3 mMin;

        readonly Vector3 mMax;

        readonly Vector3 mCenter;

        public Vector3 Min { get { return mMin; } }

        public Vector3 Max { get { return mMax; } }

        public Vector3 Center { get { return mCenter; } }

        public Vector3 FrontTopLeft
        {
            // For example, min (0,0,0) and max (2,4,6) give (0,4,6).
            get { return new Vector3(Min.X, Max.Y, Max.Z); }
        }

        public Vector3 FrontTopRight
        {
            get { return Max; }
        }

        public Vector3 FrontBottomLeft
        {
            get { return new Vector3(Min.X, Min.Y, Max.Z); }
        }

        public Vector3 FrontBottomRight
        {
            get { return new Vector3(Max.X, Min.Y, Max.Z); }
        }

        public Vector3 FrontCenter
        {
            get { return new Vector3(Center.X, Center.Y, Max.Z); }
        }

        public Vector3 TopCenter
        {
            get { return new Vector3(Center.X, Max.Y, Center.Z); }
        }

        public Vector3 YAxis
        {
            get
            {
                // The two points differ only in Y; with min (0,0,0) and max (2,4,6) the difference
                // is (0,4,0), which normalises to (0,1,0).
                Vector3 depVector = FrontTopLeft - FrontBottomLeft;
                depVector.Normalize();
                return depVector;
            }
        }

        public Vector3 XAxis
        {
            get
            {
                // The two points differ only in X, so this gives (1,0,0) when Max.X is greater
                // than Min.X.
                Vector3 depVector = FrontTopRight - FrontTopLeft;
                depVector.Normalize();
                return depVector;
            }
        }

        public Vector3 ZAxis
        {
            get
            {
                // FrontCenter and Center differ only in Z, by half the depth, so the result points
                // along ±Z.
                Vector3 depVector = FrontCenter - Center;
                depVector.Normalize();
                return depVector;
            }
        }

        public float Width
        {
            // For example, min (0,0,0) and max (2,4,6) give a Width of 2, Height of 4 and Depth of
            // 6.
            get { return Math.Abs(Min.X - Max.X); }
        }

        public float Height
        {
            get { return Math.Abs(Min.Y - Max.Y); }
        }

        public float Depth
        {
            get { return Math.Abs(Min.Z - Max.Z); }
        }

        public AxisAlignedBoundingBox(Vector3 min, Vector3 max)
        {
            mMin = min;
            mMax = max;
            // The midpoint of each component; for example, min (0,0,0) and max (2,4,6) give a
            // centre of (1,2,3).
            mCenter = new Vector3((mMin.X + mMax.X) / 2, (mMin.Y + mMax.Y) / 2, (mMin.Z + mMax.Z) / 2);
        }
    }
}
