/*
 * Extension helpers that reduce Vector2Int, Vector2, Vector3Int and Vector3 to scalars (minimum,
 * maximum, sum, component product, average, and for the 2D types the gap between x and y), plus
 * component-wise products of two or many vectors and a 2D heading angle. Each type repeats the
 * same formulas; the params product folds the two-vector product starting from the one vector, and
 * logs an error and returns zero on null or empty input.
 */
using UnityEngine;

namespace Util {
    public static class VectorUtil {
        public static int Min(this Vector2Int vector) {
            return vector.x <= vector.y ? vector.x : vector.y;
        }

        public static int Max(this Vector2Int vector) {
            return vector.x <= vector.y ? vector.y : vector.x;
        }

        public static int Sum(this Vector2Int vector) {
            return vector.x + vector.y;
        }

        /// <summary>
        /// int products and sums wrap on overflow in an unchecked context.
        /// </summary>
        public static int Multiplied(this Vector2Int vector) {
            return vector.x * vector.y;
        }

        /// <summary>
        /// Returns the distance between x and y, not the vector's length: (3, 7) and (7, 3) both
        /// give 4.
        /// </summary>
        public static int Abs(this Vector2Int vector) {
            return vector.x <= vector.y ? vector.y - vector.x : vector.x - vector.y;
        }

        /// <summary>
        /// Dividing by 2f keeps the half: (1, 2) gives 1.5 rather than integer 1.
        /// </summary>
        public static float Average(this Vector2Int vector) {
            return (vector.x + vector.y) / 2f;
        }

        public static Vector2Int Multiplied(Vector2Int value1, Vector2Int value2) {
            return new Vector2Int(value1.x * value2.x, value1.y * value2.y);
        }

        /// <summary>
        /// A call with exactly one vector binds to the scalar Multiplied extension, because C#
        /// prefers a method applicable in normal form over a params expansion, so it returns an
        /// int; two arguments bind to the two-vector overload.
        /// </summary>
        public static Vector2Int Multiplied(params Vector2Int[] values) {
            if (values == null) {
                Debug.LogError("Multiplied : 値がnull");
                return Vector2Int.zero;
            }

            if (values.Length == 0) {
                Debug.LogError("Multiplied : 値に要素なし");
                return Vector2Int.zero;
            }

            // Starts from one, the identity for multiplication: (2, 3) and (4, 5) give (8, 15).
            Vector2Int result = Vector2Int.one;
            foreach (Vector2Int value in values) {
                result = Multiplied(result, value);
            }

            return result;
        }

        /// <summary>
        /// A NaN in either component makes x &lt;= y false, so y is returned.
        /// </summary>
        public static float Min(this Vector2 vector) {
            return vector.x <= vector.y ? vector.x : vector.y;
        }

        public static float Max(this Vector2 vector) {
            return vector.x <= vector.y ? vector.y : vector.x;
        }

        public static float Sum(this Vector2 vector) {
            return vector.x + vector.y;
        }

        public static float Multiplied(this Vector2 vector) {
            return vector.x * vector.y;
        }

        public static float Abs(this Vector2 vector) {
            return vector.x <= vector.y ? vector.y - vector.x : vector.x - vector.y;
        }

        public static float Average(this Vector2 vector) {
            return (vector.x + vector.y) / 2f;
        }

        public static Vector2 Multiplied(Vector2 value1, Vector2 value2) {
            return new Vector2(value1.x * value2.x, value1.y * value2.y);
        }

        public static Vector2 Multiplied(params Vector2[] values) {
            if (values == null) {
                Debug.LogError("Multiplied : 値がnull");
                return Vector2.zero;
            }

            if (values.Length == 0) {
                Debug.LogError("Multiplied : 値に要素なし");
                return Vector2.zero;
            }

            Vector2 result = Vector2.one;
            foreach (Vector2 value in values) {
                result = Multiplied(result, value);
            }

            return result;
        }

