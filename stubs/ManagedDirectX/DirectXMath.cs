// Stand-in for Managed DirectX (namespace Microsoft.DirectX): the math types the project computes with.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
    #region Vector2

    /// <summary>
    /// A 2D vector.
    /// </summary>
    [Serializable]
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Empty
        {
            get { return new Vector2(); }
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public float LengthSq()
        {
            return X * X + Y * Y;
        }

        /// <summary>
        /// Scales this vector to length 1 (a zero vector stays zero).
        /// </summary>
        public void Normalize()
        {
            float nLength = Length();
            if (nLength != 0)
            {
                X /= nLength;
                Y /= nLength;
            }
        }

        public static Vector2 operator +(Vector2 vLeft, Vector2 vRight)
        {
            return new Vector2(vLeft.X + vRight.X, vLeft.Y + vRight.Y);
        }

        public static Vector2 operator -(Vector2 vLeft, Vector2 vRight)
        {
            return new Vector2(vLeft.X - vRight.X, vLeft.Y - vRight.Y);
        }

        public static Vector2 operator *(Vector2 vValue, float nScale)
        {
            return new Vector2(vValue.X * nScale, vValue.Y * nScale);
        }

        public static bool operator ==(Vector2 vLeft, Vector2 vRight)
        {
            return vLeft.X == vRight.X && vLeft.Y == vRight.Y;
        }

        public static bool operator !=(Vector2 vLeft, Vector2 vRight)
        {
            return !(vLeft == vRight);
        }

        public override bool Equals(object oCompare)
        {
            return oCompare is Vector2 && this == (Vector2)oCompare;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    #endregion
    #region Vector3

    /// <summary>
    /// A 3D vector.
    /// </summary>
    [Serializable]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Empty
        {
            get { return new Vector3(); }
        }

        /// <summary>
        /// Scales this vector in place.
        /// </summary>
        public void Multiply(float nScale)
        {
            X *= nScale;
            Y *= nScale;
            Z *= nScale;
        }

        /// <summary>
        /// Scales this vector in place to unit length; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            float nLength = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            if (nLength > 0)
            {
                Multiply(1f / nLength);
            }
        }

        /// <summary>
        /// Transforms (x, y, z, 1) by the matrix (row vector times matrix) and projects the result back to w = 1.
        /// </summary>
        public static Vector3 TransformCoordinate(Vector3 vSource, Matrix oMatrix)
        {
            float nX = vSource.X * oMatrix.M11 + vSource.Y * oMatrix.M21 + vSource.Z * oMatrix.M31 + oMatrix.M41;
            float nY = vSource.X * oMatrix.M12 + vSource.Y * oMatrix.M22 + vSource.Z * oMatrix.M32 + oMatrix.M42;
            float nZ = vSource.X * oMatrix.M13 + vSource.Y * oMatrix.M23 + vSource.Z * oMatrix.M33 + oMatrix.M43;
            float nW = vSource.X * oMatrix.M14 + vSource.Y * oMatrix.M24 + vSource.Z * oMatrix.M34 + oMatrix.M44;
            return new Vector3(nX / nW, nY / nW, nZ / nW);
        }

        public override string ToString()
        {
            return "X: " + X + " Y: " + Y + " Z: " + Z;
        }
    }

    #endregion
    #region Vector4

    /// <summary>
    /// A 4D vector.
    /// </summary>
    [Serializable]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    #endregion
    #region Matrix

    /// <summary>
    /// A 4x4 row-major matrix used with row vectors (v * M), as Direct3D does.
    /// </summary>
    [Serializable]
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix oRet = new Matrix();
                oRet.M11 = oRet.M22 = oRet.M33 = oRet.M44 = 1;
                return oRet;
            }
        }

        #region Element access by index

        private float this[int nRow, int nCol]
        {
            get
            {
                switch (nRow * 4 + nCol)
                {
                    case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                    case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                    case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                    case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
                }
            }
            set
            {
                switch (nRow * 4 + nCol)
                {
                    case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                    case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                    case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                    case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
                }
            }
        }

        #endregion

        public static Matrix Multiply(Matrix oLeft, Matrix oRight)
        {
            Matrix oRet = new Matrix();
            for (int nRow = 0; nRow < 4; nRow++)
            {
                for (int nCol = 0; nCol < 4; nCol++)
                {
                    float nSum = 0;
                    for (int nK = 0; nK < 4; nK++)
                    {
                        nSum += oLeft[nRow, nK] * oRight[nK, nCol];
                    }
                    oRet[nRow, nCol] = nSum;
                }
            }
            return oRet;
        }

        public static Matrix operator *(Matrix oLeft, Matrix oRight)
        {
            return Multiply(oLeft, oRight);
        }

        /// <summary>
        /// The inverse, by Gauss-Jordan elimination with partial pivoting. A singular matrix gives the identity.
        /// </summary>
        public static Matrix Invert(Matrix oSource)
        {
            Matrix oRet = Identity;
            for (int nCol = 0; nCol < 4; nCol++)
            {
                int nPivot = nCol;
                for (int nRow = nCol + 1; nRow < 4; nRow++)
                {
                    if (Math.Abs(oSource[nRow, nCol]) > Math.Abs(oSource[nPivot, nCol]))
                    {
                        nPivot = nRow;
                    }
                }
                if (oSource[nPivot, nCol] == 0)
                {
                    return Identity;
                }
                for (int nK = 0; nK < 4; nK++)
                {
                    float nTemp = oSource[nCol, nK]; oSource[nCol, nK] = oSource[nPivot, nK]; oSource[nPivot, nK] = nTemp;
                    nTemp = oRet[nCol, nK]; oRet[nCol, nK] = oRet[nPivot, nK]; oRet[nPivot, nK] = nTemp;
                }
                float nDiv = oSource[nCol, nCol];
                for (int nK = 0; nK < 4; nK++)
                {
                    oSource[nCol, nK] /= nDiv;
                    oRet[nCol, nK] /= nDiv;
                }
                for (int nRow = 0; nRow < 4; nRow++)
                {
                    if (nRow != nCol)
                    {
                        float nFactor = oSource[nRow, nCol];
                        for (int nK = 0; nK < 4; nK++)
                        {
                            oSource[nRow, nK] -= nFactor * oSource[nCol, nK];
                            oRet[nRow, nK] -= nFactor * oRet[nCol, nK];
                        }
                    }
                }
            }
            return oRet;
        }

        /// <summary>
        /// Sets this matrix to the transpose of the source.
        /// </summary>
        public void Transpose(Matrix oSource)
        {
            for (int nRow = 0; nRow < 4; nRow++)
            {
                for (int nCol = 0; nCol < 4; nCol++)
                {
                    this[nRow, nCol] = oSource[nCol, nRow];
                }
            }
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            Matrix oRet = Identity;
            oRet.M11 = x;
            oRet.M22 = y;
            oRet.M33 = z;
            return oRet;
        }

        /// <summary>
        /// Rotation about the Z axis by the angle in radians.
        /// </summary>
        public static Matrix RotationZ(float angle)
        {
            Matrix oRet = Identity;
            float nCos = (float)Math.Cos(angle);
            float nSin = (float)Math.Sin(angle);
            oRet.M11 = nCos;
            oRet.M12 = nSin;
            oRet.M21 = -nSin;
            oRet.M22 = nCos;
            return oRet;
        }

        /// <summary>
        /// A left-handed off-center orthographic projection.
        /// </summary>
        public static Matrix OrthoOffCenterLH(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            Matrix oRet = Identity;
            oRet.M11 = 2 / (right - left);
            oRet.M22 = 2 / (top - bottom);
            oRet.M33 = 1 / (zFarPlane - zNearPlane);
            oRet.M41 = (left + right) / (left - right);
            oRet.M42 = (top + bottom) / (bottom - top);
            oRet.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return oRet;
        }
    }

    #endregion
    #region GlyphMetricsFloat

    /// <summary>
    /// The measures of one glyph of a text mesh.
    /// </summary>
    public struct GlyphMetricsFloat
    {
        public float BlackBoxX;
        public float BlackBoxY;
        public float CellIncX;
        public float CellIncY;
    }

    #endregion
    #region DXHelp

    /// <summary>
    /// Helpers.
    /// </summary>
    public sealed class DXHelp
    {
        private DXHelp()
        {
        }

        /// <summary>
        /// The unmanaged size in bytes of a type.
        /// </summary>
        public static int GetTypeSize(Type oType)
        {
            return Marshal.SizeOf(oType);
        }
    }

    #endregion
}
