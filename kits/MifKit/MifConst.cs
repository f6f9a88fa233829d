namespace TELTATRO.MifKit
{
    /// <summary>MIF statement names and file name parts.</summary>
    public static class MifConst
    {
        public static readonly string XRef_Marker_Suffix = ":xref:marker";
        public static readonly string Para_Tag = "Para";
        public static readonly string ParaLine_Tag = "ParaLine";
        public static readonly string PgfTag_Tag = "PgfTag";
        public static readonly string MType_Tag = "MType";
        /// <summary>Suffix of the lock file FrameMaker leaves beside "name.ext".</summary>
        public static readonly string Lock_Extension = ".lck";
        /// <summary>Suffix of FrameMaker's backup files.</summary>
        public static readonly string Backup_FM_Extension = ".backup.fm";
        public static readonly string Fm_Extension = "fm";
    }
}
