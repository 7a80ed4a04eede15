/*
 * Groups the custom services of one map layer type under a named, expandable node, and marks the
 * last service in Services as IsLastOne whenever that collection changes.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using EvnoTec.ZaldeLix.DatabaseServices;
using ZwGeoManaged;
using System.ComponentModel.DataAnnotations;

namespace BelbeRio.Model
{
    public class GISMapTypeInfo : BaseMapLinkModel
    {
        public ObservableCollection<GISMapCustomServiceInfo> Services { get; set; } = new ObservableCollection<GISMapCustomServiceInfo>();

        public MapLayerType Type { get; set; }

        public string Name { get; set; } = "";

        private bool _isExpanded = false;
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                // Setting the same value again returns early, so no change is raised.
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }
        public GISMapTypeInfo()
        {
            // Unlike the Layers handler in GISMapCustomServiceInfo, this one has no skip flag, so
            // every add re-marks every service.
            Services.CollectionChanged += (obj, sender) =>
            {
                for (int i = 0; i < Services.Count; i++)
                {
                    if (i == Services.Count - 1)
                        Services[i].IsLastOne = true;
                    else
                        Services[i].IsLastOne = false;
                }
            };
        }
    }
}
