/*
 * Code-behind for a WPF user control whose only logic is the constructor, which builds the
 * control's content from its XAML markup.
 */
using Autofac;

using Caliburn.Micro;

using VALNOTEC;
using VALNOTEC.Core.Models;

using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Threading;

namespace VALNOTEC.Client
{
    /// <summary>
    /// ImageMaterialView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageMaterialView : UserControl
    {
        public ImageMaterialView()
        {
            // Creates the elements declared in XAML, so named elements are null until it has run.
            InitializeComponent();
        }


    }
}
