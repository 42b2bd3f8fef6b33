using System;
using System.Threading.Tasks;
using Autofac;
using VALNOTEC.Client;
using VALNOTEC.Client.Views;
using VALNOTEC.Tests.Server;
using Xunit;

namespace VALNOTEC.Tests.Player
{
    /// <summary>
    /// The presentation window's comments as the program registers them, against the server stand-in.
    /// Posting (MessageBoardViewModel.SubmitSend) reads the checked thumbtack from RealtimeWrapViewModel,
    /// whose base Conductor&lt;MaterialViewModel&gt; holds WPF value types, so it cannot run here: the
    /// comment is posted through the accessor, and the board loads the page the window shows.
    /// The presentation window itself (RealtimeWrapViewModel: loading, thumbtack clicks, Ctrl+Up/Down)
    /// cannot be loaded here for the same reason.
    /// </summary>
    public class MessageBoardTests
    {
        [Fact]
        public async Task Comment_Posted_AppearsInTheThumbtacksNextPage()
        {
            using var container = await StandInServer.BuildAsync(new ContainerBuilder().TryAddDialogs());
            var http = await StandInServer.LoginAsync(container);
            var board = container.Resolve<MessageBoardViewModel>();
            board.Patientcase = await http.InsertPatientcaseAsync("病例" + Guid.NewGuid().ToString("N"));
            var thumbtackId = Guid.NewGuid();

            await board.LoadCommentsAsync(thumbtackId);
            Assert.Empty(board.Items);
            var posted = (await http.PostCaseCommentAsync(board.Patientcase.Id, "图钉留言", thumbtackId)).Data;
            (await http.PostCaseCommentAsync(board.Patientcase.Id, "别的图钉", Guid.NewGuid())).EnsureSuccessStatusCode();
            await board.LoadCommentsAsync(thumbtackId);

            var shown = Assert.Single(board.Items);
            Assert.Equal((posted.Id, "图钉留言"), (shown.Id, shown.ContentText));
        }
    }
}
