/*
 * Backs a dialog for creating or editing a custom map-service connection of type WMS, WMTS or XYZ.
 * The constructor reads the stored custom services into AllServices. It then fills the fields
 * either from an existing entry or with defaults and a free generated name, and runs
 * LinkTypeSelectionChanged_Excuse on the first link type so that ServiceType and the version list
 * match it. OkCommand runs ValidUrl on a worker thread: on success it sends "closeOk" to the
 * window, otherwise it shows the returned message. GetCustomServiceInfo packs the current fields
 * into a new info object for the caller.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using BelbeRio.Model;
using BelbeRio.Utility;
using BelbeRio.View;
using BelbeRio.Properties;
using ZwGeoManaged;
using EvnoTec.ZaldeLix.DatabaseServices;
using System.Collections.ObjectModel;
using EvnoTec.ZaldeLix.Geometry;
using System.Windows.Documents;

namespace BelbeRio.ViewModel
{
    public class CreateConnectionWindowVM : BaseViewModel
    {
        /// <summary>
        /// ServiceType is a plain string ("WMS", "WMTS", "XYZ" or this starting value), and
        /// ValidUrl compares it to decide whether to verify the URL remotely.
        /// </summary>
        private string _serviceType = "Unknown";
        private string _serviceName = "";
        private string _serviceURL = "";
        private string _serviceVersion = BelbeRioRes.IDS_CUSTOMSERVICES_DEFAULT_VERSION;
        private string _userName = "";
        private string _password = "";
        private bool _isXYZLink = false;
        /// <summary>
        /// Zoom-level bounds; the setters of MaxLevel and MinLevel keep 0 &lt;= MinLevel &lt;
        /// MaxLevel &lt;= 29.
        /// </summary>
        private int _maxLevel = 18;
        private int _minLevel = 0;
        private bool _isReverseYAxis = false;
        public ObservableCollection<LinkType> LinkTypeList { get; set; } = new ObservableCollection<LinkType>();
        public LinkType _linkTypeSelected;
        /// <summary>
        /// IsCreate is true only when the constructor received no existing info; ValidUrl uses it
        /// with _originalServiceName to decide how many same-named entries are allowed.
        /// </summary>
        private bool IsCreate;
        private string _originalServiceName = "";

        /// <summary>
        /// Snapshot of the stored custom services, read once in the constructor and used only for
        /// name checks, so it does not change while the dialog is open.
        /// </summary>
        List<GISMapCustomServiceInfo> AllServices = new List<GISMapCustomServiceInfo>();
        private bool isLoading = false;

        public string WindowTitle { get;  }

        public bool IsLoading { 
            get { return isLoading; }
            set { isLoading = value; RaisePropertyChanged(nameof(IsLoading)); }
        }

        public string ServiceType
        {
            get { return _serviceType; }
            set { _serviceType = value; RaisePropertyChanged(nameof(ServiceType)); }
        }

        public bool IsXYZLink
        {
            get { return _isXYZLink; }
            set { _isXYZLink = value; RaisePropertyChanged(nameof(IsXYZLink)); }
        }

        
        public string ServiceName
        {
            get { return _serviceName; }
            set { _serviceName = value; RaisePropertyChanged(nameof(ServiceName)); }
        }
        public string ServiceURL
        {
            get { return _serviceURL; }
            set { _serviceURL = value; RaisePropertyChanged(nameof(ServiceURL)); }
        }
        public string ServiceVersion
        {
            get { return _serviceVersion; }
            set { _serviceVersion = value; RaisePropertyChanged(nameof(ServiceVersion)); }
        }
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; RaisePropertyChanged(nameof(UserName)); }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged(nameof(Password)); }
        }
        public ObservableCollection<string> ServicesVersionTypeList { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// A rejected value is dropped without raising PropertyChanged. Example: with MinLevel 5,
        /// setting 5 is ignored because it must be greater, while 6 is kept.
        /// </summary>
        public int MaxLevel {
            get { return _maxLevel; }
            set {
                if (value > MinLevel && value >= 0 && value <= 29) {
                    _maxLevel = value;
                    RaisePropertyChanged(nameof(MaxLevel));
                };
            }
        }

        /// <summary>
        /// Mirror of MaxLevel: with MaxLevel 18, a value of 17 is accepted, while 18 or 30 is
        /// ignored.
        /// </summary>
        public int MinLevel {
            get { return _minLevel; }
            set {
                if (value < MaxLevel && value >= 0 && value <= 29) {
                    _minLevel = value;
                    RaisePropertyChanged(nameof(MinLevel));
                };
            }
        }

        public LinkType LinkTypeSelected {
            get { return _linkTypeSelected; }
            set {
                _linkTypeSelected = value;
                RaisePropertyChanged(nameof(LinkTypeSelected));
            }
        }

        public bool IsReverseYAxis
        {
            get { return _isReverseYAxis; }
            set { _isReverseYAxis = value; RaisePropertyChanged(nameof(IsReverseYAxis)); }
        }

        public RelayCommand ServicesTypeChangedCommand { get; }

        public RelayCommand OkCommand { get; }
        public class LinkType 
        {
            public MapLayerType ServiceType { get; set; }

            public string TypeName { get; set; } = "";

        }

        public BaseCommand LinkTypeSelectionChangedCommand
        {
            get
            {
                return new BaseCommand(new Action<object>(LinkTypeSelectionChanged_Excuse));
            }
        }
        
        /// <summary>
        /// Takes the chosen LinkType and ignores null. It rebuilds ServicesVersionTypeList for the
        /// type and selects its first entry, which overwrites ServiceVersion. For XYZ the list
        /// stays empty and ServiceVersion keeps its previous value.
        /// </summary>
        public void LinkTypeSelectionChanged_Excuse(object sender)
        {
            LinkType GISMaplayerType = (LinkType)sender;
            if (GISMaplayerType == null)
            {
                return;
            }
            LinkTypeSelected = GISMaplayerType;
            ServicesVersionTypeList.Clear();

            if (GISMaplayerType.ServiceType == MapLayerType.WMTS)
            {
                ServiceType = "WMTS";
                IsXYZLink = false;
                ServicesVersionTypeList.Add(BelbeRioRes.IDS_CUSTOMSERVICES_DEFAULT_VERSION);
                ServicesVersionTypeList.Add("1.0.0");
                ServiceVersion = ServicesVersionTypeList[0];
            }
            else if (GISMaplayerType.ServiceType == MapLayerType.WMS)
            {
                ServiceType = "WMS";
                IsXYZLink = false;
                ServicesVersionTypeList.Add(BelbeRioRes.IDS_CUSTOMSERVICES_DEFAULT_VERSION);
                ServicesVersionTypeList.Add("1.0.0");
                ServicesVersionTypeList.Add("1.1.0");
                ServicesVersionTypeList.Add("1.1.1");
                ServicesVersionTypeList.Add("1.3.0");
                ServiceVersion = ServicesVersionTypeList[0];
            }
            else if (GISMaplayerType.ServiceType == MapLayerType.XYZ)
            {
                ServiceType = "XYZ";
                IsXYZLink = true;
            }
        }

        //init
        public CreateConnectionWindowVM(GISMapCustomServiceInfo info = null, MapLayerType type = MapLayerType.Unknown)
            : base(new CreateConnectionWindow())
        {
            // The existing service names feed both the generated default name below and the
            // duplicate-name check in ValidUrl.
            List<MapCustomServiceInfoManaged> lst = new List<MapCustomServiceInfoManaged>();
            ZwMapServiceIOManaged.ReadCustomServices(ref lst);
            AllServices = GISMapCustomServiceInfo.FromManaged(lst);

            LinkTypeList.Clear();
            IsXYZLink = false;
            IsCreate = false;
            if (info != null)
            {
                WindowTitle = BelbeRioRes.IDS_CUSTOMSERVICES_EDIT_TITLE_LOCALNAME;
                ServiceName = info.ServiceName;
                _originalServiceName = info.ServiceName;
                // When editing, LinkTypeList holds only the stored type.
                LinkTypeSelected = new LinkType { TypeName = info.Type.Convert2String(), ServiceType = info.Type };
                LinkTypeList.Add(LinkTypeSelected);
                ServiceURL = info.ServiceUrl;
                ServiceVersion = info.ServiceVersion;
                // Order matters here. MaxLevel is checked against the still-default MinLevel of 0,
                // so any stored value from 1 to 29 is taken before MinLevel is checked against it.
                // For example, stored 20/19 ends as 20/19, whereas setting MinLevel first would
                // reject 19 against the default MaxLevel of 18.
                MaxLevel = info.MaxLevel;
                MinLevel = info.MinLevel;
                IsReverseYAxis = info.IsReverseYAxis;
                // The ServiceType string is derived from the stored type; any other type leaves it
                // empty, so ValidUrl skips the remote check.
                var st = "";
                if (info.Type == MapLayerType.WMS)
                {
                    st = "WMS";
                }
                else if (info.Type == MapLayerType.WMTS)
                {
                    st = "WMTS";
                }
                else if (info.Type == MapLayerType.XYZ)
                {
                    st = "XYZ";
                    IsXYZLink = true;
                }
                
                ServiceType = st;
                UserName = info.UserName;
                Password = info.UserPassword;
            }
            else
            {
                IsCreate = true;
                WindowTitle = BelbeRioRes.IDS_CUSTOMSERVICES_NEW_TITLE_LOCALNAME;
                var sType = "WMS";
                var mype = MapLayerType.WMS;
                // With no requested type all three types are offered with WMS first, so the
                // closing call to LinkTypeSelectionChanged_Excuse selects WMS.
                if (type == MapLayerType.Unknown)
                {
                    LinkTypeList.Add(new LinkType {
                        TypeName = MapLayerType.WMS.Convert2String(), ServiceType = MapLayerType.WMS
                    });
                    LinkTypeList.Add(new LinkType
                    {
                        TypeName = MapLayerType.WMTS.Convert2String(),
                        ServiceType = MapLayerType.WMTS
                    });
                    LinkTypeList.Add(new LinkType
                    {
                        TypeName = MapLayerType.XYZ.Convert2String(),
                        ServiceType = MapLayerType.XYZ
                    });
                }
                else
                {
                    // A requested type gives a single-entry list. ServiceType is set to "WMS"
                    // here, but the closing selection call overwrites it when the type is WMS,
                    // WMTS or XYZ.
                    mype = type;
                    if (type == MapLayerType.XYZ)
                    {
                        IsXYZLink = true;
                    }
                    LinkTypeSelected = new LinkType { TypeName = type.Convert2String(), ServiceType = mype };
                    LinkTypeList.Add(LinkTypeSelected);
                    ServiceType = sType;

                }

                // Picks the first unused name formed from the resource prefix plus a counter from
                // 1 to 999; for example, if prefix1 and prefix2 exist, prefix3 is chosen. If all
                // 999 are taken, ServiceName stays empty, and ValidUrl then rejects it for its
                // length.
                for (int i = 1; i < 1000; i++)
                {
                    string customName = BelbeRioRes.IDS_MAPCATALOGUE_CUSTOM_NAME_LOCALNAME + i;
                    if(!AllServices.Any(x => x.ServiceName == customName))
                    {
                        ServiceName = customName;
                        break;
                    }
                }
            }
            OkCommand = new RelayCommand(okClicked, false);
            if (LinkTypeList?.Count > 0)
            {
                // Runs the selection handler on the first entry so that ServiceType and the
                // version list match it. For WMS and WMTS that handler resets ServiceVersion to
                // the list's first entry, so when editing, the stored version is restored right
                // after.
                LinkTypeSelectionChanged_Excuse(LinkTypeList[0]);
                if (info != null)
                {
                    ServiceVersion = info.ServiceVersion;
                }
            }
        }

        private static IList<IServicesType> servicesTypeList
        = new List<IServicesType> { ServicesTypeEnum.WMTS, ServicesTypeEnum.WMS };

        /// <summary>
        /// Only checks that the text parses as an absolute URI; reachability is not tested here.
        /// </summary>
        public bool IsUrlValid(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out _))
                return false;
            return true;
        }


        /// <summary>
        /// Declared async void so it can serve as the RelayCommand action. IsLoading is true while
        /// validation runs off the UI thread. The lambda fills message before the await resumes, so
        /// message is read only after the task finishes.
        /// </summary>
        private async void okClicked()
        {
            IsLoading = true;
            string message = "";
            var result = await Task.Run(() =>
            {
                System.Threading.Thread.Sleep(3);
                if (!ValidUrl(out message))
                {
                    return false;
                }
                return true;
            }
            );
            if (result)
            {
                // Sends the string "closeOk" to recipients of type CreateConnectionWindow.
                Messenger.Default.Send<string, CreateConnectionWindow>("closeOk");
            }
            else
            {
                WindowManager.ErrorMessageWindow(message);
            }
            IsLoading = false;
        }

        /// <summary>
        /// Runs its checks in order and stops at the first failure, each one setting message to the
        /// text shown to the user: URI form, name length of 1 to 255 and forbidden characters, name
        /// uniqueness, and then the network check of the URL. okClicked calls it on a worker
        /// thread, so it reads the bound properties off the UI thread.
        /// </summary>
        public bool ValidUrl(out string message)
        {
            message = "";
            if (!IsUrlValid(ServiceURL))
            {
                message = BelbeRioRes.IDS_CUSTOMSERVICES_INVALID_URL_LOCALNAME;
                return false;
            }
            char unSupportChar = ' ';
            // unSupportChar receives the offending character, but the message lists the whole
            // forbidden set.
            if (ServiceName.Length < 1 || ServiceName.Length > 255 || UnSupportChar.HasUnsopportChar(ServiceName, ref unSupportChar))
            {
                var st = UnSupportChar.GetUnsupportCharString();
                message = BelbeRioRes.IDS_CUSTOMSERVICES_UNSUPPORT_CHAR_LOCALNAME + st;
                return false;
            }
            var AllCustomServices = AllServices.Where(x => x.ServiceName == ServiceName).ToList();
            // When editing, the service being edited is already in AllServices under its old name,
            // so one match is allowed while it keeps that name; when creating or renaming, any
            // match is a clash.
            if (AllCustomServices.Count > ((IsCreate || ServiceName != _originalServiceName) ? 0 : 1))
            {
                message = BelbeRioRes.IDS_CUSTOMSERVICES_NAME_EXISTS_LOCALNAME;
                return false;
            }

            // The download request carries the system proxy settings only when reading them
            // succeeds and a proxy is in use; otherwise port -1 and the empty strings are not
            // copied.
            ZwDownloadInfoManaged info = new ZwDownloadInfoManaged();
            info.Url = ServiceURL;

            bool bUseHttpProxy = false;
            string url = "";
            string userName = "";
            string password = "";
            int port = -1;

            if (ZwMapServiceUtilityManaged.ZwGetNetworkProxy(ref bUseHttpProxy, ref url, ref port, ref userName, ref password) && bUseHttpProxy)
            {
                info.ProxyUrl = url;
                info.ProxyPort = port;
                info.ProxyUserName = userName;
                info.ProxyPassword = password;
            }

            // Any other ServiceType value skips the remote check and passes.
            if (ServiceType == "WMTS" || ServiceType == "WMS" || ServiceType == "XYZ")
            {
                if (!ZwWMSCapabilitiesManaged.VerifyUrlType(info, ServiceType, ref message))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The constructor sets LinkTypeSelected on every path, since LinkTypeList always gets at
        /// least one entry, so Type is read from the selected entry.
        /// </summary>
        public GISMapCustomServiceInfo GetCustomServiceInfo()
        {
            var customInfo = new GISMapCustomServiceInfo
            {
                ServiceName = ServiceName,
                ServiceUrl = ServiceURL,
                ServiceVersion = ServiceVersion,
                MaxLevel = MaxLevel,
                MinLevel = MinLevel,
                Type = LinkTypeSelected.ServiceType,
                IsReverseYAxis = IsReverseYAxis
            };
            return customInfo;
        }

    }
}
