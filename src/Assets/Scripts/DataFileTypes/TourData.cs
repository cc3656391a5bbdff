/*
 * Serializable root of a tour: property, floor plans, options and flags. overwriteFiles forces
 * cached viewpoint images to download again.
 */
using System.Collections.Generic;

namespace Assets.Scripts.DataFileTypes
{
	[System.Serializable]
	public class TourData
	{
		public PropertyData property;
		public List<FloorPlanData> floorplans;
		public OptionData options;
		public bool overwriteFiles;
		public bool ignoreFloorPlan;
		public bool sendUpdates;
		public string referer = string.Empty;
	}
}
