/*
 * Builds a packed local copy of one remote patient case. PullAsync fetches the case detail over
 * HTTP and downloads the files of its disease materials through CosAccessor into a subfolder named
 * after the case. Beside that subfolder it writes a password-protected courseware file holding a
 * packed CoursewareInfo, the case summary, materials and thumbtacks, and returns that file's path.
 * The case folder is named by the case Id under a fixed folder in the system temp path. A
 * non-success status code yields an empty string.
 */
using Autofac;
using AutoMapper;
using VALNOTEC.Core.Models;
using VALNOTEC.Core.Models.Dto;
using VALNOTEC.Client.Models;
using VALNOTEC.Widgets;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Linq;

namespace VALNOTEC.Client
{
    public class RemotePackedPatientcaseWorker
    {
        public const string valnotec_file_extension = ".ebsx";
        private const string valnotec_file_pwd = "<valnotec-file-password>";
        private readonly ILifetimeScope lifetimeScope;
        private readonly IMapper mapper;
        private readonly CosAccessor cosAccessor;
        private readonly HttpAccessor httpAccessor;
        private readonly Guid patientCaseId;

        public RemotePackedPatientcaseWorker(ILifetimeScope lifetimeScope, Guid patientCaseId)
        {
            this.patientCaseId = patientCaseId;
            this.lifetimeScope = lifetimeScope;
            // HttpAccessor, IMapper and CosAccessor are resolved from the scope once, here.
            this.httpAccessor = this.lifetimeScope.Resolve<HttpAccessor>();
            this.mapper = this.lifetimeScope.Resolve<IMapper>();
            this.cosAccessor = this.lifetimeScope.Resolve<CosAccessor>();
        }


        public async Task<string> PullAsync()
        {

            //拉取病例信息和素材信息
            var data = await this.httpAccessor.GetPatientcaseDetailAsync(this.patientCaseId);
            if (data.StatusCode == ConstValue.SuccessCode)
            {
                var patientcaseDetail = data.Data;

                // For case Id X and case name N, materials go to the X/N folder and the courseware
                // file becomes X/N.ebsx, both under the fixed temp folder.
                string folder = Path.Combine(valnotec_folder, patientcaseDetail.Id.ToString());

                string material_folder = CombineInFolder(folder, patientcaseDetail.CaseName);
                Directory.CreateDirectory(material_folder);
                // patientcaseDetail is already used above, so this null check does not protect
                // folder.
                if (patientcaseDetail != null && patientcaseDetail.Materials != null)
                {
                    var fileMaterials = patientcaseDetail.Materials.Where(needDownloadMaterialFiles)
                        .OfType<FileMaterial>();//没有监控素材名称路径这些
                    // Files download one after another; each await finishes before the next
                    // material starts.
                    foreach (var material in fileMaterials)
                    {
                        await DownloadMaterialFileAsync(material_folder, material);
                    }
                }

                return DownloadEbsx(folder, patientcaseDetail);
            }

            return "";
        }

        /// <summary>
        /// Selects Disease materials; OfType then keeps only FileMaterial instances, so only those
        /// have files downloaded.
        /// </summary>
        Func<MaterialDto, bool> needDownloadMaterialFiles = material => material.Type == MaterialType.Disease;

        private string DownloadEbsx(string folder, PatientcaseDetailDto patientcaseDetail)
        {
            string valnotecFilePath = CombineInFolder(folder, $"{patientcaseDetail.CaseName}{valnotec_file_extension}");

            // LiteDB creates the file when it is absent; in an existing file, the four collections
            // written below are replaced.
            using (var valnotecDb = new LiteDatabase($"Filename={valnotecFilePath}; Password={valnotec_file_pwd}"))
            {
                var info = new CoursewareInfo() { Version = 2, IsPacked = true };
                // 写入课件基础数据
                this.ResetSingle(valnotecDb, info);

                var summaryPcase = mapper.Map<PatientcaseDto>(patientcaseDetail);
                // 写入病例基础数据
                this.ResetSingle(valnotecDb, summaryPcase);

                // 写入素材数据
                this.ResetMany(valnotecDb, patientcaseDetail.Materials);

                // 写入图钉数据
                this.ResetMany(valnotecDb, patientcaseDetail.ThumbTacks);

                return valnotecFilePath;
            }
        }

        private async Task DownloadMaterialFileAsync(string folder, FileMaterial material)
        {
            if (material.Urls.HaveItems())
            {
                foreach (var item in material.Urls)
                {
                    //此为相对路径
                    var name = Path.GetFileName(item);
                    var local_file_name = Path.Combine(folder, name);

                    // Files already in the folder are not fetched again, so a repeated pull
                    // downloads only what is missing. Two URLs ending in the same file name share
                    // one local file.
                    if (!File.Exists(local_file_name))
                    {
                        await this.cosAccessor.DownloadObjectAsync(item, folder, name);
                    }
                }
            }
        }


        /// <summary>
        /// Rejects names that escape folder. With folder C:\t\x, name A gives C:\t\x\A, while ..\y
        /// resolves to C:\t\y and throws. The trailing separator on basePath stops a sibling such
        /// as C:\t\xy from passing the prefix test; the comparison ignores case.
        /// </summary>
        private static string CombineInFolder(string folder, string name)
        {
            var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(folder, name));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"The case name '{name}' does not resolve to a location inside the case folder.");
            }
            return fullPath;
        }

        /// <summary>
        /// Same clear-then-insert as EbsxWorker.ResetSingle, but on a database the caller has
        /// already opened and without locking.
        /// </summary>
        internal void ResetSingle<T>(ILiteDatabase db, T data)
        {
            var collection = db.GetCollection<T>();
            collection.DeleteAll();
            collection.Insert(data);
        }

        internal void ResetMany<T>(ILiteDatabase db, IEnumerable<T> datas)
        {
            var collection = db.GetCollection<T>();
            collection.DeleteAll();
            if (datas.HaveItems())
            {
                collection.InsertBulk(datas);
            }
        }

        static readonly string valnotec_folder = Path.Combine(Path.GetTempPath(), "已生成病例");

    }
}
