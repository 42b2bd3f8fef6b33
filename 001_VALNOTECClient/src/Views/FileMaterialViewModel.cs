/*
 * Base for materials backed by a list of files. Material.Urls holds the stored references, and
 * FileCollection holds the paths shown to the user. Activation rebuilds FileCollection from the
 * Urls. Each reference maps to its local file from DataAccessor when that file exists, and
 * otherwise to a path combined with Config.CosBaseAddress. Changing ImageIndex wraps it into range
 * and calls the virtual TryLoadImageSource, which subclasses override to display the selected
 * file.
 */
using System.IO;
using ObvoDex;

namespace VALNOTEC.Client.Views;

public abstract class FileMaterialViewModel<T> : MaterialViewModel<T>
    where T : FileMaterial
{
    protected readonly DataAccessor dataAccessor;
    protected readonly HttpAccessor httpAccessor;
    private ImageSource? imageSource;

    public BindableCollection<string> FileCollection { get; } = new();

    public FileMaterialViewModel(ILifetimeScope lifetimeScope) : base(lifetimeScope)
    {
        dataAccessor = lifetimeScope.Resolve<DataAccessor>();
        httpAccessor = lifetimeScope.Resolve<HttpAccessor>();
    }

    public ImageSource? ImageSource
    {
        get => imageSource;
        protected set
        {
            if (Equals(imageSource, value))
            {
                return;
            }

            imageSource = value;
            NotifyOfPropertyChange(nameof(ImageSource));
        }
    }

    public int Count => FileCollection.Count;

    private int imageIndex;

    public int ImageIndex
    {
        get => imageIndex;
        set
        {
            if (imageIndex == value)
            {
                return;
            }

            // Wraps around: with 3 files, -1 becomes 2 and 3 becomes 0; an empty list forces 0.
            // The equality check runs on the raw value before wrapping.
            imageIndex = FileCollection.IsNullOrEmpty() ? 0 :
                value < 0 ? FileCollection.Count - 1 :
                value > FileCollection.Count - 1 ? 0 : value;
            NotifyOfPropertyChange(nameof(ImageIndex));

            TryLoadImageSource(imageIndex);
        }
    }

    internal void ClearFiles()
    {
        if (Material.Urls.HaveItems())
        {
            // Deletes the stored files and forgets their references; the displayed list is cleared
            // even when there were no references.
            dataAccessor.DeleteMaterialFile(Material.Urls);
            Material.Urls.Clear();
        }

        FileCollection.Clear();
    }

    public virtual void TryLoadImageSource(int index)
    {
    }

    public void LoadFirstIfEmpty()
    {
        if (ImageSource == null)
        {
            TryLoadImageSource(0);
        }
    }

    public void RemoveFile(string filePath, bool isDeleteFile = false)
    {
        FileCollection.Remove(filePath);
        if (Material.Urls != null)
        {
            // Matches on file name only, ignoring directories, and removes just the first match
            // from the references.
            Material.Urls
                .Where(dd => Path.GetFileName(filePath) == Path.GetFileName(dd))
                .ForFirst(dd => Material.Urls.Remove(dd));
        }

        if (isDeleteFile)
        {
            // Deletes the displayed path from disk only when the caller asks for it.
            FileHelper.Delete(filePath);
        }
    }

    public override void ClearFileWhenDelete()
    {
        if (Material.Urls.HaveItems())
        {
            // Unlike ClearFiles, this deletes the stored files but keeps the references and
            // displayed list.
            dataAccessor.DeleteMaterialFile(Material.Urls);
        }
    }

    private void TryLoad()
    {
        FileCollection.Clear();
        if (Material.Urls.HaveItems())
        {
            var urlPaths = Material.Urls.Select(dd => new
            {
                dd,
                dfile = dataAccessor.GetMaterialFile(dd)
            }).Select(c => File.Exists(c.dfile) ? c.dfile : Path.Combine(Config.CosBaseAddress, c.dd));
            FileCollection.AddRange(urlPaths);
        }
    }

    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);
        TryLoad();
    }
}
