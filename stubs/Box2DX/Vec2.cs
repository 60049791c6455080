// Stand-in for Box2DX.Common (the Box2D port), in the form the project used: Vec2 with a BinaryReader
// constructor and a Normalize() that normalises in place and returns the vector; Mat22, XForm and Math.
using System.IO;

namespace Box2DX.Common
{
    public struct Vec2
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public Vec2(BinaryReader br) : this(br.ReadSingle(), br.ReadSingle())
        {
        }

        public void SetZero()
        {
            X = 0f;
            Y = 0f;
        }

        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y;
        }

        /// <summary>
        /// Box2DX's Normalize returns the length it divided by, or 0 for a vector shorter than the
        /// float epsilon; this stub returns the vector instead, so a caller here cannot read the
        /// length from the result.
        /// </summary>
        public Vec2 Normalize()
        {
            float length = Length();
            if (length >= 1.1920928e-07f)
            {
                X /= length;
                Y /= length;
            }
            return this;
        }

        public static float Dot(Vec2 a, Vec2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        public static float Cross(Vec2 a, Vec2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        public static Vec2 operator +(Vec2 a, Vec2 b) { return new Vec2(a.X + b.X, a.Y + b.Y); }
        public static Vec2 operator -(Vec2 a, Vec2 b) { return new Vec2(a.X - b.X, a.Y - b.Y); }
        public static Vec2 operator *(Vec2 a, float s) { return new Vec2(a.X * s, a.Y * s); }
        public static bool operator ==(Vec2 a, Vec2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vec2 a, Vec2 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vec2 && this == (Vec2)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 1); }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    public struct Mat22
    {
        public Vec2 Col1;
        public Vec2 Col2;

        // a rotation matrix for the angle in radians
        public Mat22(float angle)
        {
            float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
            Col1 = new Vec2(c, s);
            Col2 = new Vec2(-s, c);
        }
    }

    public struct XForm
    {
        public Vec2 Position;
        public Mat22 R;

        public XForm(Vec2 position, Mat22 r)
        {
            Position = position;
            R = r;
        }
    }

    public static class Math
    {
        public static float Abs(float a)
        {
            return a > 0f ? a : -a;
        }

        public static Vec2 Mul(Mat22 a, Vec2 v)
        {
            return new Vec2(a.Col1.X * v.X + a.Col2.X * v.Y, a.Col1.Y * v.X + a.Col2.Y * v.Y);
        }

        public static Vec2 MulT(Mat22 a, Vec2 v)
        {
            return new Vec2(Vec2.Dot(v, a.Col1), Vec2.Dot(v, a.Col2));
        }

        public static Vec2 Mul(XForm t, Vec2 v)
        {
            return t.Position + Mul(t.R, v);
        }

        public static Vec2 MulT(XForm t, Vec2 v)
        {
            return MulT(t.R, v - t.Position);
        }
    }
}
