/*
 * Defines a command handler with Open and Save modes, along with the data shapes for a package
 * status record: status codes, access points, result values and per-culture message text.
 * WebMobStatus groups a code, a status string and a version with several LocalizedMessage blocks,
 * and each block holds one string per culture.
 */
namespace EvnoTec.ZaldeLix.Windows.CyvovelDM;

public class CommandExecutor
{
}

public partial class WebMobileHandler : System.Windows.Input.ICommand
{
    public event System.EventHandler CanExecuteChanged;

    public enum Mode
    {
        Open = 0,
        Save = 1
    }

    /// <summary>
    /// Returns true whatever the parameter, so controls bound to this command stay enabled.
    /// </summary>
    public bool CanExecute(object parameter)
    {
        return true;
    }
}

public class DownloadAppPackage
{
    /// <summary>
    /// The explicit values 100, 800 and 900 keep these codes fixed. Casting any other integer gives
    /// an unnamed value rather than one of these three.
    /// </summary>
    public enum WebMobStatusCode
    {
        eNormal = 100,
        eDeprecated = 800,
        eRetired = 900
    }

    public enum UIAccessPoint
    {
        QAT,
        AppMenu,
        CLI
    }

    public enum WebMobStatusResult
    {
        eAbort,
        eUnknown,
        eOk
    }

    /// <summary>
    /// Each culture property defaults to an empty string, so a culture that is never set reads as
    /// empty rather than null.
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
    /// Every message block is created when the object is constructed. A fresh instance therefore
    /// lets callers read any culture without first checking the block for null.
    /// </summary>
    public class WebMobStatus
    {
        public WebMobStatusCode StatusCode { get; set; }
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

    ~DownloadAppPackage()
    {
    }
}
