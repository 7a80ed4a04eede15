/*
 * Keeps a migration log as an in-memory XML document and writes it to a Unicode file on Flush.
 * ReinitLogDoc builds a MigLog root with Operations, OEMOperations, Events, Failures and Errors
 * containers, and the Record methods append child elements under them; events, warnings and errors
 * also set a fault flag. Noise and SystemNoise show a message box, log the exception and turn the
 * clicked button into ignore or abort. Registry and failed-operation messages are held in lists
 * and only become operation records on Flush, or for registry entries when IsOEM changes, so Flush
 * belongs after all recording.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

using ZwBase;
using ZwXML;
using ZwXMLWin;

namespace WelroVex
{
    /// <summary>
    /// 迁移记录器接口实现类
    /// 用于将迁移过程记录到一个日志中去
    /// </summary>
    public class ZwMigrateReporter : IZwMigrateReporter, IExceptionMedia, IDisposable
    {
        /// 日志信息对象
        private Document m_logDoc = null;

        /// 根下事件记录
        private Element m_logEvent = null;

        /// 根下失败记录
        private Element m_logFailure = null;

        /// 根下故障记录
        private Element m_logError = null;

        /// 是否已记录事件、失败或错误
        private bool m_hasFault = false;

        /// 根下操作记录
        private Element m_logOperation = null;

        /// 根下OEM操作记录
        private Element m_logOEMOperation = null;

        /// 是否是OEM
        private bool m_IsOEM = false;

        /// 获取或者设置是否是OEM
        /// 若从OEM->原始工具，则重置注册表操作记录
        public bool IsOEM
        {
            get
            {
                return m_IsOEM;
            }
            set
            {
                // The flush runs before m_IsOEM changes, so pending registry entries land under
                // the container of the old mode. Setting the same value keeps the buffer.
                if (value != m_IsOEM)
                {
                    FlushRegOperations();
                }
                m_IsOEM = value;
            }
        }

        /// 注册表信息
        private List<string> RegOperationInfos = new List<string>();

        /// 失败操作信息
        private List<string> RegOperationFailInfos = new List<string>();

        /// <summary>
        /// ZwMigrateReporter构造函数
        /// </summary>
        public ZwMigrateReporter()
        {
            // The Record methods call m_logDoc without a null check, so the document and its
            // containers must exist before any of them runs.
            ReinitLogDoc();
        }

        #region IMigrateReporter接口方法

        /// <summary>
        /// 通报系统异常
        /// </summary>
        /// <param name="se">系统异常</param>
        /// <returns>返回对异常处理的结果</returns>
        public ExceptionResult SystemNoise(Exception se)
        {
            // Thrown before any prompt or logging, so a null exception leaves the log untouched.
            if (null == se)
                throw new InvalidArgException(GetType().FullName, "Noise", "null exception 'e'");

            // Exceptions that also implement IException go to Noise, which gives the OK/Cancel
            // prompt and logs by fault level instead of always as an error.
            IException e = se as IException;
            if (null != e)
                return Noise(e);

            string str = string.Format("An system exception has occured.\nDiscription:\n{0}\n", se.Message);

            // The box has only an OK button, so the usual result is OK, which maps to ignore. The
            // message is logged as an error whatever the user clicks.
            MessageBoxResult result = MessageBoxUtility.MsgBox(str, MigResourceUtil.GetString("WelroVex"), MessageBoxButton.OK, MessageBoxImage.Warning);
            RecordError(se.Message);

            // Any result other than OK or Yes, including No, maps to abort.
            switch (result)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return ExceptionResult.eResIgnore;
                case MessageBoxResult.No:
                    return ExceptionResult.eResAbort;
                default:
                    return ExceptionResult.eResAbort;
            }
        }

        /// <summary>
        /// 通报异常
        /// </summary>
        /// <param name="e">异常</param>
        /// <returns>返回对异常处理的结果</returns>
        public ExceptionResult Noise(IException e)
        {
            if (null == e)
                throw new InvalidArgException(GetType().FullName, "Noise", "null exception 'e'");

            //	给出错误提示信息
            string str = string.Format("{0}",
                string.Format(
                    MigResourceUtil.GetString("ExceptionPrompt"),
                    /*0 ends*/"\n",
                    /*1 ends*/"\n" + e.Description + "\n",
                    /*2 ends*/MigResourceUtil.GetString("OKButton"),
                    /*3 ends*/MigResourceUtil.GetString("CancelButton")));

            // OK maps to ignore. Cancel matches no case, so it falls through to the final abort.
            MessageBoxResult result = MessageBoxUtility.MsgBox(str, MigResourceUtil.GetString("WelroVex"),
                MessageBoxButton.OKCancel, MessageBoxImage.Error);

            //记录异常
            RecordSilently(e);

            switch (result)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return ExceptionResult.eResIgnore;
                case MessageBoxResult.No:
                    return ExceptionResult.eResAbort;
            }
            return ExceptionResult.eResAbort;
        }

        /// <summary>
        /// 安静的记录一条异常，不弹出提示信息
        /// </summary>
        /// <param name="e">异常</param>
        public void RecordSilently(IException e)
        {
            // Used only by the fallback branch as the element tag.
            string tagName = null;
            // Event, Warning and Error go through the Record methods, which skip empty
            // descriptions and set the fault flag. Critical and any other level are added straight
            // under the root as "Unkown", with no empty check and without setting m_hasFault.
            switch (e.Level)
            {
                case FaultLevel.Event:
                    RecordEvent(e.Description);
                    break;
                case FaultLevel.Warning:
                    RecordWarning(e.Description);
                    break;
                case FaultLevel.Error:
                    RecordError(e.Description);
                    break;
                case FaultLevel.Critical:
                default:
                    {
                        tagName = "Unkown";
                        m_logDoc.AddElement(tagName, m_logDoc.GenerateReasonableId(), null, e.Description, m_logDoc.Root);
                    }
                    break;
            }
        }

        /// <summary>
        /// 记录一条事件
        /// </summary>
        /// <param name="message">事件消息</param>
        public void RecordEvent(string message)
        {
            // Null or empty messages are dropped and leave the fault flag unchanged.
            if (string.IsNullOrEmpty(message))
                return;

            // ReinitLogDoc normally creates this container already. It is rebuilt here only if the
            // field is null.
            if (null == m_logEvent)
                m_logEvent = m_logDoc.AddElement("Events", m_logDoc.GenerateReasonableId(), null, "Properties", "Events", null, null, m_logDoc.Root);

            m_logDoc.AddElement("Event", m_logDoc.GenerateReasonableId(), null, message, m_logEvent);
            // Even plain events count as faults, so a single event makes Flush write the failure
            // result.
            m_hasFault = true;
        }

        /// <summary>
        /// 记录一条失败
        /// </summary>
        /// <param name="message">失败信息</param>
        public void RecordWarning(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // Lazily recreated like the Events container. The same empty-message rule applies.
            if (null == m_logFailure)
                m_logFailure = m_logDoc.AddElement("Failures", m_logDoc.GenerateReasonableId(), null, "Properties", "Failures", null, null, m_logDoc.Root);

            m_logDoc.AddElement("Failure", m_logDoc.GenerateReasonableId(), null, message, m_logFailure);
            // A recorded warning switches the final Result to the failure text.
            m_hasFault = true;
        }

        /// <summary>
        /// 报告错误
        /// </summary>
        /// <param name="message">错误消息</param>
        public void RecordError(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // Errors follow the same pattern as events and warnings.
            if (null == m_logError)
                m_logError = m_logDoc.AddElement("Errors", m_logDoc.GenerateReasonableId(), null, "Properties", "Errors", null, null, m_logDoc.Root);

            m_logDoc.AddElement("Error", m_logDoc.GenerateReasonableId(), null, message, m_logError);
            m_hasFault = true;
        }

        /// <summary>
        /// 报告操作
        /// </summary>
        /// <param name="message">操作消息</param>
        /// <param name="name">记录名称</param>
        public void RecordOperation(string message, string name = "Operation")
        {
            if (string.IsNullOrEmpty(message))
                return;

            // The message is passed through Rules.PunctuatonToEntityRef before it is stored. The
            // event, warning and error paths skip this step.
            message = Rules.PunctuatonToEntityRef(message);

            if (null == m_logOperation)
                m_logOperation = m_logDoc.AddElement("Operations", m_logDoc.GenerateReasonableId(), null, "Properties", "Operations", null, null, m_logDoc.Root);

            if (null == m_logOEMOperation)
                m_logOEMOperation = m_logDoc.AddElement("OEMOperations", m_logDoc.GenerateReasonableId(), null, "Properties", "OEMOperations", null, null, m_logDoc.Root);

            // The current IsOEM value picks the container. The name parameter sets the element
            // tag, for example "WriteRegistry" or "OperationFail" from the flush helpers.
            // Operation records never set m_hasFault.
            m_logDoc.AddElement(name, m_logDoc.GenerateReasonableId(), null, message, IsOEM ? m_logOEMOperation : m_logOperation);
        }

        /// <summary>
        /// 记录注册表操作信息
        /// </summary>
        /// <param name="message">操作消息</param>
        public void RecordRegOperation(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // The entry is stored as three comma-separated fields: a localized label, the app's
            // current operation name and the message. The operation name is captured at record
            // time, not at flush time.
            RegOperationInfos.Add(MigResourceUtil.GetString("MDLGUserProfiles") + "," + ZwMigratorApp.GetMigApp().Operation.ToString() + "," + message);
        }

        /// <summary>
        /// 刷新注册信息操作记录
        /// </summary>
        private void FlushRegOperations()
        {
            // Each buffered entry becomes a WriteRegistry element under the container IsOEM
            // currently selects. Clearing afterwards keeps a later flush from writing the entries
            // twice.
            RegOperationInfos.ForEach(p => RecordOperation(p, "WriteRegistry"));
            RegOperationInfos.Clear();
        }

        /// <summary>
        /// 记录失败的操作
        /// </summary>
        /// <param name="message">错误消息</param>
        public void RecordFailOperation(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            RegOperationFailInfos.Add(message);
        }

        /// <summary>
        /// 刷新失败记录
        /// </summary>
        private void FlushFailOperations()
        {
            // Failed operations are written as OperationFail elements under the container the
            // current IsOEM selects. The list is then emptied.
            RegOperationFailInfos.ForEach(p => RecordOperation(p, "OperationFail"));
            RegOperationFailInfos.Clear();
        }

        /// <summary>
        /// 将内存中的记录刷新到日志文件
        /// </summary>
        /// <param name="logFileName">日志文件名</param>
        public void Flush(string logFileName)
        {
            try
            {
                // The Result text depends only on events, warnings and errors. The buffered
                // operations flushed below never change m_hasFault.
                if (m_hasFault)
                    // 说明有失败，或有错误
                    m_logDoc.AddElement("Result", m_logDoc.GenerateReasonableId(), "", string.Format(MigResourceUtil.GetString("LogFailResult"), Operation2String(ZwMigratorApp.GetMigApp().Operation)), m_logDoc.Root);
                else // 说明操作执行成功，无失败和错误
                    m_logDoc.AddElement("Result", m_logDoc.GenerateReasonableId(), "", string.Format(MigResourceUtil.GetString("LogSuccessResult"), Operation2String(ZwMigratorApp.GetMigApp().Operation)), m_logDoc.Root);

                // Failed operations are written before registry operations, and both only after
                // the Result element has been added.
                FlushFailOperations();// 刷新失败记录
                FlushRegOperations();// 刷新注册表记录
                // Encoding.Unicode writes the file as UTF-16.
                XMLFileSerializer serializer = new XMLFileSerializer(Encoding.Unicode, logFileName);
                m_logDoc.Serialize(serializer);
            }
            catch (ZwException e)
            {
                // A ZwException from building or serializing is shown and logged through Noise,
                // but only into the in-memory document, since the write did not finish. Other
                // exception types propagate to the caller.
                Noise(e);
            }
        }

        /// <summary>
        /// 重置记录信息
        /// </summary>
        public void ResetRecord()
        {
            // Discards every in-memory record and clears the fault flag. The registry and
            // failed-operation buffers are not cleared.
            ReinitLogDoc();
        }

        #endregion IMigrateReporter接口方法

        #region IDisposable 成员

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Releases the document now. The false path used by derived classes disposes nothing
            // here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 实际的释放资源的函数
        /// </summary>
        /// <param name="disposing">是否释放外部托管资源</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed document is released. After this m_logDoc stays null until
            // ReinitLogDoc runs again.
            if (disposing)
            {
                if (null != m_logDoc)
                {
                    m_logDoc.Dispose();
                    m_logDoc = null;
                }
            }
        }

        #endregion IDisposable 成员

        #region 私有工具方法

        /// <summary>
        /// 重新初始化记录文档
        /// </summary>
        protected void ReinitLogDoc()
        {
            // The previous document is disposed before it is replaced.
            if (null != m_logDoc)
                m_logDoc.Dispose();

            // A fresh document drops every earlier record, and resetting the flag makes the next
            // Flush report success unless new faults arrive.
            m_logDoc = new Document(new ValidatorFactory());
            m_hasFault = false;
            // The first element is added without a parent. Every container below attaches to
            // m_logDoc.Root.
            m_logDoc.AddElement("MigLog", m_logDoc.GenerateReasonableId(), null, null, null);
            m_logOperation = m_logDoc.AddElement("Operations", m_logDoc.GenerateReasonableId(), null, "Properties", "Operations", null, null, m_logDoc.Root);
            m_logOEMOperation = m_logDoc.AddElement("OEMOperations", m_logDoc.GenerateReasonableId(), null, "Properties", "OEMOperations", null, null, m_logDoc.Root);
            m_logEvent = m_logDoc.AddElement("Events", m_logDoc.GenerateReasonableId(), null, "Properties", "Events", null, null, m_logDoc.Root);
            m_logFailure = m_logDoc.AddElement("Failures", m_logDoc.GenerateReasonableId(), null, "Properties", "Failures", null, null, m_logDoc.Root);
            m_logError = m_logDoc.AddElement("Errors", m_logDoc.GenerateReasonableId(), null, "Properties", "Errors", null, null, m_logDoc.Root);
        }

        /// <summary>
        /// 操作枚举变量的字符串描述
        /// </summary>
        /// <param name="operation">操作变量</param>
        /// <returns>操作的字符串描述</returns>
        protected string Operation2String(AppOperation operation)
        {
            // Export, Import and Migrate map to localized words. Any other value returns null,
            // which string.Format in Flush inserts as an empty string.
            switch (operation)
            {
                case AppOperation.Export:
                    return MigResourceUtil.GetString("Exporting");

                case AppOperation.Import:
                    return MigResourceUtil.GetString("Importing");

                case AppOperation.Migrate:
                    return MigResourceUtil.GetString("Migrating");
            }
            return null;
        }

        #endregion 私有工具方法
    }
}// namespace WelroVex
