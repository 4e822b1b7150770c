/*
 * Drawing settings for Graphics2D: a width, plus either a solid color or a per-pixel color
 * function; a function, when set, takes precedence.
 */
using System;
using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    public class Pen
    {
        public Func<int, int, Color> ColorFunc;

        public Pen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public Pen(Func<int, int, Color> colorFunc, float width)
        {
            ColorFunc = colorFunc;
            Width = width;
        }

        public Color Color { get; set; }
        public float Width { get; set; }
    }
}
