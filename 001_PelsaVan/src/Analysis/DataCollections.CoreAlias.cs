using System.Linq.Expressions;


using CORE = PelsaVan.Analysis.DataCollections;

namespace PelsaVan.Analysis
{
    /// <summary>
    /// Declares no members; this file refers to it through the CORE alias.
    /// </summary>
    public static partial class DataCollections
    {
    }
}
