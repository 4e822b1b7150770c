/*
 * Draws lines and curves into a Texture2D pixel by pixel, using a Pen for color and width.
 * DrawLine builds thickness from several one-pixel Bresenham lines drawn by DrawLineInternal.
 * DrawLineAA draws a single anti-aliased thick line by lowering alpha at its edges.
 * DrawQuadraticBezier approximates a curve with short DrawLine segments. Every pixel goes through
 * SetPixel, which asks the pen's ColorFunc first and falls back to its Color. Nothing here calls
 * Texture2D.Apply, so callers must apply the texture before the new pixels are visible.
 */
using System;
using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    public static class Graphics2D
    {
        public static void DrawLine(Texture2D texture, Pen pen, int x0, int y0, int x1, int y1)
        {
            int lineWidth = Mathf.Max(1, (int)pen.Width);

            DrawLineInternal(texture, pen, x0, y0, x1, y1);

            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            // Ensure we have at least a 1 width line by expanding lineWidth
            for (var offset = 1; offset < lineWidth; offset++)
            {
                // Offsets alternate around the center line: offsets 1, 2, 3 and 4 give deltas 1,
                // -1, 2 and -2. So width 3 covers -1 to +1, and even widths lean one pixel to the
                // positive side.
                int delta = (offset % 2 == 1) ? (offset + 1) / 2 : -offset / 2;

                // Copies are shifted across the major axis (sideways for steep lines, vertically
                // otherwise), so they stack next to each other instead of overlapping.
                if (steep)
                {
                    DrawLineInternal(texture, pen, x0 + delta, y0, x1 + delta, y1);
                }
                else
                {
                    DrawLineInternal(texture, pen, x0, y0 + delta, x1, y1 + delta);
                }
            }
        }

        public static void DrawLineAA(Texture2D texture, Pen pen, int x0, int y0,
                                      int x1, int y1)
        {
            float dx = Mathf.Abs(x1 - x0);
            float dy = Mathf.Abs(y1 - y0);
            int x = x0 < x1 ? 1 : -1;
            int y = y0 < y1 ? 1 : -1;
            // dx and dy become the components of the unit direction, and wd becomes the width
            // beyond one pixel, split half to each side.
            float dist = Mathf.Sqrt((dx * dx) + (dy * dy));
            float err;

            float wd = pen.Width;
            dx /= dist;
            dy /= dist;
            wd -= 1;

            // The line steps along whichever axis changes more, and each step draws a run of
            // pixels across the other axis.
            if (dx < dy)
            {
                // y-major
                int u = Mathf.RoundToInt(wd / 2 / dy);
                // u pixels is how far the run starts before the center line; err holds the
                // sub-pixel offset of the run's first pixel, whose alpha is 1 - err.
                err = u * dy - wd / 2;
                x0 -= u * x;

                while (true)
                {
                    // x1 is reused as the cursor of the run; the original end x is no longer
                    // needed, because the loop stops on y0 == y1.
                    SetPixel(texture, pen, x1 = x0, y0, 1 - err);
                    dist = dy - err - wd;

                    // Pixels inside the run are drawn at full alpha; the last pixel gets alpha 1 -
                    // dist.
                    while (dist + dy < 1)
                    {
                        SetPixel(texture, pen, x1 = x1 + x, y0);
                        dist += dy;
                    }

                    SetPixel(texture, pen, x1 + x, y0, 1 - dist);

                    if (y0 == y1)
                        break;

                    err += dx;
                    // Once err passes 1, the line has moved into the next column, so the start of
                    // the run shifts one pixel sideways.
                    if (err > 1)
                    {
                        err -= dy;
                        x0 += x;
                    }

                    y0 += y;
                }
            }
            else
            {
                // x-major
                int u = Mathf.RoundToInt(wd / 2 / dx);
                // Mirror of the y-major branch with the axes swapped: y1 is reused as the cursor,
                // and the loop stops on x0 == x1.
                err = u * dx - wd / 2;
                y0 -= u * y;

                while (true)
                {
                    SetPixel(texture, pen, x0, y1 = y0, 1 - err);
                    dist = dx - err - wd;

                    while (dist + dx < 1)
                    {
                        SetPixel(texture, pen, x0, y1 = y1 + y);
                        dist += dx;
                    }

                    SetPixel(texture, pen, x0, y1 + y, 1 - dist);

                    if (x0 == x1)
                        break;

                    err += dy;
                    if (err > 1)
                    {
                        err -= dx;
                        y0 += y;
                    }

                    x0 += x;
                }
            }
        }

        public static void DrawQuadraticBezier(Texture2D texture, Pen pen, float x0,
                                               float y0, float x1, float y1, float x2,
                                               float y2)
        {
            // Sum of the two legs of the control polygon. This is at least the curve's length, so
            // the segments come out at most about 5 pixels long.
            float dist = Mathf.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0)) +
                         Mathf.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));

            const float segmentLength = 5;
            // Example: legs of 12 and 11 sum to 23, giving 5 segments sampled at t = 0.2, 0.4, 0.6
            // and 0.8, plus a final segment to the end point. If all three points coincide, the
            // count is 0 and only the final line is drawn.
            int segmentCount = Mathf.CeilToInt(dist / segmentLength);

            var lastPoint = new Vector2(x0, y0);
            for (var i = 1; i < segmentCount; i++)
            {
                float t = (float) i / segmentCount;
                Vector2 nextPoint = GetQuadraticBezierPoint(x0, y0, x1, y1, x2, y2, t);

                // Points are truncated the same way at both ends, so neighbouring segments share
                // end pixels and the curve stays connected.
                DrawLine(texture, pen, (int)lastPoint.x, (int)lastPoint.y, (int)nextPoint.x, (int)nextPoint.y);

                lastPoint = nextPoint;
            }

            // Ends the curve exactly at the end point instead of evaluating t = 1.
            DrawLine(texture, pen, (int)lastPoint.x, (int)lastPoint.y, (int)x2, (int)y2);
        }

        private static void DrawLineInternal(Texture2D texture, Pen pen, int x0, int y0, int x1, int y1)
        {
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            // Swapping x and y for steep lines makes the loop always step along the longer axis,
            // which gives one pixel per step with no gaps.
            if (steep)
            {
                int temp = x0;
                x0 = y0;
                y0 = temp;

                temp = x1;
                x1 = y1;
                y1 = temp;
            }

            // The endpoints are swapped so that x always increases; the same pixels are drawn
            // either way.
            if (x0 > x1)
            {
                int temp = x0;
                x0 = x1;
                x1 = temp;

                temp = y0;
                y0 = y1;
                y1 = temp;
            }

            int dx = x1 - x0;
            int dy = Math.Abs(y1 - y0);
            // error starts at half of dx, so the minor coordinate steps at the midpoint. Example
            // from (0,0) to (4,2): the pixels are (0,0), (1,0), (2,1), (3,1), (4,2).
            int error = dx / 2;
            int ya = y0 < y1 ? 1 : -1;
            int y = y0;

            for (int x = x0; x <= x1; x++)
            {
                // Swap coordinates back if drawn along steep axis
                int pixelX = steep ? y : x;
                int pixelY = steep ? x : y;

                SetPixel(texture, pen, pixelX, pixelY);

                error -= dy;
                if (error < 0)
                {
                    y += ya;
                    error += dx;
                }
            }
        }

        private static void SetPixel(Texture2D texture, Pen pen, int x, int y)
        {
            // When set, ColorFunc takes precedence and receives the final pixel coordinates, which
            // allows color that depends on position.
            Color color = pen.ColorFunc?.Invoke(x, y) ?? pen.Color;
            texture.SetPixel(x, y, color);
        }

        private static void SetPixel(Texture2D texture, Pen pen, int x, int y, float intensity)
        {
            Color color = pen.ColorFunc?.Invoke(x, y) ?? pen.Color;
            // Intensity is clamped to 0..1 and scales only alpha. Texture2D.SetPixel overwrites
            // the pixel rather than blending, so partial coverage shows only when the texture is
            // later drawn with alpha blending.
            color.a *= Mathf.Clamp01(intensity);
            texture.SetPixel(x, y, color);
        }

        private static Vector2 GetQuadraticBezierPoint(float x0, float y0, float x1, float y1, float x2, float y2, float t)
        {
            // Quadratic Bernstein weights, which sum to 1; at t = 0.5 they are 0.25, 0.5 and 0.25.
            float b0 = (1f - t) * (1f - t);
            float b1 = 2f * t * (1f - t);
            float b2 = t * t;

            float tx = b0 * x0 + b1 * x1 + b2 * x2;
            float ty = b0 * y0 + b1 * y1 + b2 * y2;

            return new Vector2(tx, ty);
        }
    }
}
