using System;
using System.Linq.Expressions;
using PelsaVan.Numerics;

namespace PelsaVan.Linq.Expressions
{
    partial class ExpressionVisitBottomUpReplacer
    {
        internal abstract partial class ExpressionVisitTopDownTypeConverterCore
        {
            /// <summary>
            /// The delegates come from the operations of <paramref name="to"/>: a binary operation
            /// gives its T-valued form, or else its bool-valued form, and any other one its unary
            /// form; null where the type has none.
            /// </summary>
            protected ExpressionVisitTopDownTypeConverterCore(Type to, ExpressionVisitBottomUpReplacer owner)
            {
                Checker.ArgumentNotNull(to, 1);
                Checker.ArgumentNotNull(owner, 1);
                _to = to;
                _owner = owner;
                _get_delegate = operation => OperationInfoConverter.IsBinary(operation)
                    ? (Delegate)InvokeCalculator("ToBinaryFunc", operation) ?? (Delegate)InvokeCalculator("ToBinaryBooleanFunc", operation)
                    : (Delegate)InvokeCalculator("ToUnaryFunc", operation);
            }

            private Delegate InvokeCalculator(string name, FundamentalFunction operation)
            {
                var method = typeof(NumericCalculator).GetMethod(name, new[] { typeof(FundamentalFunction) });
                return (Delegate)method.MakeGenericMethod(_to).Invoke(null, new object[] { operation });
            }
        }

        /// <summary>
        /// Converts whole trees to one destination type, from the top down.
        /// </summary>
        internal sealed class ExpressionVisitTopDownTypeConverter : ExpressionVisitTopDownTypeConverterCore
        {
            public ExpressionVisitTopDownTypeConverter(Type dest, ExpressionVisitBottomUpReplacer owner) : base(dest, owner) { }

            /// <summary>
            /// A label of the destination type in place of <paramref name="label"/>, kept in the
            /// owner's change list so every use of the label gets the same one. Null stays null.
            /// </summary>
            public LabelTarget VisitLabelTargetConvert(LabelTarget label)
            {
                if (label == null || label.Type == Destination) return label;
                return Add(label, Expression.Label(Destination, label.Name));
            }
        }
    }
}
