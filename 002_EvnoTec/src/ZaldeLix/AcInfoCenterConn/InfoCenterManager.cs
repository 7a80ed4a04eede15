using System;

namespace EvnoTec.ZaldeLix.AcInfoCenterConn
{
    public partial class InfoCenterManager : IDisposable
	{
	}
}