        /// <summary>
        /// Atan2 gives the direction from startPos to endPos in degrees from the +x axis;
        /// subtracting 90 measures it from +y. From (0, 0): to (0, 1) gives 0, to (1, 0) gives -90,
        /// to (-1, 0) gives 90, so results fall in (-270, 90].
        /// </summary>
        public static float Angle(this Vector2 startPos, Vector2 endPos) {
            return Mathf.Atan2(endPos.y - startPos.y, endPos.x - startPos.x) * Mathf.Rad2Deg - 90f;
        }

        public static int Min(this Vector3Int vector) {
            // Picks the smaller of x and y, then compares it with z: (5, 2, 9) takes y since 5 >
            // 2, then 2 <= 9 gives 2; ties keep the earlier component.
            return vector.x <= vector.y ? vector.x <= vector.z ? vector.x : vector.z : vector.y <= vector.z ? vector.y : vector.z;
        }

        public static int Max(this Vector3Int vector) {
            // Mirrors Min: (5, 2, 9) fails x <= y, then x <= z gives 9.
            return vector.x <= vector.y ? vector.y <= vector.z ? vector.z : vector.y : vector.x <= vector.z ? vector.z : vector.x;
        }

        public static int Sum(this Vector3Int vector) {
            return vector.x + vector.y + vector.z;
        }

        public static int Multiplied(this Vector3Int vector) {
            return vector.x * vector.y * vector.z;
        }

        public static float Average(this Vector3Int vector) {
            // Dividing by 3f keeps the fraction: (1, 1, 2) gives about 1.33 instead of 1.
            return (vector.x + vector.y + vector.z) / 3f;
        }

        public static Vector3Int Multiplied(Vector3Int value1, Vector3Int value2) {
            return new Vector3Int(value1.x * value2.x, value1.y * value2.y, value1.z * value2.z);
        }

        public static Vector3Int Multiplied(params Vector3Int[] values) {
            if (values == null) {
                Debug.LogError("Multiplied : 値がnull");
                return Vector3Int.zero;
            }

            if (values.Length == 0) {
                Debug.LogError("Multiplied : 値に要素なし");
                return Vector3Int.zero;
            }

            Vector3Int result = Vector3Int.one;
            foreach (Vector3Int value in values) {
                result = Multiplied(result, value);
            }

            return result;
        }

        public static float Min(this Vector3 vector) {
            return vector.x <= vector.y ? vector.x <= vector.z ? vector.x : vector.z : vector.y <= vector.z ? vector.y : vector.z;
        }

        public static float Max(this Vector3 vector) {
            return vector.x <= vector.y ? vector.y <= vector.z ? vector.z : vector.y : vector.x <= vector.z ? vector.z : vector.x;
        }

        public static float Sum(this Vector3 vector) {
            return vector.x + vector.y + vector.z;
        }

        public static float Multiplied(this Vector3 vector) {
            return vector.x * vector.y * vector.z;
        }

        public static float Average(this Vector3 vector) {
            return (vector.x + vector.y + vector.z) / 3f;
        }

        public static Vector3 Multiplied(Vector3 value1, Vector3 value2) {
            return new Vector3(value1.x * value2.x, value1.y * value2.y, value1.z * value2.z);
        }

        public static Vector3 Multiplied(params Vector3[] values) {
            if (values == null) {
                Debug.LogError("Multiplied : 値がnull");
                return Vector3.zero;
            }

            if (values.Length == 0) {
                Debug.LogError("Multiplied : 値に要素なし");
                return Vector3.zero;
            }

            Vector3 result = Vector3.one;
            foreach (Vector3 value in values) {
                result = Multiplied(result, value);
            }

            return result;
        }

        /// <summary>
        /// Only x and y are used, so a difference in z never changes the angle.
        /// </summary>
        public static float Angle(this Vector3 startPos, Vector3 endPos) {
            return Mathf.Atan2(endPos.y - startPos.y, endPos.x - startPos.x) * Mathf.Rad2Deg - 90f;
        }
    }
}
