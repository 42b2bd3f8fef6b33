/*
 * Creates the view model that edits or plays a stored material, choosing its class from the
 * material's type. The instance is resolved from the Autofac lifetime scope given at construction;
 * the material is then assigned to it and, when one is given, a mosaic is applied.
 */
using Autofac;
using VALNOTEC.Client.Views;
using VALNOTEC.Core.Models;

namespace VALNOTEC.Client
{
    public class MaterialFactory
    {
        private readonly ILifetimeScope lifetimeScope;

        public MaterialFactory(ILifetimeScope lifetimeScope)
        {
            this.lifetimeScope = lifetimeScope;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null material and NotImplementedException for a type
        /// with no case.
        /// </summary>
        public MaterialViewModel CreateMaterialViewModel(MaterialDto material, MosaicMaterial mosaic = null)
        {
            if (material is null)
            {
                throw new System.ArgumentNullException(nameof(material));
            }
            MaterialViewModel viewModel;
            // Several types share one view model: Word, PPT and Excel all open in
            // OfficeMaterialViewModel, and the text, video and DICOM families are grouped the same
            // way.
            switch (material.Type)
            {
                case MaterialType.HikRealplay:
                    viewModel = this.lifetimeScope.Resolve<HikRealplayMaterialViewModel>();
                    break;
                case MaterialType.HikPlayback:
                    viewModel = this.lifetimeScope.Resolve<HikPlaybackMaterialViewModel>();
                    break;
                case MaterialType.LocalVideo:
                case MaterialType.离线回放:
                case MaterialType.VideoBack:
                    viewModel = this.lifetimeScope.Resolve<LocalPlaybackMaterialViewModel>();
                    break;
                case MaterialType.Text:
                case MaterialType.TextMaterial:
                    viewModel = this.lifetimeScope.Resolve<TextMaterialViewModel>();
                    break;
                case MaterialType.Image:
                    viewModel = this.lifetimeScope.Resolve<ImageMaterialViewModel>();
                    break;
                case MaterialType.PACS:
                case MaterialType.DICOM:
                    viewModel = this.lifetimeScope.Resolve<DicomMaterialViewModel>();
                    break;
                case MaterialType.StreamMedia:
                case MaterialType.视频:
                case MaterialType.音乐:
                case MaterialType.Disease:
                    viewModel = this.lifetimeScope.Resolve<VideoMaterialViewModel>();
                    break;
                case MaterialType.Office:
                case MaterialType.Word:
                case MaterialType.PPT:
                case MaterialType.Excel:
                    viewModel = this.lifetimeScope.Resolve<OfficeMaterialViewModel>();
                    break;
                default:
                    throw new System.NotImplementedException($"无法识别的素材类型：{material.Type}");
            }
            // Assigned after resolving, so the view model's constructor runs before it has the
            // material; ImageMaterialViewModel's own placeholder material is replaced here.
            viewModel.Material = material;
            // Without a mosaic, SetMosicMaterial is not called at all.
            if (mosaic != null) { viewModel.SetMosicMaterial(mosaic); }
            return viewModel;
        }
    }
}
