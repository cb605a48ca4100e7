/*
 * Keeps three region names as static string fields, each value matching its field name, readable
 * without creating an instance.
 */
using System.Windows;

namespace TalteLio.Infrastructure
{
  public class RegionNames
  {
    #region RegionNames()
    /// <summary>
    /// Sets nothing, since every member of the class is static.
    /// </summary>
    public RegionNames()
    {
    }
    #endregion

    #region RibbonRegion
    public static string RibbonRegion = "RibbonRegion";
    #endregion

    #region MainRegion
    public static string MainRegion = "MainRegion";
    #endregion

    #region StatusBarRegion
    public static string StatusBarRegion = "StatusBarRegion";
    #endregion
  }
}
