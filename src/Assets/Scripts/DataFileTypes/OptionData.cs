/*
 * Serializable tour display and cache settings, mostly sizes, positions and GUI values.
 * DownloadManager reads cacheStorageTime, the number of whole days a cached tour folder may go
 * untouched before it is deleted.
 */
namespace Assets.Scripts.DataFileTypes
{
	[System.Serializable]
	public class OptionData
	{
		public float lengthOfSide;
		public float featureSize;
		public float featureDistance;
		public float floorSize;
		public float floorIconSize;
		public float pedestalHeight;
		public float pedestalScale;
		public string waterMarkPosition;
		public string floorPlanPosition;
		public string appLaunchPosition;
		public string appLaunchData;
		public float guiScale;
		public float guiBorderHeight;
		public float guiBorderWidth;
		public float highPitch;
		public float lowPitch;
		public int cacheStorageTime;
	}
}
