/*
 * Main window code-behind that turns event-aggregator messages into UI. Alerts and Yes/No confirms
 * appear as modal message boxes, toasts go through MessageWindow, and the save command becomes a
 * SaveCoursewareMsg.
 */
using Caliburn.Micro;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace VALNOTEC.Client
{
    /// <summary>
    /// Interaction logic for ShellView.xaml 
    /// </summary>
    public partial class ShellView : Window, IHandle<AlertMsg>, IHandle<ConfirmMsg>, IHandle<ToastMsg>
    {
        /// <summary>
        /// This is resolved from the IoC container when the window is constructed, so the container
        /// must be set up before the window is created.
        /// </summary>
        private readonly IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
        public ShellView()
        {
            InitializeComponent();
            // Subscribing here lets the three HandleAsync methods receive messages on the UI
            // thread.
            eventAggregator.SubscribeOnUIThread(this);
        }

        private async void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            await eventAggregator.PublishOnUIThreadAsync(new SaveCoursewareMsg());
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            MessageWindow.Shut();
        }
        public async Task HandleAsync(AlertMsg message, CancellationToken token)
        {
            MessageBox.Show(message.Content, message.Caption);
            await Task.CompletedTask;
        }
        public async Task HandleAsync(ConfirmMsg message, CancellationToken token)
        {
            var result = MessageBox.Show(message.Content, message.Caption, MessageBoxButton.YesNo);
            // The message's continuation gets true only for Yes, and it is awaited before the
            // handler completes.
            await message.ContinueWith(result == MessageBoxResult.Yes);
        }
        public async Task HandleAsync(ToastMsg message, CancellationToken token)
        {
            MessageWindow.Show(message.Message);
            await Task.CompletedTask;
        }
    }
}
