/*
 * Tile categories; the title converter maps each member to a localized resource key.
 */
namespace MiteVel.Common.Controls
{
    public enum SonyStockTypeEnum
    { 
        Messages,
        SystemSettings,
        Security,
        Performance
    }
}
