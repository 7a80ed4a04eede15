/*
 * Nested types describe a web and mobile status record. Per-locale text is kept as one string per
 * locale code and combined with a numeric status code, a status string and a version. Enums hold
 * the result and access-point values. Every string starts empty and every LocalizedMessage
 * property starts as a new instance, so a reader gets empty text rather than null unless null is
 * assigned.
 */
using System;
namespace EvnoTec.ZaldeLix.Windows.AcadDM
{

    #region DownloadAppPackage
    public class DownloadAppPackage
    {
        /// <summary>
        /// A locale that has no text assigned reads as an empty string, not null.
        /// </summary>
        public class LocalizedMessage
        {
            public string csCZ { get; set; } = string.Empty;
            public string deDE { get; set; } = string.Empty;
            public string enUS { get; set; } = string.Empty;
            public string esES { get; set; } = string.Empty;
            public string frFR { get; set; } = string.Empty;
            public string huHU { get; set; } = string.Empty;
            public string itIT { get; set; } = string.Empty;
            public string jaJP { get; set; } = string.Empty;
            public string koKR { get; set; } = string.Empty;
            public string plPL { get; set; } = string.Empty;
            public string ptBR { get; set; } = string.Empty;
            public string ruRU { get; set; } = string.Empty;
            public string zhCN { get; set; } = string.Empty;
            public string zhTW { get; set; } = string.Empty;
        }

        /// <summary>
        /// The values are spaced 100, 800 and 900, so a cast from an unlisted number such as 500
        /// gives a value that matches no named member.
        /// </summary>
        public enum WebMobStatusCode
		{
			eNormal = 100,
			eDeprecated = 800,
			eRetired = 900,
		}


        public class WebMobStatus
        {
			/// <summary>
			/// Defaults to 0, which matches none of the named codes, until it is assigned.
			/// </summary>
			public WebMobStatusCode StatusCode { get; set;}
			public string Status { get; set; } = string.Empty;
            public LocalizedMessage URL { get; set; } = new LocalizedMessage();
			public LocalizedMessage URLText { get; set; } = new LocalizedMessage();
			public string Version { get; set; } = string.Empty;
			public LocalizedMessage MainInstruction { get; set; } = new LocalizedMessage();
			public LocalizedMessage ContentText { get; set; } = new LocalizedMessage();
			public LocalizedMessage FooterText { get; set; } = new LocalizedMessage();
			public LocalizedMessage ButtonText1 { get; set; } = new LocalizedMessage();
			public LocalizedMessage ButtonText2 { get; set; } = new LocalizedMessage();
		}

		/// <summary>
		/// eAbort is 0, so a default WebMobStatusResult reads as eAbort.
		/// </summary>
		public enum WebMobStatusResult
		{
			eAbort = 0,
			eUnknown =1,
			eOk = 2,
		}
	
	
		public enum UIAccessPoint
		{
			QAT = 0,
			AppMenu = 1,
			CLI = 2
		}

		/// <summary>
		/// Any declared finalizer, even an empty one, queues each instance for finalization, which
		/// delays its collection.
		/// </summary>
		~DownloadAppPackage()
		{
			
		}
	}
    #endregion

}
