/*
 * Hand-built 4×4 matrix helpers in the row-vector layout of WPF's Matrix3D, where a point is the
 * row [x y z 1] times the matrix and OffsetX/Y/Z form the fourth row. The identity, rotation and
 * scale builders set all sixteen fields explicitly, and rotations take radians.
 * ApplyMatrixToMatrix composes matrices, ApplyMatrixToVector transforms with a perspective divide,
 * and CreateProjection plus TransformTo2D take a point to screen pixels.
 */
using System;
using System.Windows.Media.Media3D;
using System.Windows;

namespace SuperShootEmUp.Components
{
    public static class MatrixUtility
    {

        public static Matrix3D CreateIdentity()
        {
            Matrix3D I = new Matrix3D();
            I.M11 = 1;
            I.M12 = 0;
            I.M13 = 0;
            I.M14 = 0;
            I.M21 = 0;
            I.M22 = 1;
            I.M23 = 0;
            I.M24 = 0;
            I.M31 = 0;
            I.M32 = 0;
            I.M33 = 1;
            I.M34 = 0;
            I.OffsetX = 0;
            I.OffsetY = 0;
            I.OffsetZ = 0;
            I.M44 = 1;
            return I;
        }

        public static Matrix3D CreateRotationX(double radians)
        {
            double s = Math.Sin(radians);
            double c = Math.Cos(radians);
            Matrix3D m = new Matrix3D();
            m.M11 = 1;
            m.M12 = 0;
            m.M13 = 0;
            m.M14 = 0;
            m.M21 = 0;
            m.M22 = c;
            // With a row vector, y' = y·cos − z·sin and z' = y·sin + z·cos, so a 90° turn sends
            // (0, 1, 0) to (0, 0, 1).
            m.M23 = s;
            m.M24 = 0;
            m.M31 = 0;
            m.M32 = -s;
            m.M33 = c;
            m.M34 = 0;
            m.OffsetX = 0;
            m.OffsetY = 0;
            m.OffsetZ = 0;
            m.M44 = 1;
            return m;
        }

        public static Matrix3D CreateRotationY(double radians)
        {
            double s = Math.Sin(radians);
            double c = Math.Cos(radians);
            Matrix3D m = new Matrix3D();
            m.M11 = c;
            m.M12 =  0;
            // Here x' = x·cos + z·sin and z' = z·cos − x·sin, so a 90° turn sends (1, 0, 0) to (0,
            // 0, −1).
            m.M13 = -s;
            m.M14 = 0;
            m.M21 = 0;
            m.M22 = 1;
            m.M23 = 0;
            m.M24 = 0;
            m.M31 = s;
            m.M32 = 0;
            m.M33 = c;
            m.M34 = 0;
            m.OffsetX = 0;
            m.OffsetY = 0;
            m.OffsetZ = 0;
            m.M44 = 1;
            return m;
        }

        public static Matrix3D CreateRotationZ(double radians)
        {
            double s = Math.Sin(radians);
            double c = Math.Cos(radians);
            Matrix3D m = new Matrix3D();
            m.M11 = c;
            // Here x' = x·cos − y·sin and y' = x·sin + y·cos, so a 90° turn sends (1, 0, 0) to (0,
            // 1, 0).
            m.M12 = s;
            m.M13 = 0;
            m.M14 = 0;
            m.M21 = -s;
            m.M22 = c;
            m.M23 = 0;
            m.M24 = 0;
            m.M31 = 0;
            m.M32 = 0;
            m.M33 = 1;
            m.M34 = 0;
            m.OffsetX = 0;
            m.OffsetY = 0;
            m.OffsetZ = 0;
            m.M44 = 1;
            return m;
        }

        public static Matrix3D CreateScale(float x, float y, float z)
        {
            Matrix3D m = new Matrix3D();
            // The float factors are widened to double, and M44 stays 1 so points keep w = 1.
            m.M11 = (double)x;
            m.M12 = 0;
            m.M13 = 0;
            m.M14 = 0;
            m.M21 = 0;
            m.M22 = (double)y;
            m.M23 = 0;
            m.M24 = 0;
            m.M31 = 0;
            m.M32 = 0;
            m.M33 = (double)z;
            m.M34 = 0;
            m.OffsetX = 0;
            m.OffsetY = 0;
            m.OffsetZ = 0;
            m.M44 = 1;
            return m;
        }

