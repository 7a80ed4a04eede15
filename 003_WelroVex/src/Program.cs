/*
 * Entry point of the migrator executable. Main exits at once if another instance is running in the
 * same session. It then parses command-line pairs into the shared ZwMigratorApp, and if they are
 * missing or invalid it builds default pairs from zwcad.ini next to the executable and parses
 * those instead. After loading plugin information when a config product was given, it runs either
 * the silent or the interactive path and then finalizes the app whether or not initialization
 * succeeded. A ZwException from any of this is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using ZwBase;
using ZwWinBase;

namespace WelroVex
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //每次仅允许运行一个实例
            if (ZwMigratorIsRunning())
                return;

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                ZwMigratorApp theApp = ZwMigratorApp.GetMigApp();

                // Any failed parse, including one with no arguments, falls back to the defaults.
                // Settings that the failed parse applied stay on the app, for example an Operation
                // that AcquireDefaultArgs then reuses.
                if (!AnalyseParameter(args, theApp))
                {
                    args = AcquireDefaultArgs();
                    // A null default set also fails here, so Main returns without running
                    // anything.
                    if (!AnalyseParameter(args, theApp))
                    {
                        return;
                    }
                }

                //分析插件
                AnalysePlugin();
                
                if (theApp.IsSilentMode)
                {
                    if (theApp.AppInitializeSilently())
                    {
                        theApp.RunSilently();
                    }
                }
                else if (theApp.AppInitialize())
                {
                    theApp.Run();
                }       

                theApp.AppFinalize();
            }
            catch (ZwBase.ZwException ee)
            {
                ShowException(ee);
            }
        }

        /// <summary>
        /// Kept out of Main so that Main names no WPF type: the silent jobs then also run where
        /// there is no WPF (Mono).
        /// </summary>
        private static void ShowException(ZwBase.ZwException ee)
        {
            MessageBoxUtility.MsgBox(ee.Description);
        }

        /// <summary>
        /// Reads the arguments as name/value pairs, except for a standalone /q, which sets IsQuit
        /// and takes no value. For example, /product X /q /language Y sets product, quit and
        /// language, while a name left without a value, as in /product X /language, fails. Any
        /// false from SetParamterValue stops parsing at that pair.
        /// </summary>
        private static bool AnalyseParameter(string[] param,ZwMigratorApp theApp)
        {
            if (param == null || param.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < param.Length; i++)
            {
                var p = param[i];
                if (!string.IsNullOrWhiteSpace(p)
                    && p.Equals("/q", StringComparison.CurrentCultureIgnoreCase))
                {
                    theApp.IsQuit = true;
                }
                else
                {
                    i++;
                    if (i < param.Length)
                    {
                        if (!SetParamterValue(p, param[i], theApp))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 分析插件
        /// </summary>
        /// <returns></returns>
        private static void AnalysePlugin()
        {
            var theApp = ZwMigratorApp.GetMigApp();
            if (!string.IsNullOrWhiteSpace(theApp.ConfigProduct))
            {
                var plugin = WelroVex.Domian.PluginHelper.GetMigPlugin();
                plugin.GetPluginInfo();
            }
        }

        /// <summary>
        /// Returns false only for a missing app, a name without a leading slash, or a value that
        /// fails to parse for language, operation, product or feedback. Empty names or values, and
        /// names it does not know, are skipped and still return true.
        /// </summary>
        private static bool SetParamterValue(string paramterName, string value, ZwMigratorApp app)
        {
            if (app == null)
                return false;

            if (string.IsNullOrEmpty(paramterName) || string.IsNullOrEmpty(value))
                return true;

            if (!paramterName.StartsWith("/"))
                return false;

            // Every leading slash is removed, so //language works like /language, and names then
            // match ignoring case.
            paramterName = paramterName.TrimStart(new char[] { '/' });

            if (paramterName.Equals("language", StringComparison.CurrentCultureIgnoreCase))
            {               
                AppLanguage language = AppLanguage.unknow;
                // A dash becomes an underscore before parsing, so a value written as aa-BB is
                // matched against an enum member named aa_BB.
                value = value.Replace('-', '_');
                // IsDefined is needed because TryParse also accepts numeric strings, such as 99,
                // that name no member.
                if (!Enum.TryParse(value, true, out language)
                    || !Enum.IsDefined(typeof(AppLanguage), language))
                    return false;
                app.CurrentLanguage = language;
            }
            else if (paramterName.Equals("operation", StringComparison.CurrentCultureIgnoreCase))
            {
                AppOperation operation = AppOperation.Invalid;
                if (!Enum.TryParse(value, true, out operation)
                    || !Enum.IsDefined(typeof(AppOperation), operation))
                    return false;
                app.Operation = operation;

                // Only the Migrate operation gives the process an explicit taskbar application ID.
                if (operation == AppOperation.Migrate)
                {
                    string appId = "EVNOTEC.ZWCAD.V1";
                    DllFunList.SetCurrentProcessExplicitAppUserModelID(appId);
                }
            }
            else if (paramterName.Equals("product", StringComparison.CurrentCultureIgnoreCase))
            {
                app.CurrentProduct = value;
                // The version suffix comes from ZwOsBase.DLL next to the executable and is joined
                // to the product's alias, so alias A and suffix S look up the entry A_S in
                // ProductVerMgr.
                app.VerSuffix = GetVerSuffix();

                var nameID = ZwProductXML.GetProductAliasName(value, null) + "_" + app.VerSuffix;
                // A missing entry comes back as null, which Convert.ToInt32 turns into 0.
                ZaldeLixVer curVer = new ZaldeLixVer(Convert.ToInt32(ProductVerMgr.Instance().GetObject(nameID)), nameID);
                // A zero key rejects the product and so fails the whole argument set.
                if (curVer.key() == 0)
                {
                    return false;
                }

                app.CurrentVersion = curVer;
            }
            else if (paramterName.Equals("from", StringComparison.CurrentCultureIgnoreCase))
            {
                // Any value other than ZWCAD is accepted and leaves StartupFrom unchanged.
                if (value.Equals("ZWCAD", StringComparison.CurrentCultureIgnoreCase))
                    app.StartupFrom = WhoStartup.kZwcad;
            }
            else if (paramterName.Equals("filepath", StringComparison.CurrentCultureIgnoreCase))
            {
                app.PackPath = value;
            }
            else if (paramterName.Equals("feedback", StringComparison.CurrentCultureIgnoreCase))
            {
                int hd = 0;
                // The feedback value must parse as an integer; anything else fails the parse.
                if (!int.TryParse(value, out hd))
                {
                    return false;
                }
                app.FeedbackHandle = hd;
            }
            else if (paramterName.Equals("BackUpPath", StringComparison.CurrentCultureIgnoreCase))
            {
                app.BackUpPath = value;
            }
            else if (paramterName.Equals("CompanyName", StringComparison.CurrentCultureIgnoreCase))
            {
                app.CompanyName = value;
            }
            else if (paramterName.Equals("cp", StringComparison.CurrentCultureIgnoreCase))
            {
                app.ConfigProduct = value;
            }
            return true;
        }

        /// <summary>
        /// Builds fallback /product, /language and /operation arguments from the Product section of
        /// zwcad.ini. The operation defaults to Migrate unless an earlier parse left a valid
        /// Operation on the app. Returns null when the ini file is missing, when reading it throws,
        /// or when any value is empty.
        /// </summary>
        private static string[] AcquireDefaultArgs()
        {
            string[] paraName = new string[] { 
                "Product", "ProductArg", 
                "Language", "LanguageArg", 
                "Operation", "OperationArg" 
            };

            string[] paraDefaultValue = new string[] {
                "/product", "",
                "/language", "",
                "/operation", "Migrate" 
            };

            // The keys only label the entries; the returned array is made of the dictionary's
            // values, which alternate parameter names and their values.
            Dictionary<string, string> defaultParameter = new Dictionary<string, string>();
            if (paraName.Length != paraDefaultValue.Length)
            {
                return null;
            }

            for (int i = 0; i < paraName.Length; i++)
                defaultParameter.Add(paraName[i], paraDefaultValue[i]);

            if (ZwMigratorApp.GetMigApp().Operation != AppOperation.Invalid)
            {
                defaultParameter["OperationArg"] = ZwMigratorApp.GetMigApp().Operation.ToString();
            }

            string ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string ZwcadIniFile = ApplicationBase + "zwcad.ini";
            string section = "Product";
            string keyProductName = "ProductName";
            string keyLocaleId = "LocaleId";
            string keyLocaleIdLangName = "LocaleIdLangName";
            if (!File.Exists(ZwcadIniFile))
            {
                return null;
            }

            IniFileReader iniFileReader = new IniFileReader(ZwcadIniFile);
            try
            {
                defaultParameter["ProductArg"] = iniFileReader.ReadValue(section, keyProductName);
                string localId = iniFileReader.ReadValue(section, keyLocaleId);
                // The language is found in two steps: LocaleId from the Product section is used as
                // the key inside a section named LocaleIdLangName.
                defaultParameter["LanguageArg"] = iniFileReader.ReadValue(keyLocaleIdLangName, localId);
            }
            catch (Exception)
            {
                return null;
            }            

            // Any empty value, such as a product or language missing from the ini, makes the
            // defaults unusable.
            if (!defaultParameter.ContainsValue(""))
            {
                List<string> args = new List<string>();
                foreach (var item in defaultParameter)
                    args.Add(item.Value);
                return args.ToArray();
            }

            return null;
        }

        /// <summary>
        /// 获取模块类型
        /// </summary>
        /// <returns></returns>
        private static string GetVerSuffix()
        {
            // Loads ZwOsBase.DLL from the application folder only while reading the version
            // string, then frees it. Returns an empty string if the file is missing or fails to
            // load, and null if anything throws.
            string ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string ZwOsBaseFile = ApplicationBase + "\\ZwOsBase.DLL";

            string retVer = string.Empty;
            try
            {
                if (File.Exists(ZwOsBaseFile))
                {
                    var hModule = DllFunList.LoadLibrary(ZwOsBaseFile);
                    if (hModule != IntPtr.Zero)
                    {
                        retVer = DllFunList.GetCyvovelVersionString();
                        DllFunList.FreeLibrary(hModule);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return retVer;
        }

        /// <summary>
        /// Counts processes named ZwMigrator, ignoring case, in the current session. The count
        /// includes this process, so only a total above one means another instance is running.
        /// Processes that exit during the scan are skipped.
        /// </summary>
        private static bool ZwMigratorIsRunning()
        {
            Process[] plist = Process.GetProcesses();
            Process currentP = Process.GetCurrentProcess();
            if (plist == null)
            {
                return true;
            }

            int nRunningCount = 0;
            foreach (Process p in plist)
            {
                string name;
                try
                {
                    name = p.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    continue;   // it has exited since the list was taken
                }
                if (name.Equals("ZwMigrator", StringComparison.CurrentCultureIgnoreCase)
                    && p.SessionId == currentP.SessionId)
                {
                    nRunningCount++;//插件模式下需要增加一个实例运行
                    continue;
                }
            }

            if(nRunningCount>1)
                return true;

            return false;
        }

        /// <summary>
        /// 枚举类型转换为String.
        /// </summary>
        /// <param name="edition"></param>
        /// <returns></returns>
        private static string GetProductEdition(Edition edition)
        {
            switch (edition)
            {
                case Edition.ZWCAD:
                    return "ZWCAD";
                case Edition.ZWARCH:
                    return "ZWARCH";
                case Edition.ZWCADM:
                    return "ZWCADM";
                default:
                    return null;
            }
        }
    }
}
