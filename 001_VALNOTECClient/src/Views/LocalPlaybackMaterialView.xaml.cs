/*
 * Code-behind for the local playback view; it only loads the layout defined in XAML and adds no
 * behaviour.
 */
using Autofac;
using VALNOTEC.Widgets;
using ObnoDexLibrary;
using System.Windows;
using System.Windows.Controls;
using Unosquare.FFME;

namespace VALNOTEC.Client.Views
{
    public partial class LocalPlaybackMaterialView : UserControl
    {
        public LocalPlaybackMaterialView()
        {
            InitializeComponent();
        }
    }
}
