/*
 * Keeps the base pack handler's behaviour unchanged, including its handler set, and only adds
 * HandledFiles, a read-only property that returns the base's FileHandled dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;


using ZwBase;

using ZwWinBase.FileSystem;

using WelroVex;

using ZwXML;
using ZwXMLWin;

using Path = System.IO.Path;

using WelroVex.Packers;

namespace EvviBex
{
    class ZwcadPackManifestHandler : PackManifestHandler
    {
        public ZwcadPackManifestHandler(ZwAppConfigZipFilePackerBase packer, ProgressService ProgressSvc):base(packer, ProgressSvc) { }

        public Dictionary<String, String> HandledFiles { get { return FileHandled; } }

        public override void InitializeHandlers()
        {
            base.InitializeHandlers();
        }
    }
}
