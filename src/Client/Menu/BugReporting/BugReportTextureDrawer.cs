/*
 * Keeps an editable copy of a source texture that the user can paint strokes onto, and can restore
 * it from the source at any time. The public Draw takes positions as fractions of the texture size
 * and turns them into pixels. While a stroke is in progress, it joins the previous point to the
 * new one with a line, stamping a size-by-size square at every step, so fast pointer moves leave
 * no gaps. EndDraw ends the stroke, so the next Draw starts a fresh dot. The pixels are uploaded
 * once per public Draw call.
 */
using System;
using UnityEngine;

#nullable enable

namespace SongsOfConquest.Client.Menu.BugReporting
{
    public class BugReportTextureDrawer
    {
        private readonly Texture2D _originalTexture;
        private readonly Texture2D _texture;
        
        private bool _isTextureEdited;

        private bool _isDrawing;
        private int _lastX;
        private int _lastY;

        public  BugReportTextureDrawer(Texture2D originalTexture)
        {
            _originalTexture = originalTexture;
            // The copy has the same size and format as the source and no mipmaps, so the
            // single-mip full-region copy in Reset fits it exactly.
            _texture = new Texture2D(_originalTexture.width, _originalTexture.height, _originalTexture.format, false);
            Reset();
        }

        public void Reset()
        {
            // Reset leaves _isDrawing and the last point as they are, so a stroke that has not
            // been ended continues from its previous point.
            Graphics.CopyTexture(_originalTexture, 0, 0, 0,0,_originalTexture.width, _originalTexture.height, _texture, 0, 0, 0, 0);
            _texture.Apply();
            _isTextureEdited = false;
        }

        public void Draw(float percentX, float percentY, Color color, int size)
        {
            _isTextureEdited = true;

            // For example, percentX 0.5 on a 1920-wide texture gives x = 960.
            var x = Mathf.RoundToInt(percentX * _texture.width);
            var y = Mathf.RoundToInt(percentY * _texture.height);

            if (_isDrawing)
            {
                // DrawLine also reports the start point, so the previous end point is stamped a
                // second time; its last callback is (x, y), which leaves _lastX/_lastY at the new
                // point.
                DrawLine(_lastX, _lastY, x, y, (lineX, lineY) =>
                {
                    Draw(lineX, lineY, color, size);
                });
            }
            else
            {
                Draw(x, y, color, size);
            }

            _texture.Apply();
        }

        /// <summary>
        /// Stamps a square of size pixels centred on (x, y), and records that point as the start of
        /// the next line segment.
        /// </summary>
        private void Draw(int x, int y, Color color, int size)
        {
            // With size 4 and x = 10, half is 2, so columns 8 through 11 are painted; size 0
            // paints nothing but still marks a stroke as in progress.
            var half = (float)size / 2;
            for (var xAdd = 0; xAdd < size; xAdd++)
            {
                for (var yAdd = 0; yAdd < size; yAdd++)
                {
                    var actualX = Mathf.RoundToInt(x - half) + xAdd;
                    var actualY = Mathf.RoundToInt(y - half) + yAdd;

                    // Pixels that fall outside the texture are skipped, so brushes near an edge
                    // are clipped instead of failing.
                    if (actualX >= 0 && actualX < _texture.width && actualY >= 0 && actualY < _texture.height)
                    {
                        _texture.SetPixel(actualX, actualY, color);
                    }
                }
            }

            _isDrawing = true;
            _lastX = x;
            _lastY = y;
        }

        public void EndDraw()
        {
            _isDrawing = false;
        }

        public Texture2D Texture => _texture;
        public bool IsEdited => _isTextureEdited;

        // Bresenham's line algorithm
        // https://en.wikipedia.org/wiki/Bresenham%27s_line_algorithm#All_cases
        private static void DrawLine(int x0, int y0, int x1, int y1, Action<int, int> callback) 
        {
            var dx = Math.Abs(x1 - x0);
            var sx = x0 < x1 ? 1 : -1;
            var dy = Math.Abs(y1 - y0);
            var sy = y0 < y1 ? 1 : -1;

            // The error term starts at half of the larger axis delta, with its sign showing which
            // axis dominates; this lets one loop handle every octant.
            var err = (dx > dy ? dx : -dy) / 2;

            while (true)
            {
                callback(x0, y0);

                // The loop stops only after the callback has been called for the end point, so
                // both end points are always visited.
                if (x0 == x1 && y0 == y1)
                    break;

                var e2 = err;
                if (e2 > -dx)
                {
                    err -= dy;
                    x0 += sx;
                }

                if (e2 < dy)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }
    }
}
