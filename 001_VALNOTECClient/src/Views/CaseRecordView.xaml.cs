/*
 * Window code-behind that works out where its edit_grid sits on screen in device pixels.
 * GetRecordArea takes the grid's screen origin, scales its layout size by the DPI rates, and
 * rounds each of the four values down to an even integer.
 */
using SunTaiLibrary.Controls;
using System.Windows;
using SunTaiLibrary;
using DynamicData;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VALNOTEC.Core;
using VALNOTEC.Core.Properties;
using VALNOTEC.Client.ViewModels;
using VALNOTEC.Widgets;
using VALNOTEC.Models;
using Caliburn.Micro;
using Autofac;
using CefSharp;
using System.Windows.Interop;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// CaseRecordView.xaml 的交互逻辑
    /// </summary>
    public partial class CaseRecordView : Window
    {
        public CaseRecordView()
        {
            InitializeComponent();
        }
        internal Int32Rect GetRecordArea()
        {

            var p = edit_grid.PointToScreen(new Point(0, 0));
            // Only the size is scaled, because PointToScreen already returns device-pixel screen
            // coordinates.
            var size = new Point(edit_grid.ActualWidth * NativeMethods.DpiXRate, edit_grid.ActualHeight * NativeMethods.DpiYRate);
            // Example: 101.7 truncates to 101, which is odd, so it becomes 100. A value of 102.3
            // stays 102.
            var x = (int)p.X % 2 != 0 ? (int)p.X - 1 : (int)p.X;
            var y = (int)p.Y % 2 != 0 ? (int)p.Y - 1 : (int)p.Y;
            var w = (int)size.X % 2 != 0 ? (int)size.X - 1 : (int)size.X;
            var h = (int)size.Y % 2 != 0 ? (int)size.Y - 1 : (int)size.Y;

            return new Int32Rect(x, y, w, h);
        }
    }
}
