using System.Resources;
using System.Windows.Forms;

namespace BRALATIAConfig
{
	/// <summary>
	/// Reads the image lists of the configuration tool from its resources.
	/// </summary>
	public class BralatiaResourceManager
	{
		private static ResourceManager _resources = new ResourceManager(typeof(BralatiaResourceManager));

		/// <summary>
		/// Returns the ImageList stored under the given name.
		/// </summary>
		public static ImageList GetImageList(string name)
		{
			ImageList imageList = new ImageList();
			imageList.ImageStream = (ImageListStreamer)_resources.GetObject(name);
			return imageList;
		}
	}
}
