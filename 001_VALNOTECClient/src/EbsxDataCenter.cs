using System.IO;


namespace VALNOTEC.Client
{
	/// <summary>
	/// 数据中心
	/// </summary>
	public class EbsxDataCenter
	{
		public EbsxDataCenter(string valnotecPath)
		{
			ValnotecFile = valnotecPath;
			// Materials sit beside the archive in a folder named after it without extension. For
			// C:\W\A\A.ext, the folder is C:\W\A\A, which is the folder CreateEbsx makes.
			MaterialsFolder = Path.Combine(Path.GetDirectoryName(valnotecPath), Path.GetFileNameWithoutExtension(valnotecPath));
			Worker = new EbsxWorker(valnotecPath);
		}

		/// <summary>
		/// 存档文件
		/// </summary>
		public string ValnotecFile { get; }

		/// <summary>
		/// 病例文件夹下的 material子文件夹
		/// </summary>
		public string MaterialsFolder { get; }

		/// <summary>
		/// 存档工具
		/// </summary>
		public EbsxWorker Worker { get; }
	}
}
