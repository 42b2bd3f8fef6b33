/*
 * Code-behind for the player window that drives full-screen marking. Checking the mark toggle
 * shows MarkPanel and creates a MarkWorker on it. While that worker exists, pressing the left
 * button captures the mouse and starts a stroke at the cursor, moving continues it, and releasing
 * ends it. Unchecking clears the marks, drops the worker and hides the panel. The stop command
 * first clears any list selection, and only otherwise unchecks the zoom and mark toggles. Closing
 * the window shuts MessageWindow.
 */
using VALNOTEC.Client.Helpers;
using VALNOTEC.Client.Models;
using VALNOTEC.Client.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using NLog;
using VALNOTEC.Client.ViewModels;

namespace VALNOTEC.Client.Views;

/// <summary>
/// xPlayer视图
/// </summary>
public partial class RealtimeWrapView : Window
{
    public RealtimeWrapView()
    {
        InitializeComponent();
    }

    private void MarkPanel_MouseMove(object sender, MouseEventArgs e)
    {
        if (markWorker == null)
        {
            return;//不是全屏画图模式
        }
        markWorker.MoveDraw();
    }

    private void MarkPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (markWorker == null)
        {
            return;
        }
        // Capturing keeps mouse events routed to the panel even when the pointer leaves it, so the
        // button-up that ends the stroke is still received.
        MarkPanel.CaptureMouse();
        var pt = e.GetPosition(MarkPanel);
        markWorker.StartDraw(pt);
    }

    private void MarkPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (markWorker == null)
        {
            return;
        }
        MarkPanel.ReleaseMouseCapture();
        markWorker.EndDraw();
    }

    private MarkWorker? markWorker = null;

    public void StopMark()
    {
    }
    [AppDataCapture(AppDataCaptureOperationType.TimeLine)]
    private void MarkToggleButton_Checked(object sender, RoutedEventArgs e)
    {
        if (MarkPanel == null)
        {
            throw new ArgumentNullException("未找到全屏标记画布控件");
        }

        MarkPanel.Visibility = Visibility.Visible;
        // A new worker per check means each marking session starts without earlier strokes.
        markWorker = new MarkWorker(MarkPanel);
    }

    private void MarkToggleButton_Unchecked(object sender, RoutedEventArgs e)
    {
        if (markWorker == null)
        {
            return;
        }

        markWorker.ClearMark();
        // With the field null, the mouse handlers return immediately, so no drawing happens while
        // the panel is hidden.
        markWorker = null;
        MarkPanel.Visibility = Visibility.Hidden;
    }

    private void StopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        var listBox = Items;

        if (listBox != null)
        {
            // A selected list item is cleared first and the method returns, so one stop command
            // clears the selection and a second one resets the toggles.
            if (listBox.SelectedIndex >= 0)
            {
                listBox.SelectedIndex = -1;
                return;
            }
        }

        // Reached only when nothing in the list is selected or the list is absent.
        zoomToggleButton.IsChecked = false;
        markToggleButton.IsChecked = false;
    }

    private void Window_Closed(object sender, EventArgs e)
    {
        MessageWindow.Shut();
    }
}
