/*
 * Supplies the community web page URL to its view. On each activation, LoadAsync reads the site
 * from the server configuration and falls back to Config.SquareUrl when none is set. If the user
 * is logged in and has an access token, the token is appended as a query parameter. Otherwise the
 * bare URL is used and a login-needed toast is shown.
 */
using Caliburn.Micro;
using VALNOTEC.Core.Models;
using VALNOTEC.Widgets;
using NLog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VALNOTEC.Client.Views;

public class SquareViewModel : Screen, IShellModule
{
    private readonly HttpAccessor httpAccessor;
    private readonly WindowAccessor windowAccessor;

    public SquareViewModel(HttpAccessor httpAccessor, WindowAccessor windowAccessor)
    {
        this.DisplayName = "医生圈";

        this.httpAccessor = httpAccessor;
        this.windowAccessor = windowAccessor;
    }
    public int Index => 2;

    private string squareUrl;
    public string SquareUrl
    {
        get => squareUrl;
        private set
        {
            // The ordinal comparison skips notification when the URL is unchanged, so reactivating
            // with the same token raises no PropertyChanged.
            if (string.Equals(squareUrl, value, StringComparison.Ordinal))
            {
                return;
            }
            this.squareUrl = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SquareUrl)));
        }
    }

    private async Task LoadAsync()
    {
        var url = this.httpAccessor.ConfigValnotec?.CommunityWebSite ?? Config.SquareUrl;
        if (httpAccessor.IsLogin && httpAccessor.LoginAccount.AccessToken is not null)
        {
            SquareUrl = url + $"?token={httpAccessor.LoginAccount.AccessToken}";
        }
        else
        {
            SquareUrl = url;
            this.windowAccessor.Toast(Core.Properties.Resources.SNeedLogin);
        }
        await Task.Yield();
    }

    protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
    {
        await LoadAsync();
        await base.OnActivateAsync(cancellationToken);
    }
}
