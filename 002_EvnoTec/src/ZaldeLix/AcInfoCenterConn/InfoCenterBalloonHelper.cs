namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    /// <summary>
    /// Info Center Balloon Helper
    /// </summary>
    public class InfoCenterBalloonHelper
    {
    }
}
