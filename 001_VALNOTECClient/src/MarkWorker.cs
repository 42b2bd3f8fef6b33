/*
 * Draws freehand strokes and arrows on an ItemsControl by adding WPF Path elements to an
 * observable collection, which the constructor binds as the host's ItemsSource. A drawing runs as
 * StartDraw, then repeated MoveDraw calls, then EndDraw. StartDraw creates the Path for the
 * current DrawType. MoveDraw reads the mouse position relative to the host and rebuilds that
 * Path's geometry. EndDraw drops the reference so later moves do nothing. Both kinds share one
 * StreamGeometry, and each update assigns a clone, so earlier Paths keep their shapes.
 */
using VALNOTEC.Widgets.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VALNOTEC.Client
{
    public class MarkWorker
    {
        ObservableCollection<UIElement> markCollection = new ObservableCollection<UIElement>();

        ItemsControl hostPanel;

        Path markPath;

        Path arrowPath;

        Point startPoint;

        StreamGeometry geometry = new StreamGeometry();

        /// <summary>
        /// Vertices of the current shape: the growing stroke for Draw, or the seven-point arrow
        /// outline for Arrow.
        /// </summary>
        List<Point> points;

        /// <summary>
        /// Half-angle of the arrow head in radians, subtracted from and added to the line's angle.
        /// </summary>
        double arrowAngle = 0.45;
        double arrowLength;

        public ToolType DrawType { get; set; } = ToolType.Draw;

        public SolidColorBrush Brush { get; set; } = Brushes.Red;

        public double LineThickness { get; set; } = 5;

        public MarkWorker(ItemsControl host)
        {
            this.hostPanel = host;
            this.hostPanel.ItemsSource = markCollection;
        }

        private void DrawPath()
        {
            if (markPath == null)
            {
                return;
            }
            var endPoint = Mouse.GetPosition(hostPanel);
            // Each move appends one point and the whole polyline is rewritten from points, so the
            // work grows with the stroke's length.
            points.Add(endPoint);
            using (StreamGeometryContext ctx = this.geometry.Open())
            {
                for (int i = 0; i < this.points.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first point starts an open figure; every later point becomes a
                        // stroked line segment.
                        ctx.BeginFigure(this.points[0], true, false);
                        continue;
                    }
                    ctx.LineTo(this.points[i], true, true);
                }
            }
            this.markPath.Data = this.geometry.Clone();
        }

        private void DrawArrow()
        {
            if (arrowPath == null)
            {
                return;
            }
            var endPoint = Mouse.GetPosition(hostPanel);
            // The outline is recomputed from the fixed start to the current mouse position,
            // replacing points rather than adding to them.
            this.points = CreateArrow(this.startPoint, endPoint);

            using (StreamGeometryContext ctx = this.geometry.Open())
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if (i == 0)
                    {
                        ctx.BeginFigure(this.points[0], true, false);
                        continue;
                    }
                    ctx.LineTo(this.points[i], true, true);
                }
            }
            this.arrowPath.Data = this.geometry.Clone();
        }

        /// <summary>
        /// Builds a filled outline. It runs from start to a point a quarter across the head's base,
        /// then to one head corner, the tip at end, the other corner, a point three quarters
        /// across, and start again. With LineThickness 5 the head length is 17. For start (0,0) and
        /// end (100,0), k is 0 and d is -1, giving corners near (84.69, 7.40) and (84.69, -7.40)
        /// and base points near (84.69, 3.70) and (84.69, -3.70).
        /// </summary>
        public List<Point> CreateArrow(Point start, Point end)
        {
            this.arrowLength = this.LineThickness * 2 + 7;
            // 计算箭头线与结束线的角度 
            double k = Math.Atan((end.Y - start.Y) / (end.X - start.X));

            // 计算箭头的角度 
            double u = k - this.arrowAngle;
            double v = k + this.arrowAngle;

            // 判断箭头在X轴的方向 
            int d = end.X > start.X ? -1 : 1;

            // 计算线条与箭头两角顶点x形成的横坐标差 
            double xd = end.X + d * this.arrowLength * Math.Cos(u);
            // d is chosen from the X direction and turns the offsets back from end toward start.
            // This is needed because Math.Atan only yields angles between -π/2 and π/2, so the
            // angle alone cannot tell the two directions apart.
            double yd = end.Y + d * this.arrowLength * Math.Sin(u);

            double xe = end.X + d * this.arrowLength * Math.Cos(v);
            double ye = end.Y + d * this.arrowLength * Math.Sin(v);

            return new List<Point>
            {
                start,
                new Point(xd + 0.25 * (xe - xd), yd + 0.25 * (ye - yd)),
                new Point(xd, yd),
                end,
                new Point(xe, ye),
                new Point(xd + 0.75 * (xe - xd), yd + 0.75 * (ye - yd)),
                start,
            };
        }

        internal void MoveDraw()
        {
            switch (this.DrawType)
            {
                case ToolType.Draw:
                    this.DrawPath();
                    break;
                case ToolType.Arrow:
                    this.DrawArrow();
                    break;
            }
        }

        internal void StartDraw(Point startPoint)
        {
            this.startPoint = startPoint;
            switch (this.DrawType)
            {
                case ToolType.Draw:
                    this.markPath = new Path
                    {
                        Stroke = this.Brush,
                        StrokeThickness = this.LineThickness,
                    };
                    this.points = new List<Point>()
                    {
                        startPoint,
                    };

                    this.markCollection.Add(markPath);
                    break;
                case ToolType.Arrow:
                    // The arrow Path is filled with the brush rather than stroked, since its shape
                    // is an outline; points is set later by DrawArrow.
                    this.arrowPath = new Path()
                    {
                        Fill = Brush,
                        StrokeThickness = LineThickness,
                    };
                    this.markCollection.Add(arrowPath);
                    break;
            }
        }

        /// <summary>
        /// Only the reference for the current DrawType is cleared; the finished Path stays in the
        /// collection and on screen.
        /// </summary>
        internal void EndDraw()
        {
            switch (DrawType)
            {
                case ToolType.Draw:
                    this.markPath = null;
                    break;
                case ToolType.Arrow:
                    this.arrowPath = null;
                    break;
            }
        }

        internal void ClearMark()
        {
            // The marks are emptied and the host shows the same collection again, so later
            // drawings still appear.
            this.hostPanel.ItemsSource = null;
            this.markCollection.Clear();
            this.hostPanel.ItemsSource = markCollection;
        }
    }
}
