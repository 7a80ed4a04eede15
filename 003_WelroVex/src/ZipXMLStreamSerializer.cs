/*
 * Adapts XMLSerializerBase to write an XML tree into one entry of a ZipArchive, using a
 * ZipStreamOutputer as the output target. The outputer creates the entry at construction time. The
 * serializer forwards Encoding to the outputer but refuses changes once writing has started.
 */
using System.IO.Compression;
using System.Text;
using ZwXML;
using ZwXMLWin;

namespace WelroVex
{
    /// <summary>
    /// 本类提供把对XML树结构序列到zip归档压缩流中
    /// </summary>
    public class ZipXMLStreamSerializer : XMLSerializerBase
    {
        private ZipStreamOutputer m_outputer = null;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="compresser">流压缩器</param>
        /// <param name="entry">entry名称，不应为空</param>
        /// <param name="encoding">编码，若未null则不做编码方面的事。XMLStreamSerializer会处理编码问题，因为其会输出编码名称而避免将unicode字符转为“？”</param>
        public ZipXMLStreamSerializer(ZipArchive compresser, string entry, Encoding encoding)
        {
            // A null archive or a null or empty entry name makes the outputer throw here, before
            // the serializer is usable.
            m_outputer = new ZipStreamOutputer(compresser, entry, encoding);
            //Encoding已由ZipStreamOutputer处理并指定
            if(encoding != null)
                m_outputer.Encoding = encoding;
        }

        /// <summary>
        /// Writer
        /// </summary>
        protected override IOutputer Writer
        {
            get
            {
                // All base-class output goes to this single outputer, so every piece of serialized
                // text lands in the entry named at construction.
                return m_outputer;
            }
        }

        /// <summary>
        /// 作为给ZwXML调用，这样ZwXML可能更高效且更稳定。
        /// </summary>
        public override TerminalType Terminal
        {
            get
            {
                return TerminalType.MicrosoftWindows;
            }
        }


        /// <summary>
        /// 序列化的对象不是容器
        /// </summary>
        public override bool IsContainer
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 编码
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                return m_outputer.Encoding;
            }
            set
            {
                // Blocked once IsWritingStarted is true, because the outputer's StreamWriter may
                // already exist with the old encoding. A null value still reaches the outputer,
                // which throws.
                if(IsWritingStarted)
                    throw new ZwBase.IllogicalOperationException(GetType().FullName,
                                                             "Encoding(set)",
                                                             "'Encoding' field Can not be modified while writing");
                m_outputer.Encoding = value;
            }
        }
    }
}
