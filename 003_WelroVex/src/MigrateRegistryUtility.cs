/*
 * Migrates settings into the Windows registry: it turns migration XML elements into registry keys
 * and typed values, copies values between keys, clones profile keys, removes a language subkey and
 * fills in path values that are missing. WriteRegistry and WriteRegistryFixItem build a key path
 * from an element's XMLPath, open the key, read the type and count attributes, and pass the text
 * value to WriteRegistryItem. WriteRegistryItem converts that text into typed data, writes it and
 * logs the write. Most failures are passed to ExceptionHandlerUtility.HandleSysException with the
 * context. A missing or unparsable type or count attribute, or an unexpected element class, throws
 * LogicalException to the caller. WriteRegistryItem also reads the shared reg_key table,
 * MigrateFileUtility.Tuples and the application's FromVersion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using ZwBase;
using WelroVex.Domian;
using ZwWinBase;
using ZwXML;

namespace WelroVex
{
    /// <summary>
    /// Helper functions for XML migration
    /// </summary>
    public static class MigrateRegistryUtility
    {
        /// <summary>
        /// <& &gt; &lt; &amp;
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static string EntityRefToPunctuaton(string buf)
        {
            // A null or empty input is returned unchanged, so callers can pass element names and
            // values straight through.
            if (string.IsNullOrEmpty(buf))
            {
                return buf;
            }
            // The ZwXMLWin constants are replaced first and "&amp;" last, so only one level of
            // escaping is undone: "&amp;gt;" contains no "&gt;" when that step runs and ends as
            // "&gt;", not ">".
            return buf.Replace(ZwXMLWin.SystemRegistryElementValidator.sGt, ">")
                .Replace(ZwXMLWin.SystemRegistryElementValidator.sLt, "<")
                .Replace(ZwXMLWin.SystemRegistryElementValidator.sLeftSlash, "/")
                .Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&gt;", ">")
                .Replace("&lt;", "<")
                .Replace("&amp;", "&");
        }

        /// <summary>
        /// write an element to the register
        /// </summary>
        /// <param name="elm">element that map to a item need to write</param>
        /// <param name="registryroot">root path to write </param>
        public static void WriteRegistry(ZaldeLixMigrateContext ctx, ZwXML.Element elm, string registryroot, bool isAppend = false, bool isGetGetFullModule = true)
        {
            // Nothing is written unless the migration configuration includes the UserProfiles
            // flag; this returns silently and logs nothing.
            if (!(ctx.MigrationConfig).HasFlag(FileType.UserProfiles))
            {
                return;
            }
            if (elm == null)
            {
                return;
            }
            // A missing root is logged and skipped, because every key path is built under it.
            if (string.IsNullOrEmpty(registryroot))
            {
                ctx.LogMedia.RecordError("unable to find profile path in system registry");
                return;
            }
            //select a path that don't have root element
            XMLPath path = elm.Path;
            // A module path is found from the element's name alone; it only replaces the element
            // path when both the lookup succeeds and isGetGetFullModule is true.
            XMLPath fullModulePath = ZwMigratorXML.GetFullModuleFormLastName(elm.Name);
            if ( fullModulePath != null && isGetGetFullModule)
            {
                // Only paths deeper than two segments are rebuilt; paths of depth one or two keep
                // their own path even when a module path was found.
                if (path != null && path.Depth > 2)
                {
                    // Trims the element path down to its first two segments; for example, A\B\C\D
                    // becomes A\B.
                    XMLPath xmlPathTmp = path;
                    while (xmlPathTmp.Depth > 2)
                    {
                        xmlPathTmp = xmlPathTmp.RemoveLast();
                    }
                    // The two kept segments are prefixed to the module path, and the module path
                    // object itself is changed with SetPath and then used as the path.
                    string fullModulePathNameTmp = xmlPathTmp.ToString() + "\\" + fullModulePath.ToString();
                    fullModulePath.SetPath(fullModulePathNameTmp);
                    path = fullModulePath;
                }
            }
            //Assign an optimal value to the path of the register
            if (path != null && path.Depth > 0)
            {
                // Drops the first segment so the root element is not added to the registry path.
                path = path.RemoveFirst();
                // For a named element the last segment is dropped too, because the name is written
                // as a value or subkey name under the parent key. For example, Root\Sub\Item with
                // a name becomes Sub.
                if (!string.IsNullOrEmpty(elm.Name))
                {
                    if (path.Depth > 0)
                        path = path.RemoveLast();
                    else
                    {
                        // A named element whose path becomes empty after the first segment is
                        // removed has no parent key, so nothing is written.
                        return;
                    }
                }
                // Trims backslashes from the ends of the root before joining, so the path never
                // gets a doubled separator.
                registryroot = registryroot.Trim('\\') + "\\" + path.ToString();
            }
            //access registry entry
            RegistryKey registryKey = null;
            try
            {
                // createIfNotExist is true, so a key that is missing is created before anything is
                // written under it.
                registryKey = SystemRegistry.OpenRegistry(registryroot, isOpenWrite:false, createIfNotExist:true);
                if (registryKey == null)
                {
                    ctx.LogMedia.RecordError(string.Format("unable to access registry entry: \"{0}\"",  registryroot));
                    return;
                }
            }catch (Exception ex){
                // Opening failures go to the shared handler, and the element is skipped.
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
                return;
            }

            //write value
            Dictionary<string, string> attrs = elm.Attributs;
            // The element's class picks the action: an item becomes a value, an entry becomes a
            // subkey, and any other class throws.
            if (elm.Class == ZwXMLWin.SystemRegisterDeserializer.s_strItem)
            {
                // The type attribute is required. A missing attribute dictionary or a missing type
                // attribute throws LogicalException, which is not caught in this method and
                // reaches the caller.
                string kindName = attrs == null ? null : 
                    (attrs.ContainsKey(ZwXMLWin.SystemRegisterDeserializer.s_strAttType) ? attrs[ZwXMLWin.SystemRegisterDeserializer.s_strAttType]: null);
                if (string.IsNullOrEmpty(kindName))
                    throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("registry item without a \"{0}\" attribute", ZwXMLWin.SystemRegisterDeserializer.s_strAttType));

                RegistryValueKind valueKind = RegistryValueKind.None;
                // Enum.TryParse is case-sensitive here and also accepts numeric text. For example,
                // "99" parses to an undefined kind, and IsDefined then rejects it, so only named
                // kinds such as "Binary" pass.
                if (!Enum.TryParse<RegistryValueKind>(kindName, out valueKind) || !Enum.IsDefined(typeof(RegistryValueKind), valueKind))
                    throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("unrecognized registry value type \"{0}\"", kindName));
                // attrs cannot be null here, because kindName could only be found through it. A
                // missing count is kept as -1, and the Binary, MultiString and None conversions
                // reject any count below zero.
                string countValue = attrs.ContainsKey(ZwXMLWin.SystemRegisterDeserializer.s_strAttCount) ? attrs[ZwXMLWin.SystemRegisterDeserializer.s_strAttCount] : null;
                int valueCount = -1;
                if (!string.IsNullOrEmpty(countValue))
                {
                    if (!int.TryParse(countValue, out valueCount))
                        throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("unrecognized registry value count \"{0}\"", countValue));
                }
                // LogicalExceptions from WriteRegistryItem, such as a count mismatch, are caught
                // here and go to the handler instead of reaching the caller.
                try
                {
                    //write registry value
                    WriteRegistryItem(ctx, registryKey,  elm.Name, valueKind, valueCount, elm.Value, isAppend);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }

            }else if (elm.Class == ZwXMLWin.SystemRegisterDeserializer.s_strEntry)
            {
                try
                {
                    // Escaped characters in the entry name are decoded before the subkey is
                    // created under the opened key.
                    string entryName = elm.Name;
                    if (!string.IsNullOrEmpty(entryName))
                        entryName = EntityRefToPunctuaton(entryName);
                    // Only creating the subkey matters here; the returned key is not used.
                    SystemRegistry.OpenRegistry(registryKey, entryName, false, true);

                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }

            }
            else
            {
                // Any other class is rejected with the class name in the message.
                throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("unexpected class name \"{0}\"", elm.Class));
            }
        }
        /// <summary>
        /// Copy the Value of the registry entry
        /// </summary>
        /// <param name="ctx">migration context</param>
        /// <param name="sourceSubKeyPath">From path of register</param>
        /// <param name="targetSubKeyPath">path to register</param>
        public static void MigrateRegistryValues(ZaldeLixMigrateContext ctx, string sourceSubKeyPath, string targetSubKeyPath)
        {
            // Returns with no log when the context is null, because all logging goes through it.
            if (ctx == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(sourceSubKeyPath))
            {
                ctx.LogMedia.RecordError("unable to find profile path in system registry");
                return;
            }
            if (string.IsNullOrEmpty(targetSubKeyPath))
            {
                ctx.LogMedia.RecordError("unable to find profile path in system registry");
                return;
            }

            RegistryKey SourceRegistryKey = null;
            RegistryKey TargetRegistryKey = null ;
            try
            {
                // The source key is opened without being created, so a missing source ends the
                // copy silently with no log.
                SourceRegistryKey = SystemRegistry.OpenRegistry(sourceSubKeyPath, isOpenWrite: true, createIfNotExist: false);
                if(SourceRegistryKey == null)
                {
                    return;
                }
               
                // The target key is created if it does not exist.
                TargetRegistryKey = SystemRegistry.OpenRegistry(targetSubKeyPath, isOpenWrite: false, createIfNotExist: true);
                if (TargetRegistryKey == null)
                {
                    return;
                }
                   
                //copy values
                string[] fromProfiles = SourceRegistryKey.GetValueNames();
                // A source with no values leaves the target untouched.
                if (fromProfiles.Length == 0)
                {
                    return;
                }
                // Each value is copied with its original kind, so DWORDs, binaries and
                // multi-strings keep their types. Only values are copied, not subkeys. Target
                // values with the same name are overwritten.
                foreach (var name in fromProfiles)
                {
                    object value = SourceRegistryKey.GetValue(name);
                    RegistryValueKind kind = SourceRegistryKey.GetValueKind(name);
                    TargetRegistryKey.SetValue(name, value, kind);

                }
            }
            catch (Exception ex)
            {
                    // Any failure stops the loop. Values copied before the failure stay in the
                    // target.
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                
            }
            finally
            {
                // Both keys are closed in every case; the null-conditional calls cover a key that
                // never opened.
                SourceRegistryKey?.Close();
                TargetRegistryKey?.Close();

            }
        }
       

        /// <summary>
        /// write registry fix item
        /// </summary>
        /// <param name="ctx">migration context</param>
        /// <param name="elm">element that map to a item need to write</param>
        /// <param name="registryroot">root path to write </param>
        public static void WriteRegistryFixItem(ZaldeLixMigrateContext ctx,  ElementFixItem elm, string registryroot, bool isAppend = false)
        {
            // Unlike WriteRegistry, this does not check the UserProfiles flag and does not look up
            // a module path.
            if (elm == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(registryroot))
            {
                ctx.LogMedia.RecordError("unable to find profile path in system registry");
                return;
            }
            //select a path that don't have root element
            XMLPath path = elm.Path;
            // The whole element path is appended to the root, without removing the first or last
            // segment as WriteRegistry does.
            registryroot = registryroot.Trim('\\') + "\\" + path.ToString();
            //access registry entry
            RegistryKey registryKey = null;
            try
            {
                // createIfNotExist is true, so the key is created when missing.
                registryKey = SystemRegistry.OpenRegistry(registryroot, isOpenWrite: false, createIfNotExist: true);
                if (registryKey == null)
                {
                    ctx.LogMedia.RecordError(string.Format("unable to access registry entry: \"{0}\"",  registryroot));
                    return;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
                return;
            }

            //write value
            Dictionary<string, string> attrs = elm.Attributs;
            // Only item elements are accepted. Entry elements and any other class throw.
            if (elm.Class == ZwXMLWin.SystemRegisterDeserializer.s_strItem)
            {
                // The type attribute is required and checked in the same way as in WriteRegistry.
                string kindName = attrs == null ? null :
                    (attrs.ContainsKey(ZwXMLWin.SystemRegisterDeserializer.s_strAttType) ? attrs[ZwXMLWin.SystemRegisterDeserializer.s_strAttType] : null);
                if (string.IsNullOrEmpty(kindName))
                    throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("registry item without a \"{0}\" attribute", ZwXMLWin.SystemRegisterDeserializer.s_strAttType));

                RegistryValueKind valueKind = RegistryValueKind.None;
                // Numeric text that names no defined kind is rejected in the same way as unknown
                // names.
                if (!Enum.TryParse<RegistryValueKind>(kindName, out valueKind) || !Enum.IsDefined(typeof(RegistryValueKind), valueKind))
                    throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("unrecognized registry value type \"{0}\"", kindName));
                string countValue = attrs.ContainsKey(ZwXMLWin.SystemRegisterDeserializer.s_strAttCount) ? attrs[ZwXMLWin.SystemRegisterDeserializer.s_strAttCount] : null;
                // -1 marks a missing count. It is rejected later for the Binary, MultiString and
                // None kinds.
                int valueCount = -1;
                if (!string.IsNullOrEmpty(countValue))
                {
                    if (!int.TryParse(countValue, out valueCount))
                        throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("unrecognized registry value count \"{0}\"", countValue));
                }
                try
                {
                    //write registry value
                    WriteRegistryItem(ctx, registryKey,  elm.Name, valueKind, valueCount, elm.Value, isAppend, IsCorrespondingPathOfCurrentVer:false);
                }
                catch (Exception ex)
                {
                    ExceptionHandlerUtility.HandleSysException(ctx, ex);
                }

            }
            else
            {
                throw new LogicalException("ZALDELIXHandlers", "WriteRegistry", string.Format("unexpected class name \"{0}\"", elm.Class));
            }
        }

        /// <summary>
        /// Table of value rewrites applied by WriteRegistryItem. In each row, column 0 is matched
        /// against the item name, column 1 is parsed as an integer and compared with version keys,
        /// column 2 is the value to match, and column 3 replaces it. ncnt must equal the table's
        /// first dimension.
        /// </summary>
        public class reg_key
        {
            public const  int ncnt = 1;
            public static string[,] reg_keys = new string[ncnt, 4] { { "GRIPS", "34", "1", "2" } };
        }
        /// <summary>
        /// write item to registry
        /// </summary>
        /// <param name="parentKey">parent item's register key</param>
        /// <param name="itemName">item Name</param>
        /// <param name="valueType">value Type</param>
        /// <param name="iValueCount">value count for binary value</param>
        /// <param name="value">value</param>
        public static void WriteRegistryItem(ZaldeLixMigrateContext ctx, RegistryKey parentKey, string itemName, RegistryValueKind valueType, int iValueCount, string value, bool isAppend = false, bool IsCorrespondingPathOfCurrentVer = true)
        {
            // Stays null for kinds that produce no data, and a null value means nothing is
            // written.
            object dataToSave = null;
            //处理注册表
            if(isAppend && valueType == Microsoft.Win32.RegistryValueKind.String )
            {
                // Append mode applies only to String values. The existing value is read through
                // the parent key's full name, and the new text is combined with it by
                // AppendFolder. When no existing value is found, the new text is used as is.
                string orgValue = MigrateFileUtility.GetAbsolutePathFromRegister(ctx, parentKey.Name, itemName);

                if (orgValue != null)
                    value = MigrateFileUtility.AppendFolder(orgValue, value);
            }

            // The source version comes from the application-wide migrator, not from the context.
            ZaldeLixVer fromVer = ZwMigratorApp.GetMigApp().FromVersion;
            // Takes the fourth character of the display version; for example, "12.3.4" gives "3".
            // A display version shorter than four characters throws here.
            string productVer = ctx.CurBasicProductInfo.displayVersion.Substring(3,1);
            //注册表
            for (int i = 0; i < reg_key.ncnt; ++i)
            {
                // A row applies when the name matches, the source version key is at or below the
                // threshold, and either the current key is above the threshold or it equals the
                // threshold with a product digit of 1 or more. The value must also equal column 2.
                // This runs before type conversion and compares the name before it is decoded.
                if((reg_key.reg_keys[i, 0] == itemName) 
                    && fromVer.key()<= int.Parse(reg_key.reg_keys[i, 1])
                    && ((int.Parse(productVer) >= 1 && ctx.CurrentVersion.key() == int.Parse(reg_key.reg_keys[i, 1])) || ctx.CurrentVersion.key() > int.Parse(reg_key.reg_keys[i, 1]))
                    && reg_key.reg_keys[i, 2] == value)
                {
                    // The substituted text then goes through the normal conversion for valueType.
                    value = reg_key.reg_keys[i, 3];
                }
            }

            // Converts the text into the object type RegistryKey expects for each kind: byte[],
            // string[], int, long or string.
            switch (valueType)
            {

                // Binary values need a count of zero or more, and the count must equal the number
                // of hex tokens.
                case RegistryValueKind.Binary:
                    {
                        //attCount
                        if (iValueCount < 0)
                            throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "binary type has no ValueCount attribute");
                        // An empty value is only valid with a count of 0 and is written as an
                        // empty byte array.
                        if (string.IsNullOrEmpty(value))
                        {
                            if (iValueCount != 0)
                                throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "value count that indicated by \"ValueCount\" attribute does not equal with actual value count");
                            dataToSave = new byte[0];
                        }
                        else
                        {
                            // Splits on the first character of the binary separator. Empty tokens
                            // from repeated or trailing separators are dropped, so
                            // "a<sep><sep>b<sep>" counts as 2.
                            string[] strValues = value.Split(ZwXMLWin.SystemRegisterDeserializer.s_strBinarySpliter[0]);
                            List<string> binaryValues = new List<string>();
                            for(int s=0; s <strValues.Length; s++)
                            {
                                if (strValues[s] == string.Empty)
                                    continue;
                               binaryValues.Add(strValues[s]);
                            }
                            
                            if (binaryValues.Count != iValueCount)
                                throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "value count that indicated by \"ValueCount\" attribute does not equal with actual value count");

                            byte[] bytes = new byte[binaryValues.Count];
                            for (int i = 0; i < iValueCount; i++)
                            {
                                // Each token is parsed as hex: "FF" gives 255 and "0a" gives 10,
                                // while "1FF" overflows a byte and throws.
                                if (!byte.TryParse(binaryValues[i], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out bytes[i]))
                                    throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", string.Format("unable to convert value \"{0}\" to a byte", binaryValues[i]));
                            }
                            binaryValues.Clear();
                            dataToSave = bytes;
                        }
                        break;
                    }
                // MultiString values need a count that matches the number of non-empty tokens.
                case RegistryValueKind.MultiString:
                    {
                        if (iValueCount < 0)
                            throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "MultiString type has no ValueCount attribute");

                        // An empty value is only valid with a count of 0 and is written as an
                        // empty string array.
                        if (string.IsNullOrEmpty(value))
                        {
                            if (iValueCount != 0)
                                throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "value count that indicated by \"ValueCount\" attribute does not equal with actual value count");
                            dataToSave = new string[0];
                        }
                        else
                        {
                            string[] strValues = value.Split(ZwXMLWin.SystemRegisterDeserializer.s_strMutiStringSpliter[0]);
                            List<string> strResults = new List<string>();
                            for (int i = 0; i < strValues.Length; ++i)
                            {
                                if (strValues[i] == string.Empty)
                                    continue;
                                // User paths in each token are replaced first. The token is then
                                // decoded, and it is mapped to a current-version path when
                                // IsCorrespondingPathOfCurrentVer is true.
                                strValues[i] = MigrateFileUtility.ReplaceUserPath(ctx, strValues[i]);
                                if (IsCorrespondingPathOfCurrentVer)
                                {
                                    // Stores the converted token both in the results and back into
                                    // strValues, so strValues can be written directly when no
                                    // tokens were dropped.
                                    strResults.Add(strValues[i] = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(MigrateRegistryUtility.EntityRefToPunctuaton(strValues[i]), MigrateFileUtility.Tuples));
                                }
                                else
                                {
                                    strResults.Add(strValues[i] = MigrateRegistryUtility.EntityRefToPunctuaton(strValues[i]));
                                }
                            }
                            // The count is checked against the non-empty tokens only.
                            if (strResults.Count != iValueCount)
                                throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "value count that indicated by \"ValueCount\" attribute does not equal with actual value count");

                            // If no empty tokens were skipped, the array changed in place is
                            // written. Otherwise a compact copy is built; for example, tokens [a,
                            // "", b] give a two-element array.
                            if (strResults.Count == strValues.Length)
                                dataToSave = strValues;
                            else
                            {
                                dataToSave = new string[strResults.Count];
                                strValues = dataToSave as string[];
                                strResults.CopyTo(strValues, 0);
                            }
                            strResults.Clear();
                            
                        }
                    }
                    break;
                // A DWORD must be non-empty decimal text that parses as uint; a negative value
                // such as "-1" fails and throws.
                case RegistryValueKind.DWord:
                    {
                        if (string.IsNullOrEmpty(value))
                            throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "DWORD type has a null or empty value");

                        uint dwValue = 0;
                        if (!uint.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out dwValue))
                            throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", string.Format("value \"{0}\" isn't a DWORD", value));
                        // The cast keeps the 32-bit pattern in the default unchecked context. For
                        // example, 4294967295 becomes -1, and SetValue stores that as 0xFFFFFFFF.
                        dataToSave = (Int32)dwValue;
                    }
                    break;
                // A QWord must be non-empty decimal text that parses as ulong. The cast to Int64
                // keeps the 64-bit pattern in the same way as the DWORD case.
                case RegistryValueKind.QWord:
                    {
                        if (string.IsNullOrEmpty(value))
                            throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "QWord type has a null or empty value");
                        ulong qwValue = 0;
                        if (!ulong.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out qwValue))
                            throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", string.Format("value \"{0}\" isn't a QWord", value));
                        dataToSave = (Int64)qwValue;
                        break;
                    }
                // String and ExpandString share one path: empty text becomes an empty string, and
                // other text is decoded.
                case RegistryValueKind.ExpandString:
                case RegistryValueKind.String:
                    {
                        dataToSave = (string.IsNullOrEmpty(value) ? string.Empty : EntityRefToPunctuaton(value));
                        if (IsCorrespondingPathOfCurrentVer && dataToSave != null )
                        {
                            string ds = dataToSave.ToString();
                            // Text after the first NUL is dropped; for example, "abc\0xyz" becomes
                            // "abc".
                            if (ds.Contains("\0") )//韩文包时会出现多余乱码
                            {
                                int indx= ds.IndexOf("\0");
                                ds = ds.Remove(indx);
                            }
                            if (string.IsNullOrEmpty(ds))
                            {
                                // When the text is empty after that, the method returns and writes
                                // nothing. With path mapping turned off, an empty string would
                                // still be written.
                                return;//为了避免不正常写入null字符串
                            }
                            // Each ';'-separated part gets user-path replacement and
                            // current-version mapping. Empty parts stay null in sss, and
                            // string.Join writes them as empty, so "a;;b" keeps both semicolons.
                            string[] ss = ds.Split(';');
                            string[] sss = new string[ss.Length];
                            for (int i = 0; i < ss.Length; i++)
                            {
                                if (string.IsNullOrEmpty(ss[i]))
                                {
                                    continue;
                                }
                                string ss1 = MigrateFileUtility.ReplaceUserPath(ctx, ss[i]);
                                sss[i] = MigrateFileUtility.GetCorrespondingFilePathOfCurrentVer(ss1, MigrateFileUtility.Tuples);

                            }
                            string newS = string.Join(";", sss);
                            // The mapped text is used only if it differs from the original when
                            // case is ignored; otherwise the decoded value set earlier is kept.
                            if (!ds.Equals(newS, System.StringComparison.CurrentCultureIgnoreCase))
                            {
                                dataToSave = newS;
                            }

                        }
                    }
                    break;
                // Unknown values produce no data and are skipped without a log entry.
                case RegistryValueKind.Unknown:
                    //<Value Type="Unknown" ValueCount="3">8D00ACA110B2CE410002BDF68373EDC3911B79001E00</Value>
                    dataToSave = null;
                    break;
                // None values are parsed like Binary, but errors are caught here. A failure is
                // logged and the value skipped instead of being thrown; for example, the count
                // -2147483648 fails the negative-count check.
                case RegistryValueKind.None:
                    //<Value Type="None" ValueCount="-2147483648">4.7</Value>
                    try
                    {
                        //attCount
                        if (iValueCount < 0)
                            throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "none type has no ValueCount attribute");
                        if (string.IsNullOrEmpty(value))
                        {
                            if (iValueCount != 0)
                                throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "value count that indicated by \"ValueCount\" attribute does not equal with actual value count");
                            dataToSave = new byte[0];
                            // An empty value with a count of 0 is written as an empty byte array,
                            // as in the Binary case.
                            break;
                        }
                        else
                        {
                            string[] strValues = value.Split(ZwXMLWin.SystemRegisterDeserializer.s_strBinarySpliter[0]);
                            List<string> binaryValues = new List<string>();
                            for (int s = 0; s < strValues.Length; s++)
                            {
                                if (strValues[s] == string.Empty)
                                    continue;
                                binaryValues.Add(strValues[s]);
                            }

                            if (binaryValues.Count != iValueCount)
                                throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", "value count that indicated by \"ValueCount\" attribute does not equal with actual value count");

                            byte[] bytes = new byte[binaryValues.Count];
                            for (int i = 0; i < iValueCount; i++)
                            {
                                // Tokens are parsed as hex bytes in the same way as in the Binary
                                // case.
                                if (!byte.TryParse(binaryValues[i], System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out bytes[i]))
                                    throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", string.Format("unable to convert value \"{0}\" to a byte", binaryValues[i]));
                            }
                            binaryValues.Clear();
                            dataToSave = bytes;
                            
                            break;
                        }
                    }
                    catch(Exception ex)
                    {
                        // Only the message is logged. With dataToSave set to null, the write below
                        // is skipped.
                        ctx.LogMedia.RecordError(ex.Message);
                        dataToSave = null;
                        break;
                    }

                default:
                    // Every kind not listed above throws, and the message includes the kind.
                    throw new LogicalException("ZALDELIXHandlers", "WriteRegistryItem", string.Format("unrecognized registry value type \"{0}\"", valueType));
            }
            //write registry value
            try
            {
                // A null value means no data was produced, so nothing is written and nothing is
                // logged.
                if (dataToSave == null)
                    return;
                // The value name is decoded only here, just before the write.
                if (!string.IsNullOrEmpty(itemName))
                    itemName = MigrateRegistryUtility.EntityRefToPunctuaton(itemName);
                // The kind passed is the parsed one, so the data type chosen in the switch has to
                // match it.
                SystemRegistry.SetValue(parentKey, itemName, dataToSave, valueType);

                // The log shows the data actually written for string kinds, the tokens joined with
                // the full separator for multi-strings, and the original text for the other kinds.
                string strValueTmp = value;
                if (valueType == RegistryValueKind.String || valueType == RegistryValueKind.ExpandString)
                {
                    strValueTmp = dataToSave.ToString();
                }
                else if(valueType == RegistryValueKind.MultiString)
                {
                    strValueTmp = string.Join(ZwXMLWin.SystemRegisterDeserializer.s_strMutiStringSpliter, dataToSave as string[]);
                }
                ctx.LogMedia.RecordRegOperation(string.Format("ParentKey:{0},Name:{1},Value:{2}", parentKey.ToString(), itemName, MigrateRegistryUtility.EntityRefToPunctuaton(strValueTmp)));
            }
            catch(Exception ex)
            {
                // Write and log failures go to the shared handler and are not thrown to the
                // caller.
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
            
        }

        /// <summary>
        /// Deletes the current language's subkey, with all its descendants, under the product
        /// version's root key.
        /// </summary>
        public static void DeleteRegistry(ZaldeLixMigrateContext ctx)
        {
            //SELECT langauge registry path
            string regLagMsg = ctx.ZaldeLixProductVerRegistryRootEntry(ctx.CurrentVersion);//"Software\\EVNOTEC\\ZALDELIX-2018\\4.7\\C0804"
            // Without a root entry there is nothing to delete, so the failure is logged and the
            // method returns.
            if (string.IsNullOrEmpty(regLagMsg))
            {
                ctx.LogMedia.RecordError("unable to find Root Entry path in system registry");
                return;
            }
            // Backslashes at the ends are trimmed so that the language name can be appended with a
            // single separator.
            regLagMsg = regLagMsg.Trim('\\');

            try
            {
                regLagMsg = MigrateRegistryUtility.EntityRefToPunctuaton(regLagMsg);
                // The root is opened with createIfNotExist set to true.
                RegistryKey rootKey = SystemRegistry.OpenRegistry(regLagMsg, isOpenWrite: false, createIfNotExist: true);
                if (rootKey == null)
                {
                    ctx.LogMedia.RecordError(string.Format("unable to access registry entry: \"{0}\"", regLagMsg));
                    return;
                }
                string prolanName = ctx.CurrentLanguage.ToString();
                // The language enum name, with '_' changed to '-', is used as the subkey name; for
                // example, A_B becomes A-B.
                prolanName = prolanName.Replace('_', '-'); ;//(zh-cn)
                string regValueDayedit = regLagMsg + "\\" + prolanName;
               
                RegistryKey dayedit = SystemRegistry.OpenRegistry(regValueDayedit, isOpenWrite:false, createIfNotExist: true);
                if(dayedit != null)
                    rootKey.DeleteSubKeyTree(prolanName, throwOnMissingSubKey: true);
                rootKey.Close();
            }
            catch (Exception ex)
            {
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }

        /// <summary>
        /// Returns the name of the current profile, read from the default (unnamed) value of the
        /// given Profiles key.
        /// </summary>
        public static string GetCurrentProfileName(ZaldeLixMigrateContext ctx, string path)
        {
            // An empty path gives an empty string without touching the registry.
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            RegistryKey ProfilesRootRegistryKey = SystemRegistry.OpenRegistry(path, isOpenWrite: true, createIfNotExist: false);
            // A missing Profiles key throws the exception type that says the product must have
            // been run at least once.
            if (ProfilesRootRegistryKey == null)
                throw new ZwCADMustHaveBeenRunAtLeastOnce(ctx.CurrentDisplayName);
            // The "as" cast gives null when the default value is absent or is not a string.
            string curProfileName = ProfilesRootRegistryKey.GetValue("") as string;
            return curProfileName;
        }

        /// <summary>
        /// Makes sure every source profile name exists as a key in the target version by cloning an
        /// existing profile, and then sets the current profile.
        /// </summary>
        public static void ProfilesPreMigration(ZaldeLixMigrateContext ctx,List<string> fromProfiles, string CurrentProfileName)
        {
            string[] currentProfiles = ctx.Profiles.ProfilesName;

            // The method returns when the target has no profiles, because a profile to clone from
            // is needed below.
            if (currentProfiles.Length == 0)
                return;

            List<string> needMigProfiles = new List<string>();

            foreach (string fromUser in fromProfiles)
            {
                // Names already in the target are skipped. The comparison is case-sensitive.
                if (!currentProfiles.Contains<string>(fromUser))
                    needMigProfiles.Add(fromUser);
            }
          
            // When a "Default" profile exists, it is first copied to "<display name>-Default"; for
            // example, display name "App" gives "App-Default".
            string userTemplate = string.Empty;
            string userTemplatePrefix = ctx.CurrentDisplayName + "-";
            if (currentProfiles.Contains<string>("Default"))
                userTemplate = userTemplatePrefix + "Default";
           
            string path = ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage);//Software\\EVNOTEC\\GCAD-2018\\2.0.0\\[A-Z|-]+\\Profiles
            try
            {
                // The Profiles key must already exist. When it does not, the exception thrown is
                // caught below and passed to the handler.
                RegistryKey ProfilesRootRegistryKey = SystemRegistry.OpenRegistry(path, isOpenWrite: false, createIfNotExist: false);
                if (ProfilesRootRegistryKey == null)
                    throw new ZwCADMustHaveBeenRunAtLeastOnce(ctx.CurrentDisplayName);

                bool success = true;
                //copy and rename
                if (!string.IsNullOrEmpty(userTemplate))
                {
                    // Any failed copy throws, which stops all later copies and leaves the current
                    // profile unchanged.
                    success = SystemRegistry.CopyAndRenameKey(ProfilesRootRegistryKey, "Default", userTemplate);
                    if (!success)
                        throw new Exception("Failed to add new profiles to the new version!");
                }

                // Reads the current profile from the same Profiles key and uses it as the source
                // to clone from.
                string copyNameFrom = GetCurrentProfileName(ctx, path);//"" = current-profile
                // When the current profile name is not among the listed profiles, including when
                // it is null, "Default" is used, or the first listed profile if there is no
                // "Default".
                if (!currentProfiles.Contains<string>(copyNameFrom))
                {
                    if (currentProfiles.Contains<string>("Default"))
                        copyNameFrom = "Default";
                    else
                        copyNameFrom = currentProfiles[0];
                }
                

                for (int i = 0; i < needMigProfiles.Count; i++)
                {
                    // Each missing profile is created as a copy of the chosen source, so it starts
                    // with that profile's settings.
                    success = SystemRegistry.CopyAndRenameKey(ProfilesRootRegistryKey, copyNameFrom, needMigProfiles[i]);
                    if (!success)
                        throw new Exception("Failed to add new profiles to the new version!");
                }
                
                //current-profile
                ProfilesRootRegistryKey.SetValue("", CurrentProfileName);

            }
            catch (Exception ex)
            {
                // Failures from the registry work and the profile check are passed to the handler
                // and are not thrown.
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }
        }
        /// <summary>
        /// 将BasicSetup中清理后如果新版本注册表中没有路径则从BasicSetup中获取值添置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="configDoc">用于判断新版本中路径配置属性是否需要配置</param>
        public static void SetRegisterFromConfig(ZaldeLixMigrateContext ctx, XmlDocument configDoc)
        {
            // For each configured item, writes a default path value into the Default profile when
            // the new version has no string value there.
            if (configDoc == null)
                return;
            try
            {
                // The path ends with a backslash, so each item's parent path can be appended
                // directly.
                string path = ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage) + "\\Default\\";

                // The handle expands environment-variable placeholders in default locations, using
                // the folders for the current version and language.
                ZwEnvironmentVarHandle handle = new ZwEnvironmentVarHandle(MigrateFileUtility.GetZwEnvironmentVariablesFolders(ctx, ctx.CurrentVersion, ctx.CurrentLanguage));
                XmlNodeList items = configDoc.GetElementsByTagName("MigItem");
                foreach (XmlNode item in items)
                {
                    XmlNode moduleNoed = item.SelectSingleNode("Module");
                    // Only MigItem nodes with a Module child are processed.
                    if (moduleNoed == null)
                        continue;
                    // Each processed item must have a SrcRegKey child. Otherwise an exception is
                    // thrown that is caught below, and the remaining items are not processed.
                    string regKey = item.SelectSingleNode("SrcRegKey").InnerText;
                    // Splits at the last backslash. A key with no backslash, or with one only at
                    // index 0, is skipped, so the value always has a parent path.
                    int pos = regKey.LastIndexOf($@"\");
                    if (pos < 1)
                    {
                        continue;
                    }
                    // For example, "A\B\Name" gives the value name "Name" and the key path
                    // "...\Default\A\B".
                    string keyName = regKey.Substring(pos + 1);
                    string keyPath = path + regKey.Substring(0, pos);
                    RegistryKey key = SystemRegistry.OpenRegistry(keyPath, false, true);
                    // A value that exists but is not a string also counts as missing, and it is
                    // overwritten as a String.
                    string value = key.GetValue(keyName) as string;
                    if (value == null)
                    {
                        // Items with no DefaultLocation are left unset, and their key is closed
                        // before the loop moves on.
                        XmlNode defaultNoed = item.SelectSingleNode("DefaultLocation");
                        if (defaultNoed == null)
                        {
                            key.Close();
                            continue;
                        }
                        // Placeholders in the default location are expanded through the
                        // environment-variable handle.
                        string newValue = handle.Replace(defaultNoed.InnerText);
                        // The language placeholder is replaced with the language name, with '_'
                        // changed to '-'.
                        if (newValue!= null && !(-1== newValue.IndexOf("_CURLAN_", StringComparison.CurrentCultureIgnoreCase)))
                            newValue = newValue.Replace("_CURLAN_", ctx.CurrentLanguage.ToString().Replace('_', '-'));
                        key.SetValue(keyName, newValue, RegistryValueKind.String);
                        
                    }
                    // Each key is closed before the next item, whether or not a value was written.
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining items and is passed to the handler.
                ExceptionHandlerUtility.HandleSysException(ctx, ex);
            }

        }
    }
}
