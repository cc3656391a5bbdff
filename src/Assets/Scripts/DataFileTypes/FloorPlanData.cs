/*
 * Serializable floor plan record. DownloadManager uses fpl_id as the image file name and walks
 * viewpoints to queue downloads.
 */
using System.Collections.Generic;

namespace Assets.Scripts.DataFileTypes
{
	[System.Serializable]
	public class FloorPlanData
	{
		public string idx;
		public string fpl_title;
		public string fpl_id;
		public int fpl_prop_id;
		public int sort;
		public List<ViewPointData> viewpoints;
		public float fpl_img_sw;
		public float fpl_img_sh;
		public float fpl_img_w;
		public float fpl_img_h;
	}
}
