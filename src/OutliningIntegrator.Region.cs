/*
 * Represents one "#region" outlining block found in the editor: its header text, its tracking
 * span, the editor's collapsible object, and the region that encloses it.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Outlining;

namespace SyvoRix.VELSAZA.CodeMap
{
   partial class OutliningIntegrator
   {
      internal class Region
      {
         public string Name { get; set; }
         public ITrackingSpan Extent { get; set; }
         public ICollapsible Collapsible { get; set; }
         /// <summary>
         /// Starts as null; GetAllRegions sets it after construction, and it stays null for
         /// top-level regions.
         /// </summary>
         public Region ParentRegion { get; set; }

         public Region(string name, ITrackingSpan extent, ICollapsible collapsible)
         {
            Name = name;
            Extent = extent;
            Collapsible = collapsible;
            ParentRegion = null;
         }
      }
   }
}
