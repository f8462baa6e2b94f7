/*
 * Observable holder of an image file path. Clone copies the file to a fresh temporary PNG, so the
 * clone does not share a file with its source.
 */
using Bobasoft;
using PD.Core.PDSettings;
using System.IO;

namespace ProcessDocumentor.Metro.Models
{
	public class ImageModel : ObservableObject
	{
		private string _path;
		public string Path
		{
			get { return _path; }
			set { SetProperty(ref _path, value, "Path"); }
		}

		public new ImageModel Clone()
		{
			var im = (ImageModel)base.MemberwiseClone();
			// A null or empty path is copied as it is, without touching the disk.
			if (!string.IsNullOrEmpty(_path))
			{
				var tmpImage = IoC.Resolve<ISettingsManager>().Get<AppSettings.General>().GenerateTempFileName("", "png");
				File.Copy(_path, tmpImage);
				im._path = tmpImage;
			}
			return im;
		}
	}
}
