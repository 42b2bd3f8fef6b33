namespace VALNOTEC.Core.Models
{
    /// <summary>
    /// 笔画上的一个点
    /// </summary>
    public class InkPoint
    {
        public InkPoint()
        {
        }

        public InkPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
