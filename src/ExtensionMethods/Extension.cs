/*
 * Returns the index of the lowest layer set in a LayerMask, or -1 if none is set.
 */
namespace ExtensionMethods
{
	public static class Extension
	{
		public static int GetGameObjectLayer(this UnityEngine.LayerMask mask)
		{
			for (int i = 0; i < 32; i++)
			{
				if ((1 << i & mask.value) != 0)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
