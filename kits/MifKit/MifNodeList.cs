using System.Collections.Generic;

namespace TELTATRO.MifKit
{
    /// <summary>The child statements of a <see cref="MifNode"/>.</summary>
    public class MifNodeList : List<MifNode>
    {
    }
}
