/*
 * Plug-in entry point. On load it sets the resource culture from the host's VERLAN variable and
 * listens for system variable changes, so a change to MCTSTATE or MCTTSTATE opens or hides the
 * catalogue or contents palette. Terminate removes the listener.
 */
namespace BelbeRio
{
    using EvnoTec.ZaldeLix.Runtime;
    using System;
    using EvnoTec.ZaldeLix.ApplicationServices;

    public class PlugInApplication : IExtensionApplication
    {
        public void Initialize()
        {
            //加载资源
            BelbeRio.Properties.BelbeRioRes.Culture = new System.Globalization.CultureInfo(EvnoTec.ZaldeLix.ApplicationServices.Core.Application.GetSystemVariable("VERLAN").ToString());

            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged += new SystemVariableChangedEventHandler(SystemVariableChangedEventHandler);
        }

        public void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e)
        {
            if (!e.Changed) return;
            if (e.Name == "MCTSTATE")
            {
                // Only 1 shows the palette, and any other value, such as 0, hides it. The value is
                // read again from the host rather than taken from the event.
                int tag = Convert.ToInt32(EvnoTec.ZaldeLix.ApplicationServices.Core.Application.GetSystemVariable("MCTSTATE"));
                if (1 == tag)
                {
                    Commands.MapCatalogue();
                }
                else
                {
                    Commands.MapCatalogueClose();
                }
            }
            if(e.Name == "MCTTSTATE")
            {
                int tag = Convert.ToInt32(EvnoTec.ZaldeLix.ApplicationServices.Core.Application.GetSystemVariable("MCTTSTATE"));
                if (1 == tag)
                {
                    Commands.MapContents();
                }
                else
                {
                    Commands.MapContentsClose();
                }
            }
        }

        public void Terminate()
        {
            // A new delegate for the same instance method compares equal to the one added, so this
            // removes the handler added in Initialize.
            EvnoTec.ZaldeLix.ApplicationServices.Core.Application.SystemVariableChanged -= new SystemVariableChangedEventHandler(SystemVariableChangedEventHandler);
        }
    }
}
