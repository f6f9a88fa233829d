using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>What a target build produced.</summary>
    public class CatapultTargetOutputFile
    {
        public UrlList Files { get; set; }
    }
}
