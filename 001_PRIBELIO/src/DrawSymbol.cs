/*
 * Draws plot symbols, gradient markers and rounded bars onto a GDI+ Graphics surface.
 * AirConduction and BoneConduction pick a colour from the Side argument (Colors.ZRed for
 * Side.Right, Colors.ZBlue for Side.Left) and a shape from the code "U", "M", "UN" or "MN", then
 * hand off to one shape method, which builds its own pen and draws around the given centre point.
 * Every symbol and marker size is onePercentXSize times the shared Program.Doc.m_plotSymbolSize,
 * so Program.Doc must be set before drawing, and changing that value resizes every symbol at once.
 * Marker turns its colour-set and size enums into a colour array and a multiplier, then Ellipse or
 * Triangle fills a path gradient. Bar and the rounded-rectangle methods share
 * CalcRoundedRectanglePath.
 */
namespace PRIBELIO
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Management;

    using CommonUI;
    using System.Drawing.Text;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    /// <summary>
    /// Every member is static and the class holds no fields; the only shared input is
    /// Program.Doc.m_plotSymbolSize, which is read again on each call.
    /// </summary>
    static class DrawSymbol
    {
        #region Bar
        /// <summary>
        /// Fills a rounded bar in the pen's colour, using size as the corner radius in pixels; the
        /// float rectangle is truncated to whole pixels by the RectangleF overload of
        /// FillRoundedRectangle.
        /// </summary>
        internal static void Bar(Graphics g, Pen pen, RectangleF rect, int size)
        {
            FillRoundedRectangle(g, pen, rect, size);
        }
        #endregion

        #region Air Conduction

        /// <summary>
        /// Draws the AC thresholds
        /// </summary>
        /// <param name="g">The graphics target</param>
        /// <param name="centerPoint">Where the center of the symbol is located</param>
        internal static void AirConduction(Graphics g, PointF centerPoint, string sDataType, Side side, float onePercentXSize)
        {
            // Right-side symbols use Colors.ZRed and left-side symbols use Colors.ZBlue. A Side
            // that is neither, or a code other than the four handled, matches no branch or case
            // and draws nothing.
            Color penColor;
            if (side == Side.Right)
            {
                penColor = Colors.ZRed;

                // Right-side routing: "U" gives an open circle, "M" a triangle, "UN" a circle with
                // a tail arrow and "MN" a triangle with a tail arrow. The string switch is
                // case-sensitive, so "u" draws nothing.
                switch (sDataType)
                {
                    case "U":
                        UnmaskedResponseRightSide(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "M":
                        Triangle(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "UN":
                        NoResponseRightSide(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "MN":
                        TriangleWithTail(g, centerPoint, penColor, onePercentXSize);
                        break;
                }
            }

            else if (side == Side.Left)
            {
                penColor = Colors.ZBlue;

                // The left side uses different shapes for the same codes: "U" an X, "M" an open
                // square, "UN" an X with a tail arrow off its lower-right corner and "MN" a square
                // with the same tail.
                switch (sDataType)
                {
                    case "U":
                        X(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "M":
                        MaskedResponseLeftSide(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "UN":
                        NoResponseLeftSide(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "MN":
                        MaskedNoResponseLeftSide(g, centerPoint, penColor, onePercentXSize);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the BC thresholds
        /// </summary>
        /// <param name="g">The graphics target</param>
        /// <param name="centerPoint">Where the center of the symbol is located</param>
        internal static void BoneConduction(Graphics g, PointF centerPoint, string sDataType, Side side, float onePercentXSize)
        {
            // Same colour rule and same four codes as AirConduction, but mapped to bracket and
            // chevron shapes; an unmatched side or code draws nothing.
            Color penColor;
            if (side == Side.Right)
            {
                penColor = Colors.ZRed;

                // Right side: "U" draws a '<' chevron, "M" a '[' bracket, "UN" a '<' with a
                // hanging tail and "MN" a '[' with a tail arrow, each centred horizontally on the
                // point.
                switch (sDataType)
                {
                    case "U":
                        LeftAngleBracket(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "M":
                        LeftSquareBracket(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "UN":
                        LightningPointingLeft(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "MN":
                        LeftSquareBracketWithTail(g, centerPoint, penColor, onePercentXSize);
                        break;
                }
            }

            else if (side == Side.Left)
            {
                penColor = Colors.ZBlue;

                // Left side uses the mirror images: '>' for "U", ']' for "M", '>' with a tail for
                // "UN" and ']' with a tail arrow for "MN".
                switch (sDataType)
                {
                    case "U":
                        RightAngleBracket(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "M":
                        RightSquareBracket(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "UN":
                        LightningPointingRight(g, centerPoint, penColor, onePercentXSize);
                        break;

                    case "MN":
                        RightSquareBracketWithTail(g, centerPoint, penColor, onePercentXSize);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws an open circle around the centre. The pen width is 30% of onePercentXSize
        /// truncated to an int: onePercentXSize 8 gives 2.4, so width 2, and any value below 10/3
        /// truncates to 0.
        /// </summary>
        internal static void UnmaskedResponseRightSide(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            // The radius is the symbol's half-size used by every shape here: m_plotSymbolSize 1.5
            // with onePercentXSize 4 gives 6, so the circle is 12 px across.
            float radius = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - radius, centerPoint.Y - radius, 2 * radius, 2 * radius);
            g.DrawEllipse(pen, rect);
        }


        /// <summary>
        /// Draws an open square whose side is twice the symbol half-size.
        /// </summary>
        internal static void MaskedResponseLeftSide(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float radius = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            // This shape uses an integer Rectangle, so each value is truncated on its own: centre
            // X 10.7 with radius 4.5 gives left (int)6.2 = 6 and width (int)9.0 = 9, which can put
            // the square up to a pixel off the float centre.
            Rectangle rect = new Rectangle((int)(centerPoint.X - radius), (int)(centerPoint.Y - radius), (int)(2f * radius), (int)(2f * radius));
            g.DrawRectangle(pen, rect);
        }

        /// <summary>
        /// Draws the two diagonals of a square of half-width m_plotSymbolSize × onePercentXSize, so
        /// the arms of the X end exactly at the square's corners.
        /// </summary>
        internal static void X(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float halfWidth = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            g.DrawLine(pen, centerPoint.X - halfWidth, centerPoint.Y - halfWidth, centerPoint.X + halfWidth, centerPoint.Y + halfWidth);
            g.DrawLine(pen, centerPoint.X - halfWidth, centerPoint.Y + halfWidth, centerPoint.X + halfWidth, centerPoint.Y - halfWidth);
        }

        /// <summary>
        /// Outlines an upward triangle in the same square: base along the bottom edge from corner
        /// to corner, apex at the top centre. Because the square is centred on the point, the
        /// triangle's centroid sits a third of a half-width below the centre.
        /// </summary>
        internal static void Triangle(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float halfWidth = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            PointF[] points = new PointF[3];
            points[0].X = centerPoint.X - halfWidth;
            points[0].Y = centerPoint.Y + halfWidth;
            points[1].X = centerPoint.X;
            points[1].Y = centerPoint.Y - halfWidth;
            points[2].X = centerPoint.X + halfWidth;
            points[2].Y = centerPoint.Y + halfWidth;

            g.DrawPolygon(pen, points);
        }

        /// <summary>
        /// Draws the same upward triangle as the other Triangle overload, built from the bounding
        /// rectangle, then adds a thinner tail arrow from the lower-left corner.
        /// </summary>
        internal static void TriangleWithTail(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            PointF[] points = new PointF[3];
            float heightAdjust = 0;
            points[0].X = rect.Left;
            points[0].Y = rect.Bottom + heightAdjust;
            points[1].X = rect.Left + rect.Width / 2f;
            points[1].Y = rect.Top + heightAdjust;
            points[2].X = rect.Right;
            points[2].Y = rect.Bottom + heightAdjust;
            g.DrawPolygon(pen, points);

            // Tail geometry in units of onePercentXSize (p): the tail ends 0.4p left of and 1p
            // below the lower-left corner, and two strokes run back up from that end to offsets
            // (+0.6p, −0.6p) and (−0.3p, −0.7p), forming an arrowhead pointing down-left. With p =
            // 5 the tail end is 2 px left and 5 px below the corner.
            float tailX = rect.Left - 0.4f * onePercentXSize;
            float tailY = rect.Bottom + 1f * onePercentXSize;
            float arrowLeftX = tailX + 0.6f * onePercentXSize;
            float arrowLeftY = tailY - 0.6f * onePercentXSize;
            float arrowRightX = tailX + 1 * -0.30f * onePercentXSize;
            float arrowRightY = tailY - 1 * 0.70f * onePercentXSize;

            // The tail pen is a third of the outline width and is truncated as well: p = 8 gives
            // (int)0.8 = 0, while p = 25 gives 2.
            lineWidth = (int)(onePercentXSize * 0.10f);
            Pen tailPen = new Pen(new SolidBrush(penColor), lineWidth);
            g.DrawLine(tailPen, rect.Left, rect.Bottom, tailX, tailY);
            g.DrawLine(tailPen, tailX, tailY, arrowLeftX, arrowLeftY);
            g.DrawLine(tailPen, tailX, tailY, arrowRightX, arrowRightY);
        }

        /// <summary>
        /// Draws an open '&gt;' chevron as a three-point polyline. The rect spans 2r around the
        /// centre, and the −width/4 shift (−r/2) makes the points run from cx − r/2 to cx + r/2:
        /// with r = 6 and cx = 100 the arms start at x 97 and meet at x 103 on the centre line, so
        /// the chevron is centred horizontally.
        /// </summary>
        internal static void RightAngleBracket(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftLeft = -1 * rect.Width / 4f;
            PointF[] points = new PointF[3];
            points[0].X = shiftLeft + rect.Right - rect.Width / 2f;
            points[0].Y = rect.Bottom;
            points[1].X = shiftLeft + rect.Right;
            points[1].Y = rect.Bottom - rect.Height / 2f;
            points[2].X = shiftLeft + rect.Right - rect.Width / 2f;
            points[2].Y = rect.Top;
            g.DrawLines(pen, points);
        }

        /// <summary>
        /// Mirror of RightAngleBracket: the +width/4 shift puts the tip at cx − r/2 and the open
        /// ends at cx + r/2, so the '&lt;' is centred on the point.
        /// </summary>
        internal static void LeftAngleBracket(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftRight = 1 * rect.Width / 4f;
            PointF[] points = new PointF[3];
            points[0].X = shiftRight + rect.Left + rect.Width / 2f;
            points[0].Y = rect.Bottom;
            points[1].X = shiftRight + rect.Left;
            points[1].Y = rect.Bottom - rect.Height / 2f;
            points[2].X = shiftRight + rect.Left + rect.Width / 2f;
            points[2].Y = rect.Top;
            g.DrawLines(pen, points);
        }

        /// <summary>
        /// Draws a '&gt;' chevron and, in the same polyline, continues from its lower end into a
        /// tail with a two-stroke head, so one DrawLines call produces the whole symbol.
        /// </summary>
        internal static void LightningPointingRight(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftLeft = -1 * rect.Width / 4f;
            PointF[] points = new PointF[7];
            points[0].X = shiftLeft + rect.Right - rect.Width / 2f;
            points[0].Y = rect.Top;
            points[1].X = shiftLeft + rect.Right;
            points[1].Y = rect.Bottom - rect.Height / 2f;
            points[2].X = shiftLeft + rect.Right - rect.Width / 2f;
            points[2].Y = rect.Bottom;
            // Tail points relative to the centre: point 3 is (cx + r, cy + 2r), point 4 rises
            // straight up to (cx + r, cy + r), point 5 returns to point 3 so the single polyline
            // can branch, and point 6 ends at (cx, cy + 2.5r). With r = 6 the tail runs from (cx −
            // 3, cy + 6) to (cx + 6, cy + 12), well below the symbol's rectangle.
            points[3].X = shiftLeft + rect.Right + rect.Width / 4f;
            points[3].Y = points[2].Y + rect.Height / 2f;
            points[4].X = points[3].X;
            points[4].Y = points[3].Y - rect.Height / 2f;
            points[5].X = points[3].X;
            points[5].Y = points[3].Y;
            points[6].X = points[3].X - rect.Width / 2f;
            points[6].Y = points[3].Y + rect.Height / 4f;
            g.DrawLines(pen, points);
        }

        /// <summary>
        /// Mirror of LightningPointingRight: a '&lt;' chevron whose tail runs down-left to (cx − r,
        /// cy + 2r), branches up to (cx − r, cy + r), returns along the same point and ends at (cx,
        /// cy + 2.5r).
        /// </summary>
        internal static void LightningPointingLeft(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftRight = 1 * rect.Width / 4f;
            PointF[] points = new PointF[7];
            points[0].X = shiftRight + rect.Left + rect.Width / 2f;
            points[0].Y = rect.Top;
            points[1].X = shiftRight + rect.Left;
            points[1].Y = rect.Bottom - rect.Height / 2f;
            points[2].X = shiftRight + rect.Left + rect.Width / 2f;
            points[2].Y = rect.Bottom;
            points[3].X = shiftRight + rect.Left - rect.Width / 4f;
            points[3].Y = points[2].Y + rect.Height / 2f;
            points[4].X = points[3].X;
            points[4].Y = points[3].Y - rect.Height / 2f;
            points[5].X = points[3].X;
            points[5].Y = points[3].Y;
            points[6].X = points[3].X + rect.Width / 2f;
            points[6].Y = points[3].Y + rect.Height / 4f;
            g.DrawLines(pen, points);
        }

        /// <summary>
        /// Draws ']' as an open three-sided polyline: top stub, right side, bottom stub. The −r/2
        /// shift makes it span cx − r/2 to cx + r/2, the same width as the angle brackets.
        /// </summary>
        internal static void RightSquareBracket(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftLeft = -1 * rect.Width / 4f;
            PointF[] points = new PointF[4];
            points[0].X = shiftLeft + rect.Left + rect.Width / 2f;
            points[0].Y = rect.Top;
            points[1].X = shiftLeft + rect.Right;
            points[1].Y = rect.Top;
            points[2].X = shiftLeft + rect.Right;
            points[2].Y = rect.Bottom;
            points[3].X = shiftLeft + rect.Left + rect.Width / 2f;
            points[3].Y = rect.Bottom;
            g.DrawLines(pen, points);
        }

        /// <summary>
        /// Mirror of RightSquareBracket: '[' spanning cx − r/2 to cx + r/2, starting at the
        /// top-right end and finishing at the bottom-right end.
        /// </summary>
        internal static void LeftSquareBracket(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftRight = 1 * rect.Width / 4f;
            PointF[] points = new PointF[4];
            points[0].X = shiftRight + rect.Right - rect.Width / 2f;
            points[0].Y = rect.Top;
            points[1].X = shiftRight + rect.Left;
            points[1].Y = rect.Top;
            points[2].X = shiftRight + rect.Left;
            points[2].Y = rect.Bottom;
            points[3].X = shiftRight + rect.Right - rect.Width / 2f;
            points[3].Y = rect.Bottom;
            g.DrawLines(pen, points);
        }

        /// <summary>
        /// The same ']' as RightSquareBracket plus a tail arrow from its lower-right corner at (cx
        /// + r/2, cy + r).
        /// </summary>
        internal static void RightSquareBracketWithTail(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftLeft = -1 * rect.Width / 4f;
            PointF[] points = new PointF[4];
            points[0].X = shiftLeft + rect.Left + rect.Width / 2f;
            points[0].Y = rect.Top;
            points[1].X = shiftLeft + rect.Right;
            points[1].Y = rect.Top;
            points[2].X = shiftLeft + rect.Right;
            points[2].Y = rect.Bottom;
            points[3].X = shiftLeft + rect.Left + rect.Width / 2f;
            points[3].Y = rect.Bottom;
            g.DrawLines(pen, points);

            // The tail ends 0.4p right of and 1p below that corner, and the arrowhead strokes go
            // back up to (−0.6p, −0.6p) and (+0.3p, −0.7p), so the head points down-right.
            // shiftLeft must be included here and in the first tail line; without it the tail
            // would start r/2 to the right of the bracket.
            float tailX = shiftLeft + rect.Right + 0.4f * onePercentXSize;
            float tailY = rect.Bottom + 1f * onePercentXSize;
            float arrowLeftX = tailX + -0.6f * onePercentXSize;
            float arrowLeftY = tailY - 0.6f * onePercentXSize;
            float arrowRightX = tailX + 1 * 0.30f * onePercentXSize;
            float arrowRightY = tailY - 1 * 0.70f * onePercentXSize;

            lineWidth = (int)(onePercentXSize * 0.10f);
            Pen tailPen = new Pen(new SolidBrush(penColor), lineWidth);
            g.DrawLine(tailPen, shiftLeft + rect.Right, rect.Bottom, tailX, tailY);
            g.DrawLine(tailPen, tailX, tailY, arrowLeftX, arrowLeftY);
            g.DrawLine(tailPen, tailX, tailY, arrowRightX, arrowRightY);
        }

        /// <summary>
        /// '[' bracket with a tail from its lower-left corner at (cx − r/2, cy + r), ending 0.4p
        /// left of and 1p below it, with the down-left arrowhead also used by TriangleWithTail.
        /// </summary>
        internal static void LeftSquareBracketWithTail(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            float shiftRight = 1 * rect.Width / 4f;
            PointF[] points = new PointF[4];
            points[0].X = shiftRight + rect.Right - rect.Width / 2f;
            points[0].Y = rect.Top;
            points[1].X = shiftRight + rect.Left;
            points[1].Y = rect.Top;
            points[2].X = shiftRight + rect.Left;
            points[2].Y = rect.Bottom;
            points[3].X = shiftRight + rect.Right - rect.Width / 2f;
            points[3].Y = rect.Bottom;
            g.DrawLines(pen, points);

            float tailX = shiftRight + rect.Left + -0.4f * onePercentXSize;
            float tailY = rect.Bottom + 1f * onePercentXSize;
            float arrowLeftX = tailX + 0.6f * onePercentXSize;
            float arrowLeftY = tailY - 0.6f * onePercentXSize;
            float arrowRightX = tailX + 1 * -0.30f * onePercentXSize;
            float arrowRightY = tailY - 1 * 0.70f * onePercentXSize;

            lineWidth = (int)(onePercentXSize * 0.10f);
            Pen tailPen = new Pen(new SolidBrush(penColor), lineWidth);
            g.DrawLine(tailPen, shiftRight + rect.Left, rect.Bottom, tailX, tailY);
            g.DrawLine(tailPen, tailX, tailY, arrowLeftX, arrowLeftY);
            g.DrawLine(tailPen, tailX, tailY, arrowRightX, arrowRightY);
        }

        /// <summary>
        /// Draws the X across the full 2r square, then a tail arrow from the lower-right corner (cx
        /// + r, cy + r) ending 0.4p right and 1p below, with the head pointing down-right.
        /// </summary>
        internal static void NoResponseLeftSide(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            g.DrawLine(pen, rect.Left, rect.Top, rect.Right, rect.Bottom);
            g.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Top);

            float tailX = rect.Right + 0.4f * onePercentXSize;
            float tailY = rect.Bottom + 1f * onePercentXSize;
            float arrowLeftX = tailX + -0.6f * onePercentXSize;
            float arrowLeftY = tailY - 0.6f * onePercentXSize;
            float arrowRightX = tailX + 1 * 0.30f * onePercentXSize;
            float arrowRightY = tailY - 1 * 0.70f * onePercentXSize;

            lineWidth = (int)(onePercentXSize * 0.10f);
            Pen tailPen = new Pen(new SolidBrush(penColor), lineWidth);
            g.DrawLine(tailPen, rect.Right, rect.Bottom, tailX, tailY);
            g.DrawLine(tailPen, tailX, tailY, arrowLeftX, arrowLeftY);
            g.DrawLine(tailPen, tailX, tailY, arrowRightX, arrowRightY);
        }

        /// <summary>
        /// Draws the open circle and a tail arrow pointing down-left from its lower-left part.
        /// </summary>
        internal static void NoResponseRightSide(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            g.DrawEllipse(pen, rect);

            // diagonal = √(2r²) − r = r(√2 − 1) ≈ 0.414r, measured inward from the rectangle's
            // lower-left corner. With r = 10 the tail starts at (cx − 5.86, cy + 5.86), about 8.3
            // px from the centre along the 45° line, so it begins inside the circle of radius 10.
            float diagonal = (float)Math.Sqrt(2 * (scaledPlotSymSize * scaledPlotSymSize)) - scaledPlotSymSize;
            float diagX = rect.Left + diagonal;
            float diagY = rect.Bottom - diagonal;

            float tailX = diagX - 0.4f * onePercentXSize;
            float tailY = diagY + 1f * onePercentXSize;
            float arrowLeftX = tailX + 0.6f * onePercentXSize;
            float arrowLeftY = tailY - 0.6f * onePercentXSize;
            float arrowRightX = tailX + 1 * -0.30f * onePercentXSize;
            float arrowRightY = tailY - 1 * 0.70f * onePercentXSize;

            lineWidth = (int)(onePercentXSize * 0.10f);
            Pen tailPen = new Pen(new SolidBrush(penColor), lineWidth);
            g.DrawLine(tailPen, diagX, diagY, tailX, tailY);
            g.DrawLine(tailPen, tailX, tailY, arrowLeftX, arrowLeftY);
            g.DrawLine(tailPen, tailX, tailY, arrowRightX, arrowRightY);
        }

        /// <summary>
        /// Outlines the 2r square as a closed four-point polygon in float coordinates, then adds
        /// the down-right tail arrow from the lower-right corner, laid out as in
        /// NoResponseLeftSide.
        /// </summary>
        internal static void MaskedNoResponseLeftSide(Graphics g, PointF centerPoint, Color penColor, float onePercentXSize)
        {
            float scaledPlotSymSize = (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            RectangleF rect = new RectangleF(centerPoint.X - scaledPlotSymSize, centerPoint.Y - scaledPlotSymSize, 2 * scaledPlotSymSize, 2 * scaledPlotSymSize);
            int lineWidth = (int)(onePercentXSize * 0.30f);

            SolidBrush brush = new SolidBrush(penColor);
            Pen pen = new Pen(brush, lineWidth);

            PointF[] points = new PointF[4];
            points[0].X = rect.Left;
            points[0].Y = rect.Top;
            points[1].X = rect.Right;
            points[1].Y = rect.Top;
            points[2].X = rect.Right;
            points[2].Y = rect.Bottom;
            points[3].X = rect.Left;
            points[3].Y = rect.Bottom;
            g.DrawPolygon(pen, points);

            float tailX = rect.Right + 0.4f * onePercentXSize;
            float tailY = rect.Bottom + 1f * onePercentXSize;
            float arrowLeftX = tailX + -0.6f * onePercentXSize;
            float arrowLeftY = tailY - 0.6f * onePercentXSize;
            float arrowRightX = tailX + 1 * 0.30f * onePercentXSize;
            float arrowRightY = tailY - 1 * 0.70f * onePercentXSize;

            lineWidth = (int)(onePercentXSize * 0.10f);
            Pen tailPen = new Pen(new SolidBrush(penColor), lineWidth);
            g.DrawLine(tailPen, rect.Right, rect.Bottom, tailX, tailY);
            g.DrawLine(tailPen, tailX, tailY, arrowLeftX, arrowLeftY);
            g.DrawLine(tailPen, tailX, tailY, arrowRightX, arrowRightY);
        }
        #endregion

        #region MARKERS

        /// <summary>
        /// Draws the marker at a given point.
        /// </summary>
        /// <param name="centerPoint">The center point for the marker</param>
        /// <param name="style">What kind of marker to use (None, Circle or Triangle)</param>
        /// <param name="colorSet">How the color of each marker is determined</param>
        /// <param name="customColors">If <c>colorSet</c> is <c>MarkerGradientSet.SameAsCurve</c>, custom colors need to be passed in.  Otherwise, this is ignored.</param>
        /// <param name="shapeSize">The size of the marker relative to the default size</param>
        /// <param name="orientUp">For triangles, whether the point should be pointing up or down</param>
        internal static void Marker(Graphics g, PointF centerPoint, MarkerShape style, MarkerGradientSet colorSet, Color[] customColors, MarkerSize shapeSize, bool orientUp, float onePercentXSize)
        {
            // Stays null for any colour set not handled below; Ellipse and Triangle then return
            // without drawing.
            Color[] gradientColors = null;

            // Handle color cases first
            switch (colorSet)
            {
                // Colours are listed from the outer edge inward: Ellipse and Triangle give index 0
                // position 0, which a PathGradientBrush places on the path boundary, and give the
                // last colour position 1 at the centre, so Sunshine runs from DarkBlue at the edge
                // to White in the middle.
                case MarkerGradientSet.Sunshine:
                    gradientColors = new Color[] {
                        Color.DarkBlue,
                        Color.DarkOrange, 
                        Color.Orange, 
                        Color.Yellow, 
                        Color.White };
                    break;

                // White appears twice, so for a circle the last two stops (positions about 0.54
                // and 1) are both white, giving a flat white core.
                case MarkerGradientSet.Grayshine:
                    gradientColors = new Color[] {
                        Color.Black,
                        Color.DarkGray, 
                        Color.LightGray, 
                        Color.White, 
                        Color.White };
                    break;

                // The caller's array is passed on without copying here; its length sets how many
                // gradient stops are built.
                case MarkerGradientSet.SameAsCurve:
                    gradientColors = customColors;
                    break;
            }

            // Size cases
            float shapeSizeMultiplier = 0f;
            // Nine sizes map to multipliers from 0.7 to 2.2; any other MarkerSize leaves the
            // multiplier at 0, which makes both Ellipse and Triangle return early.
            switch (shapeSize)
            {
                case MarkerSize.Largest:
                    shapeSizeMultiplier = 2.2f;
                    break;
                case MarkerSize.Larger:
                    shapeSizeMultiplier = 1.9f;
                    break;
                case MarkerSize.Large:
                    shapeSizeMultiplier = 1.7f;
                    break;
                case MarkerSize.MediumLarge:
                    shapeSizeMultiplier = 1.5f;
                    break;
                case MarkerSize.Medium:
                    shapeSizeMultiplier = 1.3f;
                    break;
                case MarkerSize.MediumSmall:
                    shapeSizeMultiplier = 1.1f;
                    break;
                case MarkerSize.Small:
                    shapeSizeMultiplier = 0.9f;
                    break;
                case MarkerSize.Smaller:
                    shapeSizeMultiplier = 0.8f;
                    break;
                case MarkerSize.Smallest:
                    shapeSizeMultiplier = 0.7f;
                    break;
            }

            // Marker shape case
            switch (style)
            {
                // Only Circle and Triangle draw; every other MarkerShape falls to default and
                // draws nothing. Circle goes to Ellipse, not to the Circle method, so it gets the
                // gradient fill, and orientUp matters only for triangles.
                case MarkerShape.Circle:
                    Ellipse(g, gradientColors, centerPoint, shapeSizeMultiplier, onePercentXSize);
                    break;
                case MarkerShape.Triangle:
                    Triangle(g, gradientColors, centerPoint, orientUp, shapeSizeMultiplier, onePercentXSize);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills a solid circle of radius sizeMultiplier × onePercentXSize × m_plotSymbolSize with
        /// the caller's brush; the brush is not disposed here.
        /// </summary>
        internal static void Circle(Graphics g, Brush brush, PointF centerPoint, float sizeMultiplier, float onePercentXSize)
        {
            float radius = sizeMultiplier * onePercentXSize * (float)(Program.Doc.m_plotSymbolSize);
            RectangleF rect = new RectangleF(centerPoint.X - radius, centerPoint.Y - radius, 2 * radius, 2 * radius);
            g.FillEllipse(brush, rect);
        }

        /// <summary>
        /// Fills a circle with a radial gradient whose stops shrink geometrically, so the outer
        /// colours crowd near the edge and the inner ones spread toward the centre.
        /// </summary>
        internal static void Ellipse(Graphics g, Color[] gradientColors, PointF centerPoint, float sizeMultiplier, float onePercentXSize)
        {
            if (sizeMultiplier <= 0f || gradientColors == null)
            {
                return;
            }

            // The diameter is 1.7 × width, so the radius is 0.85 of the Circle radius for the same
            // multiplier: multiplier 1.3, onePercentXSize 4 and m_plotSymbolSize 1 give width 5.2
            // and a circle 8.84 px across.
            float width = sizeMultiplier * onePercentXSize * (float)(Program.Doc.m_plotSymbolSize);
            float widthRect = 1.7f * width;
            float hghtRect = 1.7f * width;
            RectangleF rect = new RectangleF(centerPoint.X - widthRect / 2, centerPoint.Y - hghtRect / 2, widthRect, hghtRect);
            GraphicsPath pathGradient = new GraphicsPath();
            pathGradient.AddEllipse(rect);
            PathGradientBrush pgb = new PathGradientBrush(pathGradient);

            // Positions are pushed from 1 toward 0, each divided by Length / 2.7 (a double
            // division). For five colours the divisor is about 1.852 and the pushes are 1, 0.54,
            // 0.292, 0.157, then a forced 0 once Count reaches Length − 1. ToArray returns them
            // last-pushed first, 0, 0.157, 0.292, 0.54, 1, the ascending order ColorBlend needs.
            // With two colours the divisor is never used: 1 then 0.
            Stack<float> positions = new Stack<float>();
            float pos = 1;
            foreach (var item in gradientColors)
            {
                if (positions.Count == 0)
                {
                    positions.Push(pos);
                }
                else if (positions.Count == gradientColors.Length - 1)
                {
                    pos = 0;
                    positions.Push(pos);
                    break;
                }
                else
                {
                    pos = pos / (float)(gradientColors.Length / 2.7);
                    positions.Push(pos);
                }
            }
            // Only a one-colour array reaches here with 1 still on top, since the loop pushed just
            // that one value. A closing 0 is pushed and the single colour is repeated, so Colors
            // and Positions both hold two entries. An empty, non-null array pushes nothing, so
            // Peek throws InvalidOperationException.
            if (positions.Peek() != 0)
            {
                positions.Push(0);
                var newList = new List<Color>();
                // Black is only a starting value; with the one-colour array that reaches this
                // block, the loop overwrites it with that colour.
                Color last = Color.Black;
                foreach (var item in gradientColors)
                {
                    newList.Add(item);
                    last = item;
                }
                newList.Add(last);
                gradientColors = newList.ToArray();
            }

            ColorBlend cb = new ColorBlend();
            cb.Colors = gradientColors;
            cb.Positions = positions.ToArray();
            pgb.InterpolationColors = cb;
            g.FillEllipse(pgb, rect);
            // The brush and path are created on each call, so both are disposed right after the
            // fill; the Graphics stays with the caller.
            pgb.Dispose();
            pathGradient.Dispose();
        }

        /// <summary>
        /// Fills a triangle with a path gradient running from its edges to its centre, pointing up
        /// or down according to orientUp.
        /// </summary>
        internal static void Triangle(Graphics g, Color[] gradientColors, PointF centerPoint, bool orientUp, float sizeMultiplier, float onePercentXSize)
        {
            if (gradientColors == null)
            {
                return;
            }

            if (sizeMultiplier <= 0f)
            {
                return;
            }

            // Pads the colours to at least three by repeating the last one, so [A, B] becomes [A,
            // B, B]; the caller's array is copied, not changed. An empty, non-null array makes the
            // loop read index −1 and throw IndexOutOfRangeException.
            var citems = Math.Max(gradientColors.Length, 3);
            Color[] newGradientColors = new Color[citems];
            Array.Copy(gradientColors, newGradientColors, gradientColors.Length);
            for (int n = gradientColors.Length; n < newGradientColors.Length; ++n)
            {
                newGradientColors[n] = newGradientColors[n - 1];
            }
            // Calculate basis graphical element sizes based on plot setting
            float width = sizeMultiplier * (float)Program.Doc.m_plotSymbolSize * onePercentXSize;
            float widthRect = 2.2f * width;
            float hghtRect = 2.2f * width;
            // The bounding square is 2.2 × width per side. Shifting it by 1/6.5 of its height, up
            // for orientUp and down otherwise, brings the triangle's centroid near the point: the
            // centroid lies 2/3 of the height from the apex, so it ends about h/6 − h/6.5 ≈ 0.013h
            // from the centre.
            float verticalShift = -hghtRect * 1 / 6.5f;
            if (!orientUp)
            {
                verticalShift *= -1;
            }
            RectangleF rect = new RectangleF(centerPoint.X - widthRect / 2, centerPoint.Y - hghtRect / 2 + verticalShift, widthRect, hghtRect);

            // Handle natural vertical orientation of the triangle
            PointF[] points = null;
            // Points go apex first, then the two base corners; the downward case puts the apex on
            // the bottom edge and the base along the top.
            if (orientUp)
            {
                points = new PointF[3] {
                    new PointF(rect.X + rect.Width / 2, rect.Y), 
                    new PointF(rect.X, rect.Y + rect.Height), 
                    new PointF(rect.X + rect.Width, rect.Y + rect.Height)};
            }
            else
            {
                points = new PointF[3] {
                    new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height), 
                    new PointF(rect.X + rect.Width, rect.Y), 
                    new PointF(rect.X, rect.Y)};
            }

            // The brush's centre point defaults to the centroid of these three points, so position
            // 1 of the blend lands there and position 0 on the edges.
            PathGradientBrush pgb = new PathGradientBrush(points);

            Stack<float> positions = new Stack<float>();

            float pos = 1;
            foreach (var item in newGradientColors)
            {
                if (positions.Count == 0)
                {
                    positions.Push(pos);
                }
                else if (positions.Count == newGradientColors.Length - 1)
                {
                    pos = 0;
                    positions.Push(pos);
                    break;
                }
                else
                {
                    // Same stop spacing as Ellipse but divided by Length / 2.8: for three colours
                    // the pushes are 1, 0.933 and the forced 0, read back as 0, 0.933, 1, so the
                    // blend from the first to the second colour covers 93% of the way to the
                    // centre. Because Length is at least 3 here, the loop always ends on that
                    // forced 0.
                    pos = pos / (float)(newGradientColors.Length / 2.8);
                    positions.Push(pos);
                }
            }

            ColorBlend cb = new ColorBlend();
            cb.Colors = newGradientColors;
            cb.Positions = positions.ToArray();
            pgb.InterpolationColors = cb;
            // Filling the bounding rectangle is enough because the brush is built on the
            // triangle's points; the rectangle only limits the area painted.
            g.FillRectangle(pgb, rect);
            pgb.Dispose();
        }
        #endregion

        /// <summary>
        /// Outlines a rounded rectangle with the given pen and corner radius; the path is built for
        /// this call and disposed after drawing.
        /// </summary>
        internal static void RoundedRectangle(Graphics g, Pen pen, Rectangle baseRect, int radius)
        {
            GraphicsPath outlinePath = CalcRoundedRectanglePath(baseRect, radius);
            g.DrawPath(pen, outlinePath);
            outlinePath.Dispose();
        }

        /// <summary>
        /// Truncates each float field toward zero before delegating: X 10.9 becomes 10 and Width
        /// 20.6 becomes 20, so the right edge moves from 31.5 to 30.
        /// </summary>
        internal static void FillRoundedRectangle(Graphics g, Pen pen, RectangleF rectf, int radius)
        {
            Rectangle baseRect = new Rectangle((int)rectf.X, (int)rectf.Y, (int)rectf.Width, (int)rectf.Height);

            FillRoundedRectangle(g, pen, baseRect, radius);
        }

        /// <summary>
        /// Strokes the outline and then fills the same path with pen.Brush, so border and interior
        /// share the pen's brush; the outer half of the stroke stays visible beyond the filled
        /// area.
        /// </summary>
        internal static void FillRoundedRectangle(Graphics g, Pen pen, Rectangle baseRect, int radius)
        {
            GraphicsPath outlinePath = CalcRoundedRectanglePath(baseRect, radius);
            g.DrawPath(pen, outlinePath);
            g.FillPath(pen.Brush, outlinePath);
            outlinePath.Dispose();
        }

        /// <summary>
        /// Calculates a graphics path that describes an outlined rounded rectangle, given a base rectangle and a radius
        /// </summary>
        /// <param name="baseRect">The coordinates that describe the base rectangle</param>
        /// <param name="radius">The radius in pixels to use for the corners</param>
        /// <returns>A graphics path that describes a rounded rectangle</returns>
        private static GraphicsPath CalcRoundedRectanglePath(Rectangle baseRect, int radius)
        {
            // Amount to lead into and out of corners
            int lead = 2 * radius;

            // Create the path, which will be assembled by adding various concave and convex arcs, going clockwise
            GraphicsPath outlinePath = new GraphicsPath();

            // Start out at the upper left corner of the rectangle
            outlinePath.AddArc(baseRect.Left, baseRect.Top, lead, lead, 180, 90);

            // To draw the top line, we start and end around the arcs (the end of one arc to the beginning of the other)
            // (because if we don't an arc line will be drawn around the corners as well)
            // So we start at the left boundary leading in to the upper right corner and go clockwise
            outlinePath.AddLine(baseRect.Left + radius, baseRect.Top, baseRect.Right - radius, baseRect.Top);

            // Draw the upper right corner and then lead down to the right boundary to draw the right line
            outlinePath.AddArc(baseRect.Right - lead, baseRect.Top, lead, lead, 270, 90);
            // Each line starts where the previous arc ends, keeping the figure continuous in
            // clockwise order; with radius 10 on a 100 × 40 rectangle the corner squares are 20 ×
            // 20 and this right side is 20 long.
            outlinePath.AddLine(baseRect.Right, baseRect.Top + radius, baseRect.Right, baseRect.Bottom - radius);

            // Draw the lower right corner and the lead from the boundary to draw the bottom line
            outlinePath.AddArc(baseRect.Right - lead, baseRect.Bottom - lead, lead, lead, 0, 90);
            // The bottom line runs right to left, keeping the clockwise order so it begins at the
            // end point of the lower-right arc.
            outlinePath.AddLine(baseRect.Right - radius, baseRect.Bottom, baseRect.Left + radius, baseRect.Bottom);

            // Draw the lower left corner and finish the thing off at the upper left boundary
            outlinePath.AddArc(baseRect.Left, baseRect.Bottom - lead, lead, lead, 90, 90);
            // The left line ends at (Left, Top + radius), the start of the first arc, so the
            // outline closes on itself without an explicit CloseFigure.
            outlinePath.AddLine(baseRect.Left, baseRect.Bottom - radius, baseRect.Left, baseRect.Top + radius);

            // The shape stays well formed only while 2 × radius fits within both width and height;
            // the caller owns the returned path and must dispose it, as both rounded-rectangle
            // methods do.
            return outlinePath;
        }
    }
}
