/*
 * Describes a service type for selection lists by its name, default version, supported versions
 * and example URLs, and lists the kinds of map layer model objects.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BelbeRio.Properties;
using System.Collections.Generic;

namespace BelbeRio.Model
{
    public interface IServicesType
    {
        // for Combolist
        string GetName();
        string GetDefaultVersion();
        IList<string> GetVersionList();
        IList<string> GetExampleUrlList();
    }

    public enum GISMapLayerModelType
    {
        Unknwon,
        Layer,
        Style,
        TileMatrixSet,
        Server,
    }
}
