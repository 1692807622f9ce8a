using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract partial class Matrix<T>
    {
        public abstract partial class SingularValueDecomposed : PelsaVan.ComponentModel.PelsaVanCore.NonElement
        {
            public partial class Dim<TDI, TDJ> : SingularValueDecomposed
                where TDI : Dimension.NotStaticOne
                where TDJ : Dimension.NotStaticOne
            {
            }
        }
    }
}
