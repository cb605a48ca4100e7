/*
 * Lets a Prism region target an Actipro Ribbon. Views added to the region are appended to the
 * ribbon's Tabs, and removed views are taken out of Tabs. The bootstrapper registers this adapter
 * for the Ribbon type. The region it creates is a SingleActiveRegion, so only one of its views is
 * active at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Microsoft.Practices.Prism.Regions;

namespace TalteLio.Utility
{
    public class RibbonRegionAdapter : RegionAdapterBase<ActiproSoftware.Windows.Controls.Ribbon.Ribbon>
    {
        public RibbonRegionAdapter(IRegionBehaviorFactory behaviorFactory)
            : base(behaviorFactory)
        {
        }

        /// <summary>
        /// Keeps Tabs in step only on Add and Remove; Replace, Move and Reset changes to the
        /// region's views are not mirrored.
        /// </summary>
        protected override void Adapt(IRegion region, ActiproSoftware.Windows.Controls.Ribbon.Ribbon regionTarget)
        {
            region.Views.CollectionChanged += (sender, e) =>
                                               {
                                                   switch (e.Action)
                                                   {
                                                       case NotifyCollectionChangedAction.Add:
                                                           foreach (FrameworkElement element in e.NewItems)
                                                           {
                                                               // Each view placed in this region must be a Tab, or
                                                               // this cast throws InvalidCastException.
                                                               regionTarget.Tabs.Add((Tab)element);
                                                           }
                                                           break;
                                                       case NotifyCollectionChangedAction.Remove:
                                                           foreach (UIElement element in e.OldItems)
                                                           {
                                                               // The Contains check makes removing a view that is
                                                               // not among the tabs do nothing.
                                                               if (regionTarget.Tabs.Contains<UIElement>(element))
                                                               {
                                                                   regionTarget.Tabs.Remove((Tab)element);
                                                               }
                                                           }
                                                           break;
                                                   }
                                               };
        }

        protected override IRegion CreateRegion()
        {
            // In a SingleActiveRegion, activating one view deactivates the view that was active
            // before it.
            return new SingleActiveRegion();
        }

    }
}
