/*
 * Picks a 16 by 16 layer state icon from a boolean and a mode string passed as the converter
 * parameter. The modes are "LayerOff", "LayerFrozen", "FrozenInCV" and "LayerLocked", each with
 * one icon for true and one for false. Any other parameter gives null, and ConvertBack always
 * gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using EvnoTec.ZaldeLix.Windows.Data;
using System.Drawing;

namespace EvnoTec.ZaldeLix.Ribbon
{
    public class LayerPicConverter : IValueConverter
    {
        /// <summary>
        /// Each property calls SupportResourceUtil.GetIcon every time it is read, passing the
        /// resource name shown.
        /// </summary>
        private ImageSource imgZWRC_LAYERON => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYERON", new Size(16, 16));
        private ImageSource imgZWRC_LAYEROFF => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYEROFF", new Size(16, 16));
        private ImageSource imgZWRC_LAYERFRZ => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYERFRZ", new Size(16, 16));
        private ImageSource imgZWRC_LAYERTHW => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYERTHW", new Size(16, 16));
        private ImageSource imgZWRC_LAYERLCK => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYERLCK", new Size(16, 16));
        private ImageSource imgZWRC_LAYERULK => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYERULK", new Size(16, 16));
        private ImageSource imgZWRC_LAYFRZ => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYFRZ", new Size(16, 16));
        private ImageSource imgZWRC_LAYTHW => (ImageSource)SupportResourceUtil.GetIcon("ZWRC_LAYTHW", new Size(16, 16));
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed bool and parameter a string or null, or the casts throw. For
            // example, true with "LayerFrozen" gives the ZWRC_LAYERFRZ icon, and false gives
            // ZWRC_LAYERTHW.
            bool isOn = (bool)value;
            string convertType = (string)parameter;
            if (convertType == "LayerOff")
            {
                if (isOn)
                    return this.imgZWRC_LAYERON;
                else
                    return this.imgZWRC_LAYEROFF;
            }
            else if (convertType == "LayerFrozen")
            {
                if (isOn)
                    return this.imgZWRC_LAYERFRZ;
                else
                    return this.imgZWRC_LAYERTHW;
            }
            else if (convertType == "FrozenInCV")
            {
                if (isOn)
                    return this.imgZWRC_LAYFRZ;
                else
                    return this.imgZWRC_LAYTHW;
            }
            else if (convertType == "LayerLocked")
            {
                if (isOn)
                    return this.imgZWRC_LAYERLCK;
                else
                    return this.imgZWRC_LAYERULK;
            }
            // An unmatched or null parameter ends here.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
