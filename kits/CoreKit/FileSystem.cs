using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.MifKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlFormatKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.XmlPageKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultCompilerKit;
using ValueType = TELTATRO.MifKit.ValueType;

namespace TELTATRO.CoreKit
{
    public class FileSystem
    {
        public static FileSystem Shared { get; }
        public void CreateDirectory(IUrl folder) { throw new NotImplementedException(); }
        public void DeleteFile(IUrl file) { throw new NotImplementedException(); }
        public UrlList CollectFiles(IUrl folder, string pattern, FileTreeOperation tree, HiddenAttributeOperation hidden) { throw new NotImplementedException(); }
        public bool TrySendFile(string verb, IUrl file) { throw new NotImplementedException(); }
    }
}
