using System.Drawing;
using Canvas2D.Object;

namespace Canvas2D
{
  /// <summary>
  /// The object helpers. The general ones are in Support/Utilities.cs.
  /// </summary>
  internal static partial class Utilities
  {
    /// <summary>
    /// Moves control point ixCP of a callout to loc, as VCallout does.
    /// </summary>
    internal static void CPOperation_SetCPLoc(VCallout obj, ref int ixCP, PointF loc) { obj.SetCalloutCPLoc(ref ixCP, loc); }

    /// <summary>
    /// Stores where the callout's apex sits in rect and rebuilds its handle paths.
    /// </summary>
    internal static void SetHandleRegionAsGraphicsPath(VCallout obj, RectangleF rect) { obj.SetCalloutHandles(rect); }
  }
}
