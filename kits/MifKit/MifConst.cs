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

namespace TELTATRO.MifKit
{
    public static class MifConst
    {
        public static readonly string XRef_Marker_Suffix;
        public static readonly string Para_Tag;
        public static readonly string ParaLine_Tag;
        public static readonly string PgfTag_Tag;
        public static readonly string MType_Tag;
        public static readonly string Lock_Extension;
        public static readonly string Backup_FM_Extension;
        public static readonly string Fm_Extension;
    }
}
