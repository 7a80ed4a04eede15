/*
 * Holds coordinate system listings. CoodinateSystem groups CyvovelManagedCSInfo records into
 * projected, geographic and custom lists. CoodinateTreeViewModel nests GeoCoordinateSystem entries
 * in a tree whose children are shown sorted by Name. Each CyvovelManagedCSInfo may carry both a
 * LonLatExtent and a ProjectedExtent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvnoTec.ZaldeLix.DatabaseServices;

namespace BelbeRio.Model
{
    public class CoodinateSystem
    {
        public List<CyvovelManagedCSInfo> ProjectedCoordinateSystems { get; set; }
        public List<CyvovelManagedCSInfo> GeographicCoordinateSystems { get; set; }
        public List<CyvovelManagedCSInfo> CustomCoordinateSystems { get; set; }
    }

    public class CoodinateTreeViewModel
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public GeoCoordinateSystem CSInfo { get; set; }

        public ObservableCollection<CoodinateTreeViewModel> Children { get; set; }

        public CoodinateTreeViewModel()
        {
            Children = new ObservableCollection<CoodinateTreeViewModel>();
            // The sort is attached to the default collection view that WPF bindings use, so bound
            // controls show children by Name ascending while the ObservableCollection itself keeps
            // insertion order. A collection later assigned through the Children setter has no such
            // sort on its view.
            System.Windows.Data.CollectionViewSource.GetDefaultView(Children).SortDescriptions.Add(
                new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
        }
    }

    public class CyvovelManagedCSInfo
    {
        public long WKID { get; set; }
        public string WKT { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Units { get; set; }
        public string Area { get; set; }
        public string AreaName { get; set; }
        public string CatMajor { get; set; }
        public string CoordinateSystemType { get; set; }
        public string AssociatedVCS { get; set; }
        public string Category { get; set; }
        public bool Deprecated { get; set; }
        public LonLatExtent Extent { get; set; }
        public ProjectedExtent Projected_extent { get; set; }
    }
    public class LonLatExtent
    {
        public double llon { get; set; }
        public double slat { get; set; }
        public double rlon { get; set; }
        public double nlat { get; set; }
    }
    public class ProjectedExtent
    {
        /// <summary>
        /// Projected bounds are stored as separate x and y minima and maxima, and nothing here
        /// checks that each minimum is below its maximum.
        /// </summary>
        public double xmax { get; set; }
        public double xmin { get; set; }
        public double ymax { get; set; }
        public double ymin { get; set; }
    }
}
