using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>
    /// Value type, so copying a record copies all four fields, and a default instance has every
    /// field null.
    /// </summary>
    public struct ResultRecord
    {
        /// <summary>
        /// Parameter set constructor to initialize the result record.
        /// </summary>
        /// <param name="sCategory">Search result category</param>
        /// <param name="sGroup">Subgroup this search result belongs to (optional)</param>
        /// <param name="sTitle">Search result title</param>
        /// <param name="sUrl">Url of search result leads to</param>
        public ResultRecord(
        string sCategory,
        string sGroup,
        string sTitle,
        string sUrl)
        {
            // Values are stored as given; null is not checked, and a null group is allowed because
            // the group is optional.
            msCategory = sCategory;
            msGroup = sGroup;
            msTitle = sTitle;
            msUrl = sUrl;
        }

        /// <summary>
        /// Search result category. E.g., 'Autodesk' or 'Autodesk Support'.
        /// </summary>
        [XmlElement(
            typeof(string),
            ElementName = "Category")]
        public string msCategory;

        /// <summary>
        /// Optional parameter. Grouping for the search result. 
        /// E.g., charm in Autodesk category are grouped by the community. 
        /// hence 'Autodesk Training' as the group.
        /// </summary>
        [XmlElement(
            typeof(string),
            ElementName = "Group")]
        public string msGroup;

        /// <summary>
        /// Title of the search result. E.g., 'Editing Attributes in the Command Line'.
        /// </summary>
        [XmlElement(
            typeof(string),
            ElementName = "Title")]
        public string msTitle;

        /// <summary>
        /// Url of the search result. Clicking the search result will lead you to this URL.
        /// </summary>
        [XmlElement(
            typeof(string),
            ElementName = "Url")]
        public string msUrl;
    }

    /// <summary>
    /// Root object for XML search results; each record is read from and written to a "SearchResult"
    /// element.
    /// </summary>
    public class ResultContainer
    {
        public ResultContainer()
        {
            // Starts with an empty list so callers can add records without checking for null.
            this.Results = new List<ResultRecord>();
        }

        /// <summary>
        /// With no wrapping element, records appear directly under the container as repeated
        /// SearchResult elements.
        /// </summary>
        [XmlElement(typeof(ResultRecord), ElementName = "SearchResult")]
        public List<ResultRecord> Results;
    }
}
