/*
 * Models the entries of an asset browser as bindable nodes. The base node carries a name, an
 * optional directory id, a resource type and an icon path. The file subclass adds the file's URL,
 * size, thumbnail and resource id. The base constructor picks the upload or folder icon, and the
 * file constructor then replaces ImagePath with one chosen from the resource type and URL. Setters
 * raise change notifications so that bound views refresh.
 */
using Caliburn.Micro;
using VALNOTEC.Client.Shared.Models;
using VALNOTEC.Widgets;
using System;
using System.IO;
using System.Linq;

namespace VALNOTEC.Client.Models {

    /// <summary>
    /// 目录节点
    /// </summary>
    public class AssetResourceNode : PropertyChangedBase {

        /// <summary>
        /// Only Upload gets the add icon here. Every other type, file types included, starts with
        /// the folder icon until a subclass overwrites ImagePath.
        /// </summary>
        public AssetResourceNode(Guid? assetId, string name, AssetResourceType fileType) {
            DirectoryId = assetId;
            DisplayName = name;
            FileType = fileType;
            if (fileType == AssetResourceType.Upload) {
                ImagePath = "pack://application:,,,/Resources/ObvoDex/add.png";
            } else {
                ImagePath = "pack://application:,,,/Resources/ObvoDex/folder.png";
            }
        }

        private string _imagePath;
        public string ImagePath {
            get => _imagePath;
            set {
                // Ordinal comparison means an identical path raises no notification, but a
                // difference only in letter case still counts as a change.
                if (string.Equals(_imagePath, value, StringComparison.Ordinal)) return;
                _imagePath = value;
                NotifyOfPropertyChange(() => ImagePath);
            }
        }

        /// <summary>
        /// Nullable, but the constructor takes a non-null type, so it is set for every node built
        /// through it.
        /// </summary>
        public AssetResourceType? FileType { get; }

        private string _displayName;

        public string DisplayName {
            get => _displayName;
            set {
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public Guid? DirectoryId { get; }
    }


    /// <summary>
    /// 文件节点
    /// </summary>
    public class AssetFileResourceNode : AssetResourceNode {
        private readonly CosAccessor cosAccessor;

        public AssetFileResourceNode(CosAccessor cosAccessor, string fileUrl, int fileSize, Guid resourceId, Guid directoryId, string name, AssetResourceType fileType, string thumbAddress)
            : base(directoryId, name, fileType) {
            FileSize = fileSize;
            this.cosAccessor = cosAccessor;
            FileUrl = fileUrl;
            ResourceId = resourceId;
            ThumbUrl = thumbAddress;
            // Must run after the assignments above, because GetImagePath reads FileUrl, ThumbUrl
            // and cosAccessor and would see them unset if called earlier. It overwrites the icon
            // that the base constructor chose.
            ImagePath = GetImagePath();
        }

        public Guid ResourceId { get; }

        public int? FileSize { get; }

        public string FileUrl { get; }

        public string ThumbUrl { get; }

        private string GetImagePath() {
            switch (FileType ?? 0) {
                case AssetResourceType.Office: {
                        // The extension comparison ignores case, so ".PPTX" or ".DOC" gets its
                        // icon too; a FileUrl with no extension yields an empty extension and
                        // gets the generic icon.
                        var extension = Path.GetExtension(FileUrl);
                        if (new[] { ".ppt", ".pptx" }.Contains(extension, StringComparer.OrdinalIgnoreCase)) {
                            return "pack://application:,,,/Resources/ObvoDex/ppt.png";
                        } else if (new[] { ".doc", ".docx" }.Contains(extension, StringComparer.OrdinalIgnoreCase)) {
                            return "pack://application:,,,/Resources/ObvoDex/word.png";
                        }
                        return "pack://application:,,,/Resources/valnotec.ico";
                    }
                case AssetResourceType.Image: {
                        // For images, the picture itself serves as the icon, using the URL that
                        // cosAccessor returns for FileUrl.
                        return cosAccessor.CorrectAbsoluteUrl(FileUrl);
                    }
                case AssetResourceType.Video: {
                        // Only a null thumbnail falls back to the generic video icon; an empty
                        // string is returned as it is.
                        return ThumbUrl ?? "pack://application:,,,/Resources/ObvoDex/video.png";
                    }
                case AssetResourceType.Dicom: {
                        return "pack://application:,,,/Resources/ObvoDex/dicom.png";
                    }
                case AssetResourceType.Upload: {
                        return "pack://application:,,,/Resources/ObvoDex/add.png";
                    }
                // Types without a case here, including any unnamed enum value, get the folder
                // icon.
                default: {
                        return "pack://application:,,,/Resources/ObvoDex/folder.png";
                    }
            }
        }
    }
}
