/*
 * Keeps the comment list for the current patient case and sends new comments for it.
 * LoadCommentsAsync empties Items first. If a case is set and the accessor reports a login, it
 * then refills Items from the server's comment page for that case, filtered by an optional
 * thumbtack id. SubmitSend posts Text together with the id of the thumbtack rack checked in the
 * RealtimeWrapViewModel from the same lifetime scope. It then appends the returned comment and
 * empties Text. Both methods log exceptions and return normally.
 */
using Autofac;
using Caliburn.Micro;
using VALNOTEC.Core;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;
using NLog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VALNOTEC.Client.Views
{
    /// <summary>
    /// 留言板 视图 模型
    /// </summary>
    public class MessageBoardViewModel : Screen, IPerRequestModule
    {
        private readonly ILifetimeScope lifetimeScope;
        private readonly HttpAccessor httpAccessor;

        public BindableCollection<CommentItem> Items { get; } = new BindableCollection<CommentItem>();

        public MessageBoardViewModel(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
            // The accessor is resolved once here, but the scope is kept so the view model that
            // holds the checked rack can be looked up on each send.
            httpAccessor = lifetimeScope.Resolve<HttpAccessor>();
        }

        PatientcaseDto? patientcase;

        public PatientcaseDto? Patientcase
        {
            get => patientcase;
            internal set
            {
                // Equals copes with null on either side, so reassigning the same case raises no
                // notification.
                if (Equals(patientcase, value)) return;
                patientcase = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Patientcase)));
            }
        }

        string? text;

        public string? Text
        {
            get => text;
            set
            {
                if (string.Equals(text, value, System.StringComparison.Ordinal)) return;
                text = value;
                // CanSubmitSend is derived from Text, so it must be re-announced; Caliburn.Micro's
                // Can-prefix convention uses it to enable or disable the SubmitSend action.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanSubmitSend)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        /// <summary>
        /// Both null and "" give false.
        /// </summary>
        public bool CanSubmitSend => !string.IsNullOrEmpty(Text);

        public async Task SubmitSend()
        {
            try
            {
                if (Text is null)
                {
                    return;
                }

                // Stays null when no rack is checked, and that null is sent along with the
                // comment.
                Guid? thumbtackId = lifetimeScope.Resolve<RealtimeWrapViewModel>().CheckedThumbtackRack?.Id;
                var res = await httpAccessor.PostCaseCommentAsync(Patientcase.Id, Text, thumbtackId);
                if (res.StatusCode == ConstValue.SuccessCode)
                {
                    var item = res.Data;
                    Items.Add(item);
                    // Setting "" rather than null still makes CanSubmitSend false, disabling send
                    // until new text is typed.
                    this.Text = "";
                }
                else
                {
                    res.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                // Logged without rethrowing, so the bound action's task completes normally.
                logger.Error(ex);
            }
        }

        internal async Task LoadCommentsAsync(Guid? thumbtackId)
        {
            try
            {
                // Clearing comes before the checks, so a missing case, a logged-out state or a
                // failed request leaves an empty list instead of the previous case's comments.
                Items.Clear();
                if (this.Patientcase is null)
                {
                    return;
                }
                if (!httpAccessor.IsLogin)
                {
                    return;
                }
                var caseid = this.Patientcase.Id;
                var res = await httpAccessor.GetCaseCommentAsync(caseid, thumbtackId);
                if (res.StatusCode == ConstValue.SuccessCode && res.Data is not null)
                {
                    var page = res.Data;
                    // Only the items of the returned page are added; no further pages are
                    // requested.
                    this.Items.AddRange(page.Items);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        readonly static NLog.ILogger logger = LogManager.GetCurrentClassLogger();
    }
}
