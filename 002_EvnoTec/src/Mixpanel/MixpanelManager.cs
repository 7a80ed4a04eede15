/*
 * Holds shared string constants: two token values and a fallback property value.
 */
namespace Mixpanel
{
    public class MixpanelManager
    {
        public const string AUTODESK_TOKEN = "YOUR_MIXPANEL_TOKEN";
        public const string AUTODESK_DEV_TOKEN = "YOUR_MIXPANEL_DEV_TOKEN";
        public const string PROPERTY_VALUE_UNKNOWN = "Unknown";
    }
}
