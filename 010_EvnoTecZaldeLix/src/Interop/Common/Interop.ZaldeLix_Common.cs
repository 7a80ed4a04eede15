/*
 * Declares standalone integer-valued enumerations for the interop layer, with no methods or shared
 * state; callers pass or compare these constants directly.
 */
namespace EvnoTec.ZaldeLix.Interop.Common
{
	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0001
	{
		zcChord = 0,
		zcSqrtChord = 1,
		zcUniformParam = 2,
		/// <summary>
		/// The values jump from 2 to 15, so 3 through 14 match no member, though casting those
		/// integers still compiles.
		/// </summary>
		zcCustomParameterization = 15,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0002
	{
		zcShow = 0,
		zcHide = 1,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0003
	{
		zcFit = 0,
		zcControlVertices = 1,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0004
	{
		zcIsolines = 0,
		zcIsoparms = 1,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0005
	{
		zcNoneCrease = 0,
		zcAlwaysCrease = 1,
		zcCreaseByLevel = 2,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0006
	{
		zcTrueColor = 0,
		zcByColor = 1,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0007
	{
		zcScanColor = 0,
		zcObjectColor = 1,
		zcNormal = 2,
		zcIntensity = 3,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0008
	{
		zcIntensityGrayscale = 0,
		zcIntensityRainbow = 1,
		zcIntensityRed = 2,
		zcIntensityGreen = 3,
		zcIntensityBlue = 4,
		zcIntensityEditableFlag = 5,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0009
	{
		zcRGB = 0,
		zcObject = 1,
		zcNormals = 2,
		zcIntensities = 3,
		zcElevation = 4,
		zcClassification = 5,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0010
	{
		/// <summary>
		/// Each value is a distinct power of two, so they combine with bitwise OR (1 | 16 = 17);
		/// without a Flags attribute, ToString on 17 prints the number.
		/// </summary>
		ZCADSECURITYPARAMS_ENCRYPT_DATA = 1,
		ZCADSECURITYPARAMS_ENCRYPT_PROPS = 2,
		ZCADSECURITYPARAMS_SIGN_DATA = 16,
		ZCADSECURITYPARAMS_ADD_TIMESTAMP = 32,
	}

	public enum __MIDL___MIDL_itf_zwauto_0000_0000_0011
	{
		ZCADSECURITYPARAMS_ALGID_RC4 = 26625,
	}
}
