/*
 * Holds an item count and an integer rectangle, given as offset, width and height, with no
 * behaviour.
 */
using Microsoft.DirectX;

namespace BribeBex.StellarLanes.SharedDLL
{
	#region InventoryItems class

	public class InventoryItems
	{
		#region Member variables
		public int m_nNumItems;
		public int m_nXOffset;
		public int m_nYOffset;
		public int m_nWidth;
		public int m_nHeight;
		#endregion
	}

	#endregion
}