        /// <summary>
        /// Full 4×4 product C = A·B, each entry being a row of A dotted with a column of B, with
        /// OffsetX/Y/Z treated as row four, columns one to three. With row vectors v·C = (v·A)·B,
        /// so A's transform is applied first.
        /// </summary>
        public static Matrix3D ApplyMatrixToMatrix(Matrix3D A, Matrix3D B)
        {
            Matrix3D C = new Matrix3D();
            C.M11 = A.M11 * B.M11;
            C.M11 += A.M12 * B.M21;
            C.M11 += A.M13 * B.M31;
            C.M11 += A.M14 * B.OffsetX;
            C.M12 = A.M11 * B.M12;
            C.M12 += A.M12 * B.M22;
            C.M12 += A.M13 * B.M32;
            C.M12 += A.M14 * B.OffsetY;
            C.M13 = A.M11 * B.M13;
            C.M13 += A.M12 * B.M23;
            C.M13 += A.M13 * B.M33;
            C.M13 += A.M14 * B.OffsetZ;
            C.M14 = A.M11 * B.M14;
            C.M14 += A.M12 * B.M24;
            C.M14 += A.M13 * B.M34;
            C.M14 += A.M14 * B.M44;
            C.M21 = A.M21 * B.M11;
            C.M21 += A.M22 * B.M21;
            C.M21 += A.M23 * B.M31;
            C.M21 += A.M24 * B.OffsetX;
            C.M22 = A.M21 * B.M12;
            C.M22 += A.M22 * B.M22;
            C.M22 += A.M23 * B.M32;
            C.M22 += A.M24 * B.OffsetY;
            C.M23 = A.M21 * B.M13;
            C.M23 += A.M22 * B.M23;
            C.M23 += A.M23 * B.M33;
            C.M23 += A.M24 * B.OffsetZ;
            C.M24 = A.M21 * B.M14;
            C.M24 += A.M22 * B.M24;
            C.M24 += A.M23 * B.M34;
            C.M24 += A.M24 * B.M44;
            C.M31 = A.M31 * B.M11;
            C.M31 += A.M32 * B.M21;
            C.M31 += A.M33 * B.M31;
            C.M31 += A.M34 * B.OffsetX;
            C.M32 = A.M31 * B.M12;
            C.M32 += A.M32 * B.M22;
            C.M32 += A.M33 * B.M32;
            C.M32 += A.M34 * B.OffsetY;
            C.M33 = A.M31 * B.M13;
            C.M33 += A.M32 * B.M23;
            C.M33 += A.M33 * B.M33;
            C.M33 += A.M34 * B.OffsetZ;
            C.M34 = A.M31 * B.M14;
            C.M34 += A.M32 * B.M24;
            C.M34 += A.M33 * B.M34;
            C.M34 += A.M34 * B.M44;
            C.OffsetX = A.OffsetX * B.M11;
            C.OffsetX += A.OffsetY * B.M21;
            C.OffsetX += A.OffsetZ * B.M31;
            C.OffsetX += A.M44 * B.OffsetX;
            C.OffsetY = A.OffsetX * B.M12;
            C.OffsetY += A.OffsetY * B.M22;
            C.OffsetY += A.OffsetZ * B.M32;
            C.OffsetY += A.M44 * B.OffsetY;
            C.OffsetZ = A.OffsetX * B.M13;
            C.OffsetZ += A.OffsetY * B.M23;
            C.OffsetZ += A.OffsetZ * B.M33;
            C.OffsetZ += A.M44 * B.OffsetZ;
            C.M44 = A.OffsetX * B.M14;
            C.M44 += A.OffsetY * B.M24;
            C.M44 += A.OffsetZ * B.M34;
            C.M44 += A.M44 * B.M44;
            return C;
        }

        public static Point3 TransformTo2D(Point3 v, Matrix3D m, Size screen)
        {
            Point3 output = new Point3();
            // xx, yy and mod are the x, y and w components of the row vector times m; z is not
            // needed for the screen position.
            double xx = m.M11 * v.X + m.M21 * v.Y + m.M31 * v.Z + m.OffsetX;
            double yy = m.M12 * v.X + m.M22 * v.Y + m.M32 * v.Z + m.OffsetY;
            double mod = m.M14 * v.X + m.M24 * v.Y + m.M34 * v.Z + m.M44;
            double xform = 0;
            double yform = 0;
            
            // When w is zero the divide is skipped, xform and yform stay 0, and the point lands at
            // the screen centre.
            if (mod != 0)
            {
                xform = xx / mod;
                yform = yy / mod;
            }

            //viewable vector
            output.X = (1+xform) * (screen.Width*0.5);
            // y is flipped because screen y grows downward: yform 0.5 on a 600-high screen gives
            // (1 − 0.5)·300 = 150, while x maps −1..1 to 0..Width.
            output.Y = (1-yform) * (screen.Height*0.5);
            // Z returns the undivided w, which for CreateProjection's matrix equals the view-space
            // z.
            output.Z = mod;

            return output;
        }

        public static Matrix3D CreateProjection(double fov, 
            double aspect, 
            double nearPlane, 
            double farPlane)
        {
            // fov is in radians, and cos over sin of half of it is the cotangent, so fov = π/2
            // gives 1 and aspect 4/3 makes xScale 0.75.
            double xScale = (Math.Cos(fov*0.5) / Math.Sin(fov*0.5)) / aspect;
            double yScale = 1 * (Math.Cos(fov * 0.5) / Math.Sin(fov * 0.5));
            double zScale = farPlane / (farPlane - nearPlane);
            Matrix3D m = MatrixUtility.CreateIdentity();

            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = zScale;
            // M34 = 1 and M44 = 0 copy z into w for the perspective divide; with OffsetZ =
            // −zScale·nearPlane, depth z'/w is 0 at nearPlane and 1 at farPlane.
            m.M34 = 1;
            m.OffsetZ = -zScale * nearPlane;
            m.M44 = 0;
            return m;
        }


        public static Point3 ApplyMatrixToVector(Point3 v, Matrix3D m)
        {
            // The original components are saved in w because v's fields are overwritten one by one
            // while the later rows still need the old values.
            Point3 w = new Point3(v.X, v.Y, v.Z);
            v.X = w.X * m.M11 + w.Y * m.M21 + w.Z * m.M31 + m.OffsetX;
            v.Y = w.X * m.M12 + w.Y * m.M22 + w.Z * m.M32 + m.OffsetY;
            v.Z = w.X * m.M13 + w.Y * m.M23 + w.Z * m.M33 + m.OffsetZ;
            double w1 = w.X * m.M14 + w.Y * m.M24 + w.Z * m.M34 + m.M44;
            // A zero w skips the divide and leaves the affine result.
            if (w1 != 0)
            {
                v.X /= w1;
                v.Y /= w1;
                v.Z /= w1;
            }
            return v;
        }

        public static double DegToRad(double deg)
        {
            // Multiplies by about π/180, so 90 gives about 1.5708.
            return deg * 0.0174532925f;
        }

        public static double RadToDeg(double rad)
        {
            // π radians gives 180.
            return (180 / Math.PI) * rad;
        }
    }
}
