/*
 * Segment-against-segment intersection by cross products, with an overload that also returns the
 * crossing point on the first segment.
 */
using Box2DX.Common;

namespace Assets.Scripts.SimpleCollision
{
    public static class LineLineSolvers
    {
        public static bool IsColliding(Vec2 line1Start, Vec2 line1End, Vec2 line2Start, Vec2 line2End)
        {
            Vec2 line1Dir = line1End - line1Start;
            Vec2 line2Dir = line2End - line2Start;

            // Zero means the segments are parallel, including collinear overlap, and counts as no
            // hit.
            float denominator = Vec2.Cross(line1Dir, line2Dir);

            if (denominator == 0)
                return false;

            float line2Numerator = Vec2.Cross(line2Start - line1Start, line1Dir);

            // Zero means line2's start lies on line1's infinite line. Line1's own end points
            // touching line2 still count, because its fraction test below is inclusive.
            if (line2Numerator == 0) //Touching, but not colliding, i.e. lines at T-junction.
                return false;

            float line1Numerator = Vec2.Cross(line2Start - line1Start, line2Dir);
            // The fractions are positions along each segment, and a hit needs both in [0,1]; e.g.
            // (0,0)-(2,0) against (1,-1)-(1,1) gives denominator 4, both fractions 0.5 and
            // crossing point (1,0).
            float line2Fraction = line2Numerator / denominator;
            float line1Fraction = line1Numerator / denominator;

            if (line1Fraction >= 0 && line1Fraction <= 1.0f &&
                line2Fraction >= 0 && line2Fraction <= 1.0f)
                return true;

            return false;
        }

        public static bool IsColliding(Vec2 line1Start, Vec2 line1End, Vec2 line2Start, Vec2 line2End, out Vec2 line1Intersection)
        {
            Vec2 line1Dir = line1End - line1Start;
            Vec2 line2Dir = line2End - line2Start;

            float denominator = Vec2.Cross(line1Dir, line2Dir);

            if (denominator == 0)
            {
                // Every failed case sets the out point to (0,0).
                line1Intersection = new Vec2(0, 0);
                return false;
            }

            float line2Numerator = Vec2.Cross(line2Start - line1Start, line1Dir);

            if (line2Numerator == 0)
            {
                line1Intersection = new Vec2(0, 0);
                return false;
            }

            float line1Numerator = Vec2.Cross(line2Start - line1Start, line2Dir);
            float line2Fraction = line2Numerator / denominator;
            float line1Fraction = line1Numerator / denominator;

            if (line1Fraction >= 0 && line1Fraction <= 1.0f &&
                line2Fraction >= 0 && line2Fraction <= 1.0f)
            {
                line1Intersection = line1Start + (line1Dir * line1Fraction);
                return true;
            }

            line1Intersection = new Vec2(0, 0);
            return false;
        }
    }
}
