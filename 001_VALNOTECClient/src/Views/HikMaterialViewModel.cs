/*
 * Abstract base for Hik video materials. It holds the bound video frame image and the playback
 * speed, which starts at Speed2. Hiding the view and an IStopAsync stop request both go through
 * the subclass's CloseAsync. Zoom toggling flips IsZoom and syncs the checked state of the Zoom
 * tool button.
 */
namespace VALNOTEC.Client.Views;

public abstract class HikMaterialViewModel : MaterialViewModel<HikMaterial>, IStopAsync
{
    /// <summary>
    /// 获取播放状态
    /// </summary>
    /// <returns></returns>
    internal abstract bool GetPlayState();

    private ImageSource? videoImageSource;

    public HikMaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
    {
    }

    public ImageSource? VideoImageSource
    {
        get => videoImageSource;
        set
        {
            if (Equals(videoImageSource, value))
            {
                return;
            }

            videoImageSource = value;
            NotifyOfPropertyChange(nameof(VideoImageSource));
        }
    }

    private PlaySpeedMode speedMode = PlaySpeedMode.Speed2;

    public PlaySpeedMode SpeedMode
    {
        get => speedMode;
        set
        {
            if (speedMode == value)
            {
                return;
            }

            speedMode = value;
            NotifyOfPropertyChange(nameof(SpeedMode));
        }
    }

    protected override async Task UpdateDisplayStateOverrideAsync(bool isHidden)
    {
        if (isHidden)
        {
            // Hiding stops playback; becoming visible again does nothing here, so restarting is
            // left to subclasses.
            await CloseAsync();
        }
    }

    /// <summary>
    /// 设置是否放大显示信号源
    /// </summary>
    internal virtual void SetZoomStatus()
    {
        IsZoom = !IsZoom;
        TryAddOrRemoveCheckedToolButton(ToolButtonType.Zoom);
    }

    /// <summary>
    /// 停止播放
    /// </summary>
    /// <returns></returns>
    public abstract Task CloseAsync();

    /// <summary>
    /// Explicit implementation, so callers holding IStopAsync reach the subclass's CloseAsync.
    /// </summary>
    async Task IStopAsync.StopAsync()
    {
        await CloseAsync();
    }
}
