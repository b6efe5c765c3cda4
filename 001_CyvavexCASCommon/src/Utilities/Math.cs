/*
 * Integer Max and Min for two values, using strict greater-than comparisons.
 */
using System;

namespace Cyvavex.CAS.Common.Utilities
{
    /// <summary>
    /// Summary description for Math
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Return the largest of the two arguments.
        /// </summary>
        /// <param name="a">First number</param>
        /// <param name="b">Second number</param>
        /// <returns>Largest of the two arguments</returns>
        public static int Max(int a, int b)
        {
            // Inside Cyvavex.CAS.Common.Utilities the name Math refers to this class and hides
            // System.Math.
            if (a > b)
            {
                return a;
            }
            return b;
        }

        /// <summary>
        /// Return the smallest of the two arguments.
        /// </summary>
        /// <param name="a">First number</param>
        /// <param name="b">Second number</param>
        /// <returns>Smallest of the two arguments</returns>
        public static int Min(int a, int b)
        {
            if (a > b)
            {
                return b;
            }
            return a;
        }
    }
}
