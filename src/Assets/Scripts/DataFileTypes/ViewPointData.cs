/*
 * Serializable viewpoint record with its hotspots. fpv_id names its image folder, and fpv_mode
 * "left" or "right" makes both eyes load one image.
 */
using System.Collections.Generic;

namespace Assets.Scripts.DataFileTypes
{
	[System.Serializable]
	public class ViewPointData
	{
		public int idx;
		public int fpv_id;
		public int fpv_prop_id;
		public string fpv_floorplan_id;
		public string fpv_title;
		public string fpv_text;
		public float fpv_x;
		public float fpv_y;
		public float fpv_o;
		public List<HotSpotData> hotspots;
		public string fpv_mode = "stereo";
		public float fpv_o_y;
		public bool flipX;
	}
}
