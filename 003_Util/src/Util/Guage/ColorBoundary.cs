/*
 * Pairs a percentage threshold with a gauge color; LineGuage uses the first entry whose Boundary
 * reaches the current percentage.
 */
using System;
using UnityEngine;
namespace Util.Guage
{
    [Serializable] public class ColorBoundary
    {
        [Tooltip("%以下なら")]
        public float Boundary;
        public Color  Color;
        
        public ColorBoundary(float boundary, Color color)
        {
            Boundary = boundary;
            Color = color;
        }
    }
}
