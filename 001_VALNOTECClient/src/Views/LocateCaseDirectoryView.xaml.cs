/*
 * Code-behind for a WPF window that adds no behaviour of its own beyond loading its XAML-defined
 * content in the constructor.
 */
using Caliburn.Micro;
using VALNOTEC.Core;
using VALNOTEC.Core.Models;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// LocateCaseDirectoryView.xaml 的交互逻辑
    /// </summary>
    public partial class LocateCaseDirectoryView : Window
    {
        public LocateCaseDirectoryView()
        {
            InitializeComponent();
        }
    }
}
