/*
 * Static helpers. Math1D holds sign and zero tests, random flag and sign picks drawn from
 * UnityEngine.Random, and cached constants. Math2D gives the signed angle between two 2D vectors
 * from the atan2 of their cross and dot products.
 */
using UnityEngine;

namespace Mathematics
{
    /// <summary>
    /// Math utility with most often used functions.
    /// </summary>
    public class Math1D
    {
        public static float Sqrt2 = Mathf.Sqrt(2);

        public const float PImul2 = Mathf.PI * 2f;

        public static bool DifferentSign(float lhs, float rhs)
        {
            // True when the signs are strictly opposite, or when exactly one value is zero. For
            // example, (-2, 3) gives -6 < 0, which is true. (0, 3) is true through the xor, and
            // (0, 0) is false.
            return (lhs * rhs) < 0 || NearZero(lhs) ^ NearZero(rhs);
        }

        public static bool NearZero(float value)
        {
            // float.Epsilon is the smallest positive float, so this holds only for an exact zero,
            // positive or negative.
            return Mathf.Abs(value) < float.Epsilon;
        }

        public static bool TrueWithProbability(float probability)
        {
            return FlagWithProbability(true, probability);
        }

        public static bool FalseWithProbability(float probability)
        {
            return FlagWithProbability(false, probability);
        }

        public static bool FlagWithProbability(bool flag, float probability)
        {
            // The draw falls in (epsilon, 1000] and is compared with probability × 1000. At 0.25
            // the flag comes back about a quarter of the time. At 0 or below it never does, and at
            // 1 it almost always does.
            float rnd = Random.Range(float.Epsilon, 1000f);
            return rnd < probability * 1000f ? flag : !flag;
        }

        public static float RandomSign()
        {
            // Integer Random.Range excludes its upper bound, so 0 and 1 are equally likely and map
            // to -1 and 1.
            return Random.Range(0, 2) == 0 ? -1 : 1;
        }
    }

    public class Math2D
    {
        public static float Angle(Vector2 lhs, Vector2 rhs)
        {
            float dot = Vector2.Dot(lhs, rhs);
            float det = PseudoCross(lhs, rhs);

            // Gives the signed angle from lhs to rhs in radians within -PI..PI, positive
            // counterclockwise. For example, (1,0) to (0,1) gives dot 0 and cross 1, so the result
            // is PI/2.
            return Mathf.Atan2(det, dot);
        }

        public static float AngleInDeg(Vector2 lhs, Vector2 rhs)
        {
            return Angle(lhs, rhs) * Mathf.Rad2Deg;
        }

        public static float PseudoCross(Vector2 lhs, Vector2 rhs)
        {
            // This is the z component of the 3D cross product, and it is positive when rhs lies
            // counterclockwise of lhs.
            return lhs.x * rhs.y - lhs.y * rhs.x;
        }
    }
}
