/*
 * Intensity display styles numbered consecutively from 0 to 5; each crosses COM as its integer, so
 * reordering members changes the values native code receives.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Interop.ZALDELIX
{
    [Guid("EC92329C-5A21-11E7-B72E-BC5FF42AC839")]
    public enum ZcPointCloudIntensityStyle
    {
        zcIntensityGrayscale = 0,
        zcIntensityRainbow = 1,
        zcIntensityRed = 2,
        zcIntensityGreen = 3,
        zcIntensityBlue = 4,
        zcIntensityEditableFlag = 5
    }
}
