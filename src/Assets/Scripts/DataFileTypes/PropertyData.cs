/*
 * Serializable property record. DownloadManager uses vp_hash as the cache folder name and
 * brandImage as a path under the tour URL.
 */
namespace Assets.Scripts.DataFileTypes
{
	[System.Serializable]
	public class PropertyData
	{
		public string vp_id;
		public string vp_hash;
		public string vp_address_id;
		public string vp_add;
		public string startingViewPoint;
		public string brandImage;
		public string pedestalImage;
		public string waterMarkImage;
		public string appLaunchImage;
		public string floorPlanImage;
	}
}
