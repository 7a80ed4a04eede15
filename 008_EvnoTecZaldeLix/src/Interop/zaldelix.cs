namespace EvnoTec.ZaldeLix.Interop
{
    /// <summary>
    /// Members carry explicit integer values, so an int cast to this type keeps its number; any int
    /// from 3 through 14 becomes an unnamed value of this type rather than an error.
    /// </summary>
    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0001
    {
        zcChord = 0,
        zcSqrtChord = 1,
        zcUniformParam = 2,
        zcCustomParameterization = 15
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0002
    {
        zcShow = 0,
        zcHide = 1
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0003
    {
        zcFit = 0,
        zcControlVertices = 1
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0004
    {
        zcIsolines = 0,
        zcIsoparms = 1
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0005
    {
        zcNoneCrease = 0,
        zcAlwaysCrease = 1,
        zcCreaseByLevel = 2
    }
    /// <summary>
    /// The default value of this type is zcTrueColor, because that member is zero; an uninitialized
    /// field of this type therefore reads as zcTrueColor.
    /// </summary>
    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0006
    {
        zcTrueColor = 0,
        zcByColor = 1
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0007
    {
        zcScanColor = 0,
        zcObjectColor = 1,
        zcNormal = 2,
        zcIntensity = 3
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0008
    {
        zcIntensityGrayscale = 0,
        zcIntensityRainbow = 1,
        zcIntensityRed = 2,
        zcIntensityGreen = 3,
        zcIntensityBlue = 4,
        zcIntensityEditableFlag = 5
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0009
    {
        zcRGB = 0,
        zcObject = 1,
        zcNormals = 2,
        zcIntensities = 3,
        zcElevation = 4,
        zcClassification = 5
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0010
    {
        /// <summary>
        /// Each member is a separate bit (1, 2, 0x10, 0x20), so values can be combined with bitwise
        /// OR and tested with AND; for example ENCRYPT_DATA | SIGN_DATA gives 0x11.
        /// </summary>
        ZCADSECURITYPARAMS_ENCRYPT_DATA = 1,
        ZCADSECURITYPARAMS_ENCRYPT_PROPS = 2,
        ZCADSECURITYPARAMS_SIGN_DATA = 0x10,
        ZCADSECURITYPARAMS_ADD_TIMESTAMP = 0x20
    }

    public enum __MIDL___MIDL_itf_zaldelix_0000_0000_0011
    {
        ZCADSECURITYPARAMS_ALGID_RC4 = 26625
    }
}
