using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract partial class Matrix<T>
        : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection, IDimension, ITensor<T>
    {
    }
}
