/*
 * Declares ModelParameter over ElementValue<IModelParameter>, with parameter, variable and
 * equality interfaces, and the abstract ModelParameterValueDataPair<TParam> over NonElement; both
 * bodies are empty.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
    public class ModelParameter :
        ElementValue<IModelParameter>,
        IModelParameter,
        IModelVariable,
        IEquatable<IModelVariable>,
        IEquatable<IModelParameter>,
        IEqualityComparer<IModelParameter>
    {
    }

    public abstract class ModelParameterValueDataPair<TParam> :
        NonElement
    {
    }
}
