using System;
using System.Windows.Media;

namespace ObvoDex.Slim.Render.Core
{
    /// <summary>
    /// 渲染源: a surface that decoded frames are drawn to, shown through ImageSource.
    /// </summary>
    public interface IRenderSource
    {
        /// <summary>
        /// 是否已创建画面
        /// </summary>
        bool IsInited { get; }

        int Width { get; }

        int Height { get; }

        /// <summary>
        /// 创建画面; a new surface replaces ImageSource.
        /// </summary>
        void SetupSurface(int width, int height, FrameFormat format);

        ImageSource ImageSource { get; }

        /// <summary>
        /// 渲染一帧
        /// </summary>
        void Render(IntPtr buffer);
    }

    public static class RenderFactory
    {
        /// <summary>
        /// 获取渲染源; every render type draws through a WriteableBitmap.
        /// </summary>
        public static IRenderSource GetRenderSource(RenderType renderType)
        {
            return new WriteableBitmapSource();
        }
    }
}
