/*
 * Empty data type for the map panel; it adds nothing to UIPanelData and only gives that panel its
 * own data class.
 */
using QFramework;

namespace BRAMENEX
{
    public class MapPanelData : UIPanelData
    {
        public MapPanelData() : base()
        {
        }
    }
}
