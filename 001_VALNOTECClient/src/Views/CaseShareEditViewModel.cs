/*
 * Collects a recorded video file, an optional cover image, a title and a description, then
 * publishes them as a post. The video and cover are uploaded to object storage under keys built
 * from one Guid per instance. The post is then created through the HTTP accessor using the
 * absolute URLs of those keys. Setters raise change notifications, and the ones that affect
 * CanSubmit also raise CanSubmit so bound submit controls re-evaluate. Submit sets IsBusy around
 * the upload-then-create sequence and closes the screen only after every step succeeds.
 */
using ObvoDex;
using System.ComponentModel;
using System.IO;
using VALNOTEC.Widgets;

namespace VALNOTEC.Client.Views;

public class CaseShareEditViewModel : Screen
{
    private readonly ILifetimeScope lifetimeScope;
    private readonly HttpAccessor httpAccessor;
    private readonly WindowAccessor windowAccessor;
    private readonly CosAccessor cosAccessor;
    /// <summary>
    /// Generated once per instance, so the video and cover keys share the same Guid and repeated
    /// submits from one screen reuse the same storage keys.
    /// </summary>
    private readonly Guid fileId = Guid.NewGuid();

    private readonly string videoKey;
    private readonly string thumbKey;
    private bool isBusy;
    private FileInfo? recordFile;
    private string? thumbPath;
    private string? caseTitle;
    private string? description;

    public CaseShareEditViewModel(ILifetimeScope lifetimeScope, HttpAccessor httpAccessor)
    {
        this.lifetimeScope = lifetimeScope;
        this.httpAccessor = httpAccessor;
        windowAccessor = lifetimeScope.Resolve<WindowAccessor>();
        cosAccessor = lifetimeScope.Resolve<CosAccessor>();
        // For example, a Guid g gives "community/g.mp4" and "community/g.jpg"; the keys are fixed
        // here before any file is chosen.
        videoKey = $"community/{fileId}.mp4";
        thumbKey = $"community/{fileId}.jpg";
    }

    public bool IsBusy
    {
        get => isBusy;
        set
        {
            if (isBusy == value)
            {
                return;
            }

            isBusy = value;
            NotifyOfPropertyChange(nameof(IsBusy));
        }
    }

    public FileInfo? RecordFile
    {
        get => recordFile;
        internal set
        {
            if (Equals(recordFile, value))
            {
                return;
            }

            recordFile = value;
            // CanSubmit depends on RecordFile, so it is raised alongside the property itself.
            NotifyOfPropertyChange(nameof(CanSubmit));
            NotifyOfPropertyChange(nameof(RecordFile));
        }
    }

    public string? ThumbPath
    {
        get => thumbPath;
        set
        {
            if (string.Equals(thumbPath, value, StringComparison.Ordinal))
            {
                return;
            }

            thumbPath = value;
            NotifyOfPropertyChange(nameof(ThumbPath));
        }
    }

    public string? CaseTitle
    {
        get => caseTitle;
        set
        {
            if (string.Equals(caseTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            caseTitle = value;
            NotifyOfPropertyChange(nameof(CanSubmit));
            NotifyOfPropertyChange(nameof(CaseTitle));
        }
    }

    public string? Description
    {
        get => description;
        set
        {
            if (string.Equals(description, value, StringComparison.Ordinal))
            {
                return;
            }

            description = value;
            NotifyOfPropertyChange(nameof(CanSubmit));
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    /// <summary>
    /// Only null blocks submitting: an empty title or description passes. The record file must
    /// exist on disk when this is evaluated.
    /// </summary>
    public bool CanSubmit => RecordFile is { Exists: true } && CaseTitle != null && Description != null;

    [Bindable(true)]
    public void EditThumb()
    {
        // Only the first selected picture is used; if nothing is selected, ThumbPath keeps its
        // previous value.
        var selectFileNames = FileHelper.OpenPictureFilesDialog();
        if (selectFileNames.HaveItems())
        {
            ThumbPath = selectFileNames[0];
        }
    }

    private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

    private bool canPlayVideoFile = true;

    public bool CanPlayVideoFile
    {
        get => canPlayVideoFile;
        private set
        {
            if (canPlayVideoFile == value)
            {
                return;
            }

            canPlayVideoFile = value;
            NotifyOfPropertyChange(nameof(CanPlayVideoFile));
        }
    }

    [Bindable(true)]
    public async Task PlayVideoFile()
    {
        try
        {
            CanPlayVideoFile = false;
            // A null or missing record file is turned into an exception so the catch below logs it
            // and shows its message as a toast.
            if (RecordFile == null || !RecordFile.Exists)
            {
                throw new FileNotFoundException("视频文件不存在，无法打开。");
            }

            // The play control stays disabled for three seconds, after which finally re-enables
            // it.
            await Task.Delay(3000);
        }
        catch (Exception exception)
        {
            logger.Error(exception);
            windowAccessor.Toast(exception.Message);
        }
        finally
        {
            CanPlayVideoFile = true;
        }
    }

    [Bindable(true)]
    public async Task Submit()
    {
        // These guards repeat CanSubmit's null checks but not the file-exists check, so a deleted
        // file surfaces as an upload error instead.
        if (RecordFile == null)
        {
            return;
        }

        if (CaseTitle == null)
        {
            return;
        }

        if (Description == null)
        {
            return;
        }

        try
        {
            IsBusy = true;
            // Uploads must finish before the URLs are used in the post, which is why they are
            // awaited first.
            await PushFileAsync();
            var videoUrl = cosAccessor.GetAbsoluteUrl(videoKey);
            // The cover URL is derived from thumbKey whether or not PushFileAsync uploaded a
            // cover.
            var thumbUrl = cosAccessor.GetAbsoluteUrl(thumbKey);
            await httpAccessor.CreateMomentAsync(videoUrl, CaseTitle!, Description!, RecordFile!, thumbUrl, null);
            await windowAccessor.AlertAsync("发布成功");
            // Reached only when uploads, post creation and the alert all succeed; any failure is
            // only logged, and the screen stays open.
            await TryCloseAsync(true);
        }
        catch (Exception exception)
        {
            logger.Error(exception);
        }
        finally
        {
            // Resets busy state on both success and failure.
            IsBusy = false;
        }
    }

    private async Task PushFileAsync()
    {
        // The cover upload is skipped when no path is set or the file is gone; the video is always
        // uploaded, relying on Submit's null guard for RecordFile.
        if (ThumbPath != null && new FileInfo(ThumbPath).Exists)
        {
            // 上传封面文件
            await cosAccessor.UploadObjectAsync(ThumbPath, thumbKey);
        }

        await cosAccessor.UploadObjectAsync(RecordFile!.FullName, videoKey);
    }
}
