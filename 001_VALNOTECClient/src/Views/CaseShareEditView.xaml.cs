/*
 * Code-behind of the share editor window; its constructor only builds the XAML-defined content
 * through InitializeComponent, and no other logic lives here.
 */
using System.Windows;

using VALNOTEC.Client.Models;
using Autofac;
using VALNOTEC.Client.Shared;
using Caliburn.Micro;
using VALNOTEC.Core.Models.Dto;
using VALNOTEC.Client.Shared.Models;
using System.Reactive.Linq;
using System.Windows.Controls;
using VALNOTEC.Core.Models;
using System.Net.Http;
using System.Reactive.Disposables;
using VALNOTEC.Models;
using VALNOTEC.Widgets;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// CaseShareEditView.xaml 的交互逻辑
    /// </summary>
    public partial class CaseShareEditView : Window
    {
        public CaseShareEditView()
        {
            InitializeComponent();
        }
    }
}
