/*
 * Serializable hotspot record. DownloadManager keys icon download status by vh_id and builds the
 * icon file names from vh_icon.
 */
namespace Assets.Scripts.DataFileTypes
{
	[System.Serializable]
	public class HotSpotData
	{
		public int idx;
		public string vh_id;
		public string vh_prop_id;
		public string vh_floorplan_id;
		public int vh_viewpoint_id;
		public float vh_x;
		public float vh_y;
		public float fpv_o;
		public int vh_icon;
		public string vh_action;
		public string vh_data;
	}
}
