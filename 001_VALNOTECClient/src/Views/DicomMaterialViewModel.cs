/*
 * Shows a single DICOM file as a material. The file is loaded with fo-dicom's DicomImage, and its
 * rendered frame is copied into a WriteableBitmap that is created once per load. Two repeat-button
 * commands step frames backward and forward. Each step writes new pixels into the existing bitmap,
 * so the bound image updates in place. TryChangeFileAsync stores the one file path in
 * Material.Urls and FileCollection. On activation, the base class rebuilds FileCollection from
 * Material.Urls, and the first entry is then loaded. Every failure is logged and swallowed.
 */
using System.IO;
using FellowOakDicom.Imaging;

namespace VALNOTEC.Client.Views;

public class DicomMaterialViewModel : FileMaterialViewModel<FileMaterial>, IHaveCommands
{
    private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Bytes per pixel for Bgra32, used as the row stride; a 512-pixel-wide frame gives 2048 bytes
    /// per row.
    /// </summary>
    private static int pixelLen = 4;
    private DicomImage? dicomImage;
    private ImageSource? frameImage;

    public DicomMaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
    {
        Material = new FileMaterial() { Urls = new(), Type = MaterialType.DICOM };
        DisplayName = nameof(MaterialType.DICOM);

        // Repeat buttons invoke PrevFrame/NextFrame repeatedly while held.
        Commands = new BindableCollection<ICommand>
        {
            new MaterialCommand(PrevFrame) { Text = "上一帧", CommandType = CommandType.RepeatButtonCommand, PathData = GetGeometry("LeftGeometry") },
            new MaterialCommand(NextFrame) { Text = "下一帧", CommandType = CommandType.RepeatButtonCommand, PathData = GetGeometry("RightGeometry") }
        };
    }

    public DicomImage? DicomImage
    {
        get => dicomImage;
        private set
        {
            if (Equals(dicomImage, value))
            {
                return;
            }

            dicomImage = value;
            // CurrentFrame is read from DicomImage, so it must be re-raised whenever the image
            // object changes.
            NotifyOfPropertyChange(nameof(CurrentFrame));
            NotifyOfPropertyChange(nameof(DicomImage));
        }
    }

    public ImageSource? FrameImage
    {
        get => frameImage;
        set
        {
            if (Equals(frameImage, value))
            {
                return;
            }

            frameImage = value;
            NotifyOfPropertyChange(nameof(FrameImage));
        }
    }

    public int CurrentFrame => DicomImage?.CurrentFrame ?? 0;

    public ICollection<ICommand> Commands { get; }

    private bool isBusy;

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

    public override bool CanMax => true;

    // 方法
    public void PrevFrame()
    {
        try
        {
            if (DicomImage != null)
            {
                // The rendered frame is disposed as soon as its pixels are copied into the bitmap.
                using var renderImage = DicomHelper.PrevFrame(DicomImage, false);
                RenderWriteableBitmap(renderImage);
            }

            // Raised even without an image, in which case CurrentFrame reports 0.
            NotifyOfPropertyChange(nameof(CurrentFrame));
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }

    public void NextFrame()
    {
        try
        {
            if (DicomImage != null)
            {
                using var renderImage = DicomHelper.NextFrame(DicomImage, false);
                RenderWriteableBitmap(renderImage);
            }

            NotifyOfPropertyChange(nameof(CurrentFrame));
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }

    /// <summary>
    /// 渲染WriteableBitmap
    /// </summary>
    /// <param name="renderImage"></param>
    private void RenderWriteableBitmap(IImage renderImage)
    {
        // The copy rectangle uses the rendered frame's size and assumes it matches the bitmap
        // created in TryLoadDicom; nothing is written until that bitmap exists.
        if (FrameImage is WriteableBitmap bitmap)
        {
            bitmap.WritePixels(new Int32Rect(0, 0, renderImage.Width, renderImage.Height),
                renderImage.Pixels.Pointer,
                renderImage.Pixels.ByteSize,
                renderImage.Width * pixelLen);
        }
    }

    /// <summary>
    /// 尝试加载Dicom文件
    /// </summary>
    /// <param name="dicomFile"></param>
    private void TryLoadDicom(string dicomFile)
    {
        try
        {
            // Both images are cleared first, so a missing or unreadable file leaves the view blank
            // rather than showing the previous file.
            FrameImage = null;
            ImageSource = null;
            if (!File.Exists(dicomFile))
            {
                return;
            }

            DicomImage = new DicomImage(dicomFile);
            using var renderImage = DicomImage.RenderImage();
            // The bitmap is sized from the first rendered frame; later frames are written into
            // this same bitmap.
            FrameImage = new WriteableBitmap(renderImage.Width, renderImage.Height, 96, 96, PixelFormats.Bgra32, null);

            RenderWriteableBitmap(renderImage);
            NotifyOfPropertyChange(nameof(CurrentFrame));
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
        finally
        {
            // Busy state is reset after every load attempt, whether it succeeded or not.
            IsBusy = false;
        }
    }

    internal async Task TryChangeFileAsync(string sourceDicomFile, bool fromAsset = false)
    {
        try
        {
            // With fromAsset set, the existence check and loading are skipped and only the stored
            // paths are updated.
            if (!fromAsset)
            {
                if (!File.Exists(sourceDicomFile))
                {
                    return;
                }

                await Task.CompletedTask;
                TryLoadDicom(sourceDicomFile);
            }

            // The list and the material URLs are replaced, so this view model only ever holds one
            // file and activation rebuilds the list with it.
            Material.Urls.Clear();
            Material.Urls.Add(sourceDicomFile);
            // Replaces the list with this single path.
            FileCollection.Reset(new[] { sourceDicomFile });
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        // FileCollection was just rebuilt by the base activation; when it is empty, FirstOrDefault
        // yields null, File.Exists(null) is false, and nothing loads.
        TryLoadDicom(FileCollection.FirstOrDefault());
    }

    protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        if (close)
        {
            // Commands are cleared only on close, so the buttons stay available across plain
            // deactivations.
            Commands.Clear();
        }

        return base.OnDeactivateAsync(close, cancellationToken);
    }
}
