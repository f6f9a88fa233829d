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
    public class Url : IUrl
    {
        public Url(string url) { }
        public Url(IUrl url) { }
        public Url(IUrl folder, string fileName) { }
        public Url(string url, UrlParseOptions options) { }
        public Url(string url, UrlParseOptions options, UriKind kind) { }
        public static string ToSafe7BitAsciiFilename(string name) { throw new NotImplementedException(); }
        public IUrl ToPathOnly() { throw new NotImplementedException(); }
        public string ToFileSystemPath() { throw new NotImplementedException(); }
        public string Name { get; }
        public bool DoesFileExist() { throw new NotImplementedException(); }
        public IUrl ToRelative(IUrl baseUrl) { throw new NotImplementedException(); }
        public Url ToUrl() { throw new NotImplementedException(); }
        public Url Duplicate() { throw new NotImplementedException(); }
        public Url ToAbsolute(IUrl baseUrl) { throw new NotImplementedException(); }
        public IUrl ToFolder() { throw new NotImplementedException(); }
        public string PlainPath { get; }
        public string Fragment { get; set; }
        public string PlainFragment { get; set; }
        public string Extension { get; set; }
        public string NameWithoutExtension { get; }
        public string Scheme { get; }
        public bool IsEmpty { get; }
        public bool IsExternalFile { get; }
        public string GetFileName() { throw new NotImplementedException(); }
        public string GetFileNameAndExtension() { throw new NotImplementedException(); }
        public void SetFileName(string name) { throw new NotImplementedException(); }
        public void SetFileNameAndExtension(string name) { throw new NotImplementedException(); }
        public bool EqualsPlainNoCase(IUrl other) { throw new NotImplementedException(); }
        public bool HasExtensionIn(string extensions) { throw new NotImplementedException(); }
        public bool IsHttp { get; }
        public bool IsPrefixOf(IUrl other) { throw new NotImplementedException(); }
        public IUrl AddFolder(string name) { throw new NotImplementedException(); }
        public IUrl AddFile(string name) { throw new NotImplementedException(); }
        public IUrl AddFile(string name, string extension) { throw new NotImplementedException(); }
    }
}
