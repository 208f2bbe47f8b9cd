using System;
using Microsoft.DirectX;

namespace IxtaLia
{
    /// <summary>
    /// Contains useful Game Math.
    /// </summary>
    public class DSMath
    {
        /// <summary>
        /// These are the results of ShortestDirectionToRadAngle; enumSame means both ways are
        /// equally long.
        /// </summary>
        public enum enumSHORTDISTTOANGLE { enumCCW, enumCW, enumSame };
        /// <summary>
        /// Constructor.
        /// </summary>
        public DSMath() { }

		/// <summary>
		/// Determines the shortest direction and distance a
		/// given angle (CurAngle) needs to go to get to another
		/// angle (TargetAngle).
		/// </summary>
		/// <param name="nCurAngle">The angle you are starting at.</param>
		/// <param name="nTargetAngle">The target angle.</param>
        /// <returns>Direction</returns>
        public static enumSHORTDISTTOANGLE ShortestDirectionToRadAngle(double nCurAngle, double nTargetAngle)
        {

            double nAngleDistanceCCW = 0f;
            double nAngleDistanceCW = 0f;
            enumSHORTDISTTOANGLE nReturnDirection = enumSHORTDISTTOANGLE.enumSame; ;

            try
            {

                nAngleDistanceCCW = DSMath.DistanceToRadAngleGoingCCW(nCurAngle, nTargetAngle);
                nAngleDistanceCW = DSMath.DistanceToRadAngleGoingCW(nCurAngle, nTargetAngle);


                // Equal distances include both being zero, and also exactly opposite angles, such
                // as 0 and pi, where both ways are pi.
                if (nAngleDistanceCCW == nAngleDistanceCW)
                {
                    //You're already pointing the way you need to.
                    nReturnDirection = enumSHORTDISTTOANGLE.enumSame;
                }
                else if (nAngleDistanceCCW < nAngleDistanceCW)
                {
                    //You should turn CCW.
                    nReturnDirection = enumSHORTDISTTOANGLE.enumCCW;
                }
                else
                {
                    //You should turn CW.
                    nReturnDirection = enumSHORTDISTTOANGLE.enumCW;
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.ShortestDirectionToRadAngle Failed.", oException);
            }
            return nReturnDirection;
        }

        /// <summary>
        /// Determines the rad ccw distance between the cur angle
        /// and the target angle.
        /// </summary>
        /// <param name="nCurAngle">The current angle.</param>
        /// <param name="nTargetAngle">The target angle.</param>
        /// <returns>Distance CCW.</returns>
        public static double DistanceToRadAngleGoingCCW(double nCurAngle, double nTargetAngle)
        {
            double nAngleDistance = 0f;
            // Both angles are brought into the 0 to 2*pi range first, so the differences below
            // stay within one turn.
            double nNormalCurAngle = NormalizeRadAngle(nCurAngle);
            double nNormalTargetAngle = NormalizeRadAngle(nTargetAngle);

            try
            {
                if (nNormalCurAngle < nNormalTargetAngle)
                {
                    nAngleDistance = (double)(nNormalTargetAngle - nNormalCurAngle);
                }
                else if (nNormalCurAngle > nNormalTargetAngle)
                {
                    // The CCW path wraps through 2*pi. For example, from 5 to 1 it is 2*pi - 5 +
                    // 1, about 2.28.
                    nAngleDistance = (double)(System.Math.PI * 2d - nNormalCurAngle + nNormalTargetAngle);
                }
                else
                {
                    nAngleDistance = 0f;
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.DistanceToRadAngleGoingCCW Failed.", oException);
            }
            return nAngleDistance;
        }

        /// <summary>
        /// Determines the rad cw distance between the cur angle
        /// and the target angle.
        /// </summary>
        /// <param name="nCurAngle">The current angle.</param>
        /// <param name="nTargetAngle">The target angle.</param>
        /// <returns>Distance CW.</returns>
        public static double DistanceToRadAngleGoingCW(double nCurAngle, double nTargetAngle)
        {
            double nAngleDistance = 0f;
            double nNormalCurAngle = NormalizeRadAngle(nCurAngle);
            double nNormalTargetAngle = NormalizeRadAngle(nTargetAngle);

            try
            {
                if (nNormalCurAngle < nNormalTargetAngle)
                {
                    // The CW path wraps backwards through 0. For example, from 1 to 5 it is 1 +
                    // 2*pi - 5, about 2.28.
                    nAngleDistance = nNormalCurAngle + (double)System.Math.PI * 2f - nNormalTargetAngle;
                }
                else if (nNormalCurAngle > nNormalTargetAngle)
                {
                    nAngleDistance = nNormalCurAngle - nNormalTargetAngle;
                }
                else
                {
                    nAngleDistance = 0f;
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.DistanceToRadAngleGoingCW Failed.", oException);
            }
            return nAngleDistance;
        }

        /// <summary>
        /// Finds the smallest difference between two angles.
        /// </summary>
        /// <param name="nAngle1">An angle.</param>
        /// <param name="nAngle2">Another angle.</param>
        /// <returns>The smallest distance between the two angles.</returns>
        public static double AngleRadDiff(double nAngle1, double nAngle2)
        {
            double nNormalAngle1 = 0d;
            double nNormalAngle2 = 0d;
            double nReturn = 0d;

            nNormalAngle1 = DSMath.NormalizeRadAngle(nAngle1);
            nNormalAngle2 = DSMath.NormalizeRadAngle(nAngle2);
            
            // The result is the shorter of the two ways round, so it is always between 0 and pi.
            nReturn = DSMisc.Min(DistanceToRadAngleGoingCCW(nNormalAngle1, nNormalAngle2), DistanceToRadAngleGoingCW(nNormalAngle1, nNormalAngle2));

            return nReturn;
        }

        /// <summary>
        /// Compares each angle and its opposite (angle plus pi) against the other's pair and
        /// returns the smallest distance. Angles that differ by pi count as 0 apart.
        /// </summary>
        public static double Angle90DegDiff(double nAngle1, double nAngle2)
        {
            double[] nNormalAngle1 = new double[2];
            double[] nNormalAngle2 = new double[2];
            // The start value is a full turn, larger than any distance found, so the first Min
            // always replaces it.
            double nReturn = System.Math.PI * 2d;

            nNormalAngle1[0] = DSMath.NormalizeRadAngle(nAngle1);
            nNormalAngle2[0] = DSMath.NormalizeRadAngle(nAngle2);

            // The opposite is built by adding or subtracting pi, whichever keeps it nearer the 0
            // to 2*pi range.
            if (nNormalAngle1[0] < System.Math.PI)
            {
                nNormalAngle1[1] = DSMath.NormalizeRadAngle(nAngle1 + System.Math.PI);
            }
            else
            {
                nNormalAngle1[1] = DSMath.NormalizeRadAngle(nAngle1 - System.Math.PI);
            }
            if (nNormalAngle2[0] < System.Math.PI)
            {
                nNormalAngle2[1] = DSMath.NormalizeRadAngle(nAngle2 + System.Math.PI);
            }
            else
            {
                nNormalAngle2[1] = DSMath.NormalizeRadAngle(nAngle2 - System.Math.PI);
            }

            for (int nAnglePointer = 0; nAnglePointer < 2; nAnglePointer++)
            {
                for (int nNormalAnglePointer = 0; nNormalAnglePointer < 2; nNormalAnglePointer++)
                {
                    nReturn = DSMisc.Min(nReturn, DistanceToRadAngleGoingCCW(nNormalAngle1[nAnglePointer], nNormalAngle2[nNormalAnglePointer]));
                    nReturn = DSMisc.Min(nReturn, DistanceToRadAngleGoingCW(nNormalAngle1[nAnglePointer], nNormalAngle2[nNormalAnglePointer]));
                }
            }

            return nReturn;
        }


        /// <summary>
        /// If you increment/decrement nStart in a loop until it
        /// equals nTarget, then this function will not let nStart
        /// accidentally pass over nTarget.
        /// </summary>
        /// <param name="nTarget">The destination.</param>
        /// <param name="nStart">The starting spot.</param>
        /// <param name="nChange">The amount to Increment/Decrement.</param>
        /// <returns>Returns a number of type double.</returns>
        public static double MoveTowords(double nTarget, double nStart, double nChange)
        {
            double nReturn = 0d;

            // The step is always taken toward the target, whatever sign nChange has, and it is
            // clamped so it cannot pass the target. For example, target 10, start 8, change 5
            // gives 10.
            if (nTarget < nStart)
            {
                if ((nStart + (System.Math.Abs(nChange) * -1d)) < nTarget)
                {
                    nReturn = nTarget;
                }
                else
                {
                    nReturn = nStart + (System.Math.Abs(nChange) * -1d);
                }
            }
            else
            {
                if ((nStart + System.Math.Abs(nChange)) > nTarget)
                {
                    nReturn = nTarget;
                }
                else
                {
                    nReturn = nStart + System.Math.Abs(nChange);
                }
            }
            return nReturn;
        }
        /// <summary>
        /// Moves the current angle a given amount towards a rad angle.
        /// </summary>
        /// <param name="nCurAngle">The current angle.</param>
        /// <param name="nChangeAmount">The amount to change.</param>
        /// <param name="nTargetAngle">The angle you are changing towards.</param>
        /// <returns>The cur angle moved.</returns>
        public static double MoveRadAngleTwordsRadAngle(double nCurAngle, double nChangeAmount, double nTargetAngle)
        {
            double nAngleDistanceCW = 0f;
            double nAngleDistanceCCW = 0f;
            double nReturn = 0f;

            try
            {
                nAngleDistanceCCW = DSMath.DistanceToRadAngleGoingCCW(nCurAngle, nTargetAngle);
                nAngleDistanceCW = DSMath.DistanceToRadAngleGoingCW(nCurAngle, nTargetAngle);
                // Both distances are zero only when the normalized angles are equal.
                if ((nAngleDistanceCW == 0f) && (nAngleDistanceCCW == 0f))
                {
                    //You're already pointing the way you need to.
                    nReturn = nCurAngle;
                }
                else if (nAngleDistanceCCW < nAngleDistanceCW)
                {
                    //You should turn CCW.
                    if (nAngleDistanceCCW > nChangeAmount)
                    {
                        // The result can pass 2*pi here; the normalization below wraps it.
                        nReturn = nCurAngle + nChangeAmount;
                    }
                    else
                    {
                        // When the step would reach or pass the target, it snaps exactly to the
                        // target so it cannot overshoot or oscillate.
                        nReturn = nTargetAngle;
                    }
                }
                else
                {
                    //You should turn CW.
                    if (nAngleDistanceCW > nChangeAmount)
                    {
                        nReturn = nCurAngle - nChangeAmount;
                    }
                    else
                    {
                        nReturn = nTargetAngle;
                    }
                }

                // The returned angle is always normalized, even when the input was not.
                nReturn = NormalizeRadAngle(nReturn);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.MoveRadAngleTwordsAngle Failed.", oException);
            }
            return nReturn;
        }

        /// <summary>
        /// Normalizes an angle into the cannonical numeric range (radians)
        /// of 0 to 360 or 0 to 2*pi.
        /// </summary>
        /// <param name="nAngle">Angle in radians.</param>
        /// <returns>Cannonical angle.</returns>
        public static double NormalizeRadAngle(double nAngle)
        {
            double nReturn = nAngle;
            long nTemp = 0;

            try
            {

                // An angle of exactly 2*pi is left as it is, so the upper end of the range is
                // inclusive.
                if (nReturn > System.Math.PI * 2d)
                {
                    // This counts whole turns to strip. For example, 7 radians has 1 turn, leaving
                    // about 0.717.
                    nTemp = (long)(nReturn / (System.Math.PI * 2d));

                    nReturn = (double)nReturn - ((double)nTemp * System.Math.PI * 2d);
                }
                else
                {
                    if (nReturn < 0f)
                    {
                        // One extra turn is added so the result ends up non-negative. For example,
                        // -1 gives 0 + 1 turn, which is about 5.283. An exact multiple such as
                        // -2*pi becomes 2*pi, not 0.
                        nTemp = (long)(-nReturn / (System.Math.PI * 2d)) + (long)1;

                        nReturn = (double)nReturn + ((System.Math.PI * 2d) * nTemp);
                    }
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.NormalizeRadAngle Failed.", oException);
            }
            return nReturn;
        }
        /// <summary>
        /// Calculates an angle relative to the X axis between two points.
        /// </summary>
        /// <param name="nX1">X ordinate for first point.</param>
        /// <param name="nY1">Y ordinate for first point.</param>
        /// <param name="nX2">X ordinate for second point.</param>
        /// <param name="nY2">Y ordinate for second point.</param>
        /// <returns>The angle.</returns>
        public static double CalculateRadAngle(double nX1, double nY1, double nX2, double nY2)
        {
            double nAngle = 0f;
            double nChangeInX = (double)nX2 - (double)nX1;
            double nChangeInY = (double)nY2 - (double)nY1;

            try
            {
                // Vertical and horizontal cases are handled first so the divisions below never
                // divide by zero. Equal points fall here and give pi/2.
                if (nChangeInX == 0)
                {
                    if (nChangeInY < 0)
                    {
                        // Straight down is 3*pi/2, keeping results in the 0 to 2*pi range rather
                        // than negative.
                        nAngle = ( System.Math.PI + System.Math.PI / 2d );
                    }
                    else
                    {
                        nAngle = System.Math.PI / 2d ;
                    }
                }
                else if (nChangeInY == 0)
                {
                    if (nChangeInX > 0)
                    {
                        nAngle = 0f;
                    }
                    else
                    {
                        nAngle = System.Math.PI;
                       
                    }
                }
                else if ((nChangeInX > 0) && (nChangeInY > 0))
                {
                    nAngle = (double)System.Math.Atan((double)nChangeInY / (double)nChangeInX);
                }
                else if ((nChangeInX < 0) && (nChangeInY > 0))
                {
                    // The ratio is flipped, x over y, so atan measures from the +Y axis and pi/2
                    // moves it into the second quadrant. For example, dx -1, dy 1 gives pi/4 +
                    // pi/2 = 3*pi/4.
                    nAngle = (double)System.Math.Atan((double)System.Math.Abs(nChangeInX) / (double)nChangeInY) + System.Math.PI / 2d;
                }
                else if ((nChangeInX < 0) && (nChangeInY < 0))
                {
                    // Both deltas are negative, so the ratio is positive and pi is added to reach
                    // the third quadrant. For example, dx -1, dy -1 gives 5*pi/4.
                    nAngle = (double)System.Math.Atan((double)nChangeInY / (double)nChangeInX) + System.Math.PI;
                }
                else if ((nChangeInX > 0) && (nChangeInY < 0))
                {
                    // This measures from the -Y axis, so adding 3*pi/2 gives the fourth quadrant.
                    // For example, dx 1, dy -1 gives 7*pi/4.
                    nAngle = (double)System.Math.Atan((double)nChangeInX / (double)System.Math.Abs(nChangeInY)) + ( System.Math.PI + System.Math.PI / 2d  );
                }
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.CalculateRadAngle Failed.", oException);
            }
            return nAngle;
        }

        /// <summary>
        /// Convert degrees into radians.
        /// </summary>
        /// <param name="nDeg">An angle in degrees.</param>
        /// <returns>The same angle in radians.</returns>
        public static double DegToRad(double nDeg)
        {
            double nAngle = 0f;

            try
            {
                // Degrees are scaled by 2*pi/360. For example, 90 gives pi/2.
                nAngle = (double)nDeg / 360d * ( System.Math.PI * 2d );
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.DegToRad Failed.", oException);
            }
            return nAngle;
        }

        /// <summary>
        /// Converts an angle in radians to the same angle in degrees.
        /// </summary>
        /// <param name="nRad">An angle in radians.</param>
        /// <returns>The same angle in degrees.</returns>
        public static double RadToDeg(double nRad)
        {
            double nAngle = 0f;

            try
            {
                // Radians are scaled by 360/(2*pi). For example, pi gives 180.
                nAngle = (double)nRad / ( System.Math.PI * 2d) * 360d;
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.RadToDeg Failed.", oException);
            }
            return nAngle;
        }

        /// <summary>
        /// Finds the Distance between two 2D points.
        /// </summary>
        /// <param name="dX1">The first point's X component.</param>
        /// <param name="dY1">The first point's Y component.</param>
        /// <param name="dX2">The second point's X component.</param>
        /// <param name="dY2">The second point's Y component.</param>
        /// <returns>The Distance between the two points.</returns>
        public static double Distance(double dX1, double dY1, double dX2, double dY2)
        {
            double dReturn = 0d;
            try
            {
                dReturn = (double)System.Math.Sqrt((double)((dX2 - dX1) * (dX2 - dX1)) + (double)((dY2 - dY1) * (dY2 - dY1)));
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.Distance Failed.", oException);
            }
            return dReturn;
        }

        /// <summary>
        /// Finds the Distance between two 3D points.
        /// </summary>
        /// <param name="dX1">The first point's X component.</param>
        /// <param name="dY1">The first point's Y component.</param>
        /// <param name="dZ1">The first point's Z component.</param>
        /// <param name="dX2">The second point's X component.</param>
        /// <param name="dY2">The second point's Y component.</param>
        /// <param name="dZ2">The second point's Z component.</param>
        /// <returns>The Distance between the two points.</returns>
        public static double Distance(double dX1, double dY1, double dZ1, double dX2, double dY2, double dZ2)
        {
            double dReturn = 0d;
            try
            {
                dReturn = (double)System.Math.Sqrt((double)((dX2 - dX1) * (dX2 - dX1)) + (double)((dY2 - dY1) * (dY2 - dY1)) + (double)((dZ2 - dZ1) * (dZ2 - dZ1)));
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.Distance Failed.", oException);
            }
            return dReturn;
        }

        /// <summary>
        /// Finds the Distance between two 3D points.
        /// </summary>
        /// <param name="vPoint1">The first point.</param>
        /// <param name="vPoint2">The second point.</param>
        /// <returns>The Distance between the two points.</returns>
        public static double Distance(Vector3 vPoint1, Vector3 vPoint2)
        {
            double dReturn = 0d;
            try
            {
                dReturn = Distance(vPoint1.X, vPoint1.Y, vPoint1.Z, vPoint2.X, vPoint2.Y, vPoint2.Z);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.Distance Failed.", oException);
            }
            return dReturn;
        }

        /// <summary>
        /// Finds the Distance between two 2D points.
        /// </summary>
        /// <param name="vPoint1">The first point.</param>
        /// <param name="vPoint2">The second point.</param>
        /// <returns>The Distance between the two points.</returns>
        public static double Distance(Vector2 vPoint1, Vector2 vPoint2)
        {
            double dReturn = 0d;
            try
            {
                // Both z values are zero, so the 3D formula reduces to the 2D distance.
                dReturn = Distance(vPoint1.X, vPoint1.Y, 0f, vPoint2.X, vPoint2.Y, 0f);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.Distance Failed.", oException);
            }
            return dReturn;
        }

        /// <summary>
        /// Finds the Distance between two Points (System.Drawing.Point).
        /// </summary>
        /// <param name="oPoint1">The first point.</param>
        /// <param name="oPoint2">The second point.</param>
        /// <returns>The Distance between the two points.</returns>
        public static double Distance(System.Drawing.Point oPoint1, System.Drawing.Point oPoint2)
        {
            double dReturn = 0d;
            try
            {
                // Integer coordinates are widened to double before subtracting, so large
                // differences do not overflow int.
                dReturn = Distance(oPoint1.X, oPoint1.Y, 0f, oPoint2.X, oPoint2.Y, 0f);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.Distance Failed.", oException);
            }
            return dReturn;
        }

        /// <summary>
        /// Returns 1 if the number is positive, else -1.
        /// </summary>
        /// <param name="nValue">The number to check.</param>
        /// <returns>1 or -1.</returns>
        public static long Sign(long nValue)
        {
            // Zero counts as positive and returns 1, so the result is never 0.
            long nReturn = 1;

            if (nValue < 0) { nReturn = -1; }

            return nReturn;
        }

        /// <summary>
        /// Returns 1 if positive, else -1.
        /// </summary>
        /// <param name="nValue">The number to test.</param>
        /// <returns>Sign</returns>
        public static int Sign(int nValue)
        {
            int nReturn = 1;

            if (nValue < 0) { nReturn = -1; }

            return nReturn;
        }

        /// <summary>
        /// Returns 1d if positive, else -1d.
        /// </summary>
        /// <param name="nValue">The number to test.</param>
        /// <returns>Sign</returns>
        public static double Sign(double nValue)
        {
            double nReturn = 1d;

            if (nValue < 0d) { nReturn = -1d; }

            return nReturn;
        }

        /// <summary>
        /// Transposes the matrix, and then multiplies it by the vector.
        /// </summary>
        public static Vector3 VectorMatrixMultiply(Matrix oMatrix, Vector3 oVector)
        {

            Vector3 oReturn;
            float nNextX = 0f, nNextY = 0f, nNextZ = 0f;
            try
            {
                // Each output uses a row of the matrix with w taken as 1, so the row sums include
                // M14, M24 and M34.
                nNextX = ( (oMatrix.M11 * oVector.X) + (oMatrix.M12 * oVector.Y) +
                    (oMatrix.M13 * oVector.Z) + (oMatrix.M14 * (float)1) );
                nNextY = ( (oMatrix.M21 * oVector.X) + (oMatrix.M22 * oVector.Y) +
                    (oMatrix.M23 * oVector.Z) + (oMatrix.M24 * (float)1) );
                nNextZ = ( (oMatrix.M31 * oVector.X) + (oMatrix.M32 * oVector.Y) +
                    (oMatrix.M33 * oVector.Z) + (oMatrix.M34 * (float)1) );

                oReturn = new Vector3(nNextX, nNextY, nNextZ);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.VectorMatrixMultiply Failed.", oException);
            }
            return oReturn;
        }
        /// <summary>
        /// Transposes the matrix, and then multiplies it by the vector.
        /// </summary>
        public static Vector4 VectorMatrixMultiply(Matrix oMatrix, Vector4 oVector)
        {

            Vector4 oReturn;
            float nNextX = 0f, nNextY = 0f, nNextZ = 0f, nNextW = 0f;
            try
            {
                // This uses rows of the matrix, i.e. the transpose of MatrixVectorMultiply below.
                nNextX = ((oMatrix.M11 * oVector.X) + (oMatrix.M12 * oVector.Y) +
                    (oMatrix.M13 * oVector.Z) + (oMatrix.M14 * oVector.W));
                nNextY = ((oMatrix.M21 * oVector.X) + (oMatrix.M22 * oVector.Y) +
                    (oMatrix.M23 * oVector.Z) + (oMatrix.M24 * oVector.W));
                nNextZ = ((oMatrix.M31 * oVector.X) + (oMatrix.M32 * oVector.Y) +
                    (oMatrix.M33 * oVector.Z) + (oMatrix.M34 * oVector.W));
                nNextW = ((oMatrix.M41 * oVector.X) + (oMatrix.M42 * oVector.Y) +
                    (oMatrix.M43 * oVector.Z) + (oMatrix.M44 * oVector.W));

                oReturn = new Vector4(nNextX, nNextY, nNextZ, nNextW);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.VectorMatrixMultiply Failed.", oException);
            }
            return oReturn;
        }

        /// <summary>
        /// Multiplies a vector by a matrix.
        /// </summary>
        /// <param name="oMatrix">The matrix.</param>
        /// <param name="oVector">The vector.</param>
        /// <returns>The transformed vector.</returns>
        public static Vector3 MatrixVectorMultiply(Matrix oMatrix, Vector3 oVector)
        {

            Vector3 oReturn;
            float nNextX = 0f, nNextY = 0f, nNextZ = 0f;
            try
            {
                // Each output uses a column of the matrix with w taken as 1, so M41..M43 add the
                // translation. The fourth column is ignored and there is no divide by w.
                nNextX = (float)((oMatrix.M11 * oVector.X) + (oMatrix.M21 * oVector.Y) +
                    (oMatrix.M31 * oVector.Z) + (oMatrix.M41 * 1));
                nNextY = (float)((oMatrix.M12 * oVector.X) + (oMatrix.M22 * oVector.Y) +
                    (oMatrix.M32 * oVector.Z) + (oMatrix.M42 * 1));
                nNextZ = (float)((oMatrix.M13 * oVector.X) + (oMatrix.M23 * oVector.Y) +
                    (oMatrix.M33 * oVector.Z) + (oMatrix.M43 * 1));

                oReturn = new Vector3(nNextX, nNextY, nNextZ);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.VectorMatrixMultiply Failed.", oException);
            }
            return oReturn;
        }

        /// <summary>
        /// Multiplies a vector by a matrix.
        /// </summary>
        /// <param name="oMatrix">The matrix.</param>
        /// <param name="oVector">The vector.</param>
        /// <returns>The transformed vector.</returns>
        public static Vector4 MatrixVectorMultiply(Matrix oMatrix, Vector4 oVector)
        {

            Vector4 oReturn;
            float nNextX = 0f, nNextY = 0f, nNextZ = 0f, nNextW = 0f;
            try
            {
                // All four columns are used, so w carries through with no projection divide.
                nNextX = (float)((oMatrix.M11 * oVector.X) + (oMatrix.M21 * oVector.Y) +
                    (oMatrix.M31 * oVector.Z) + (oMatrix.M41 * oVector.W));
                nNextY = (float)((oMatrix.M12 * oVector.X) + (oMatrix.M22 * oVector.Y) +
                    (oMatrix.M32 * oVector.Z) + (oMatrix.M42 * oVector.W));
                nNextZ = (float)((oMatrix.M13 * oVector.X) + (oMatrix.M23 * oVector.Y) +
                    (oMatrix.M33 * oVector.Z) + (oMatrix.M43 * oVector.W));
                nNextW = (float)((oMatrix.M14 * oVector.X) + (oMatrix.M24 * oVector.Y) +
                    (oMatrix.M34 * oVector.Z) + (oMatrix.M44 * oVector.W));

                oReturn = new Vector4(nNextX, nNextY, nNextZ, nNextW);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.VectorMatrixMultiply Failed.", oException);
            }
            return oReturn;
        }



        /// <summary>
        /// Finds a from vector, given a View Matrix.  Slight variation
        /// of "D3D Game Programming Secrets" page 68, which does the
        /// calculations for a RH view matrix.
        /// </summary>
        /// <param name="matLHView">The left hand view matrix.</param>
        /// <returns>The from vector.</returns>
        public static Vector3 FromVectorFromALHViewMatrix(Matrix matLHView)
        {
            Matrix oMatCopy;
            Vector3 fvectInverseTrans = new Vector3();

            Vector3 fvectReturn = new Vector3();
            try
            {

                // Make a copy so we don't trash the oMatView, we need to keep it
                oMatCopy = matLHView;

                // Floating pt errors start to add up if we don't do this
                oMatCopy.M41 = 0f;
                // Only the rotation part stays in the copy; the translation is read from the
                // original below.
                oMatCopy.M42 = 0f;
                oMatCopy.M43 = 0f;

                // Get the trans part of the oMatView and negate it
                fvectInverseTrans.X = -matLHView.M41;
                // The camera position is the negated view translation rotated by the transpose of
                // the rotation part. The row-based multiply gives that transpose without building
                // it.
                fvectInverseTrans.Y = -matLHView.M42;
                fvectInverseTrans.Z = -matLHView.M43;


                // Rotate it by the inverse of the oMatView
                fvectReturn = VectorMatrixMultiply(oMatCopy, fvectInverseTrans);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.FromVectorFromALHViewMatrix Failed.", oException);
            }
            return fvectReturn;
        }
        /// <summary>
        /// Given a view matrix, it returns the extracted parts of the
        /// matrix used to billboard about the x, y, and z axis.
        /// </summary>
        /// <param name="matView">The view matrix.</param>
        /// <param name="matTransRotate">The matrix multiplied onto the result.</param>
        /// <returns>The billboard matrix.</returns>
        public static Matrix BillBoardXYZ(Matrix matView, Matrix matTransRotate)
        {
            Matrix matCopyOfView, matReturn;

            try
            {
                matCopyOfView = matView;
                // The translation is cleared so that the transpose below inverts only the
                // rotation.
                matCopyOfView.M41 = 0f;
                matCopyOfView.M42 = 0f;
                matCopyOfView.M43 = 0f;
                matReturn = Matrix.Identity;
                // For a pure rotation, the transpose is its inverse, which turns the object to
                // face the camera.
                matReturn.Transpose(matCopyOfView);

                // The extra matrix is applied after the billboard rotation.
                matReturn *= matTransRotate;
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.BillBoardXYZ Failed.", oException);
            }
            return matReturn;
        }
        /// <summary>
        /// Given a view matrix, it returns the extracted parts of the
        /// matrix used to billboard about the x, y, and z axis.
        /// </summary>
        /// <param name="matView">The view matrix.</param>
        /// <returns>The billboard matrix.</returns>
        public static Matrix BillBoardXYZ(Matrix matView)
        {
            Matrix matMatrixIdentity = Matrix.Identity, matReturn;
            try
            {
            // With the identity matrix, the result is just the billboard rotation.
            matReturn = BillBoardXYZ(matView, matMatrixIdentity);
            }
            catch (Exception oException)
            {
                throw new Exception("IxtaLia.DSMath.BillBoardXYZ Failed.", oException);
            }
            return matReturn;
        }


        /// <summary>
        /// Finds an impact point, given point to test, and two points on a line.
        /// </summary>
        /// <param name="vLinePt1">The first point on the line.</param>
        /// <param name="vLinePt2">The second point on the line.</param>
        /// <param name="vPt">The point to calculate an impact point for.</param>
        /// <param name="vImpactPoint">The impact point (output).</param>
        /// <returns>The distance from the point to the line.</returns>
        public static double GetDistanceToLineFromPoint(Vector3 vLinePt1, Vector3 vLinePt2, Vector3 vPt, ref Vector3 vImpactPoint)
        {
            // x,y,z t   are the points on the line
            // testpoint is the point who's distance we're trying to find.

            //distance formula is
            // dist^2 = (lpx-testPx)^2 + (lpy - testPy) ^2 
            // dist^2 = (p1x-testPx)^2 + (p1y - testPy) ^2 + (t p2x - t p1x - testPx) ^2 + (t p2y - t p1y - testPy) ^2


            // (3) a * t + b =0
            //  a = (p2x-p1x)^2 + (p2y -p1y)^2
            //
            //  b = (p1x-testpx)(p2x -p1x) + (p1y - testPy) ( p2y - p1y)
            //  a = [ (p2x - p1x)^2 + (p2y - p1y)^2 ]

            double dX1 = vLinePt1.X;
            double dY1 = vLinePt1.Y;
            double dX2 = vLinePt2.X;
            double dY2 = vLinePt2.Y;

            double dA, dB, dC, dD;
            double dDist = 0f;
            // dA is the segment length; it is squared below to give the projection factor.
            dA = DSMisc.Distance(dX1, dY1, dX2, dY2);

            // For a near-zero-length segment there is no direction, so the first point is used as
            // the nearest point.
            if (dA < 0.00000001)
            {
                dDist = DSMisc.Distance(dX1, dY1, vPt.X, vPt.Y);
                vImpactPoint = vLinePt1;
            }
            else
            {
                dB = (vPt.X - dX1) * (dX2 - dX1) + (vPt.Y - dY1) * (dY2 - dY1);
                // dB is the position along the segment, with 0 at the first point and 1 at the
                // second. For example, segment (0,0)-(4,0) with point (1,3) gives 4/16 = 0.25.
                dB /= (dA * dA);
                
                // A projection outside the segment falls back to the nearer endpoint. Values just
                // above 0 are also treated as outside.
                if ((dB < 0.00001) || (dB > 1.0))
                {
                    //no perpendicular
                    dC = DSMisc.Distance(vPt.X, vPt.Y, dX1, dY1);
                    dD = DSMisc.Distance(vPt.X, vPt.Y, dX2, dY2);

                    if (dC > dD) { dDist = dD; dC = dX2; dD = dY2; }
                    else { dDist = dC; dC = dX1; dD = dY1; }
                }
                else
                {
                    //Perpendicular.
                    dC = dX1 + dB * (dX2 - dX1);
                    dD = dY1 + dB * (dY2 - dY1);
                    dDist = DSMisc.Distance(vPt.X, vPt.Y, dC, dD);
                }

                // On both paths, dC and dD hold the X and Y of the nearest point on the segment.
                vImpactPoint = new Vector3((float)dC, (float)dD, (float)0d);
            }
            return dDist;
        }

        /// <summary>
        /// Finds an impact point, given point to test, and two points on a line.
        /// </summary>
        /// <param name="vLinePt1">The first point on the line.</param>
        /// <param name="vLinePt2">The second point on the line.</param>
        /// <param name="vPt">The point to calculate an impact point for.</param>
        /// <param name="vImpactPoint">The impact point (output).</param>
        /// <returns>The distance from the point to the line.</returns>
        public static double GetDistanceToLineFromPoint(Vector2 vLinePt1, Vector2 vLinePt2, Vector2 vPt, ref Vector2 vImpactPoint)
        {
            // x,y,z t   are the points on the line
            // testpoint is the point who's distance we're trying to find.

            //distance formula is
            // dist^2 = (lpx-testPx)^2 + (lpy - testPy) ^2 
            // dist^2 = (p1x-testPx)^2 + (p1y - testPy) ^2 + (t p2x - t p1x - testPx) ^2 + (t p2y - t p1y - testPy) ^2


            // (3) a * t + b =0
            //  a = (p2x-p1x)^2 + (p2y -p1y)^2
            //
            //  b = (p1x-testpx)(p2x -p1x) + (p1y - testPy) ( p2y - p1y)
            //  a = [ (p2x - p1x)^2 + (p2y - p1y)^2 ]

            double dX1 = vLinePt1.X;
            double dY1 = vLinePt1.Y;
            double dX2 = vLinePt2.X;
            double dY2 = vLinePt2.Y;

            double dA, dB, dC, dD;
            double dDist = 0;
            dA = DSMisc.Distance(dX1, dY1, dX2, dY2);

            if (dA < 0.00000001)
            {
                dDist = DSMisc.Distance(dX1, dY1, vPt.X, vPt.Y);
                vImpactPoint = vLinePt1;
            }
            else
            {
                // This uses the same projection as the 3D overload above.
                dB = (vPt.X - dX1) * (dX2 - dX1) + (vPt.Y - dY1) * (dY2 - dY1);
                dB /= (dA * dA);

                if ((dB < 0.00001) || (dB > 1.0))
                {
                    dC = DSMisc.Distance(vPt.X, vPt.Y, dX1, dY1);
                    dD = DSMisc.Distance(vPt.X, vPt.Y, dX2, dY2);

                    if (dC > dD) { dDist = dD; dC = dX2; dD = dY2; }
                    else { dDist = dC; dC = dX1; dD = dY1; }
                }
                else
                {
                    dC = dX1 + dB * (dX2 - dX1);
                    dD = dY1 + dB * (dY2 - dY1);
                    dDist = DSMisc.Distance(vPt.X, vPt.Y, dC, dD);
                }

                // dC and dD hold the nearest point's coordinates, as in the 3D overload.
                vImpactPoint = new Vector2((float)dC, (float)dD);
            }
            return dDist;
        }

        /// <summary>
        /// Given a number, returns true if its a power of 2.
        /// </summary>
        /// <param name="nNumber">The number to test.</param>
        /// <returns>True or False.</returns>
        public static bool IsPowerOf2(long nNumber)
        {
            // A power of two has a single set bit, which n-1 clears. For example, 8 & 7 = 0 but 6
            // & 5 = 4. Zero also returns true.
            return ((((nNumber) - 1) & (nNumber)) == 0);
        }
    }
}
