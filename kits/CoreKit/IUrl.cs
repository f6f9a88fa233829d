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
    public interface IUrl
    {
        IUrl ToPathOnly();
        string ToFileSystemPath();
        string Name { get; }
        bool DoesFileExist();
        IUrl ToRelative(IUrl baseUrl);
        Url ToUrl();
        Url ToAbsolute(IUrl baseUrl);
        IUrl ToFolder();
        string PlainPath { get; }
        string Fragment { get; }
        string Extension { get; }
        string NameWithoutExtension { get; }
        string GetFileName();
        string GetFileNameAndExtension();
        bool EqualsPlainNoCase(IUrl other);
        bool HasExtensionIn(string extensions);
        bool IsHttp { get; }
        bool IsPrefixOf(IUrl other);
        IUrl AddFolder(string name);
        IUrl AddFile(string name);
        IUrl AddFile(string name, string extension);
    }
}
