/*
 * Clamped addition extensions: each AddSafety adds add to value and returns max or min instead of
 * leaving that range, testing the limits in a type wide enough for the differences before adding.
 */
namespace Util.Integer {
    public static class IntegerTypeUtil {
        /// <summary>
        /// byte operands are promoted to int, so max - value cannot wrap; e.g. value 250, add 10
        /// gives 255 - 250 = 5 &lt; 10 and returns 255. Since add is never negative here, min is
        /// returned only when value + add still lies below min.
        /// </summary>
        public static byte AddSafety(this byte value, byte add, byte min = byte.MinValue, byte max = byte.MaxValue) {
            if (max - value < add) {
                return max;
            }

            if (add < min - value) {
                return min;
            }

            return (byte)(value + add);
        }

        /// <summary>
        /// short arithmetic runs in int, so the differences fit; value -32766, add -5 gives -32768
        /// - (-32766) = -2, and -5 &lt; -2 returns short.MinValue.
        /// </summary>
        public static short AddSafety(this short value, short add, short min = short.MinValue, short max = short.MaxValue) {
            if (max - value < add) {
                return max;
            }

             if (add < min - value) {
                return min;
            }

            return (short) (value + add);
        }

        public static int AddSafety(this int value, int add, int min = int.MinValue, int max = int.MaxValue) {
            // The limits are checked in long, so max - value and min - value cannot overflow.
            if (max - (long)value < add) {
                return max;
            }

            if (add < min - (long)value) {
                return min;
            }

            return value + add;
        }

        /// <summary>
        /// The differences are taken in decimal, which holds any difference of two longs exactly.
        /// </summary>
        public static long AddSafety(this long value, long add, long min = long.MinValue, long max = long.MaxValue) {
            if ((decimal)max - value < add) {
                return max;
            }

            if (add < (decimal)min - value) {
                return min;
            }

            return value + add;
        }

        public static float AddSafety(this float value, float add, float min = float.MinValue, float max = float.MaxValue) {
            if (max - value < add) {
                return max;
            }

            if (add < min - value) {
                return min;
            }

            return value + add;
        }
    }
}
