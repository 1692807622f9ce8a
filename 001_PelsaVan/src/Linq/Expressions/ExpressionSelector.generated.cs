/*
 * Maps an expression tree node to a result of type T by routing it, by its runtime node class, to
 * one protected virtual hook per kind. SelectCore is the single entry point: it tests the node
 * against the listed expression classes and calls the matching Select method, and anything not
 * listed falls to SelectExtension. Every hook here returns this.Default, so a subclass overrides
 * only the kinds it cares about and the rest yield that default. Lambdas go through reflection so
 * their hook receives a strongly typed Expression<TFunc>.
 */
using System;
using System.Reflection;
using PelsaVan;
using System.Linq.Expressions;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Linq.Expressions
{
    public abstract partial class ExpressionSelector<T> : NonElement 
         
    {
        /// <summary>
        /// Passes the node through TypeInference.Cache and then through a TypeSwitch chain with one
        /// Case per node class, ending in Default, which hands the untouched node to
        /// SelectExtension; whatever the chosen hook returns is returned unchanged.
        /// </summary>
        protected T SelectCore(Expression node)
        {
            
            // For a lambda, cast.Type is its delegate type, e.g. Func<int,int> for x => x + 1, so
            // SelectLambda<Func<int,int>> is built and invoked on this with the node. Invoke
            // dispatches virtually, so a subclass override runs, but any exception it throws
            // arrives wrapped in TargetInvocationException. The lookup by name needs exactly one
            // non-public instance method called SelectLambda.
            return TypeInference.TypeSwitch(TypeInference.Cache(node)).Case<UnaryExpression, T>(cast=>SelectUnary(cast)).Case<BinaryExpression>(cast=>SelectBinary(cast)).Case<ConditionalExpression>(cast=>SelectConditional(cast)).Case<ConstantExpression>(cast=>SelectConstant(cast)).Case<DefaultExpression>(cast=>SelectDefault(cast)).Case<ParameterExpression>(cast=>SelectParameter(cast)).Case<IndexExpression>(cast=>SelectIndex(cast)).Case<MemberExpression>(cast=>SelectMember(cast)).Case<InvocationExpression>(cast=>SelectInvocation(cast)).Case<MethodCallExpression>(cast=>SelectMethodCall(cast)).Case<BlockExpression>(cast=>SelectBlock(cast)).Case<LoopExpression>(cast=>SelectLoop(cast)).Case<SwitchExpression>(cast=>SelectSwitch(cast)).Case<TryExpression>(cast=>SelectTry(cast)).Case<LambdaExpression>(cast=>(T)typeof(ExpressionSelector<T>).GetMethod("SelectLambda", BindingFlags.Instance | BindingFlags.NonPublic).MakeGenericMethod(cast.Type).Invoke(this, new object[] { node })).Case<GotoExpression>(cast=>SelectGoto(cast)).Case<LabelExpression>(cast=>SelectLabel(cast)).Case<ListInitExpression>(cast=>SelectListInit(cast)).Case<MemberInitExpression>(cast=>SelectMemberInit(cast)).Case<NewExpression>(cast=>SelectNew(cast)).Case<NewArrayExpression>(cast=>SelectNewArray(cast)).Case<TypeBinaryExpression>(cast=>SelectTypeBinary(cast)).Case<DebugInfoExpression>(cast=>SelectDebugInfo(cast)).Case<DynamicExpression>(cast=>SelectDynamic(cast)).Case<RuntimeVariablesExpression>(cast=>SelectRuntimeVariables(cast)).Default(()=>SelectExtension(node));

        }

        /// <summary>
        /// Every hook below returns this.Default; overriding one changes the result only for nodes
        /// that SelectCore routes to it.
        /// </summary>
        protected virtual T SelectBinary(BinaryExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectBlock(BlockExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectConditional(ConditionalExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectConstant(ConstantExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectDebugInfo(DebugInfoExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectDefault(DefaultExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectDynamic(DynamicExpression node)
        {
            return this.Default;
        }

        /// <summary>
        /// Reached from the Default branch of SelectCore, so it receives every node whose class
        /// matches none of the listed cases.
        /// </summary>
        protected virtual T SelectExtension(Expression node)
        {
            return this.Default;
        }

        protected virtual T SelectGoto(GotoExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectIndex(IndexExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectInvocation(InvocationExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectLabel(LabelExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectListInit(ListInitExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectLoop(LoopExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectMember(MemberExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectMemberInit(MemberInitExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectMethodCall(MethodCallExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectNew(NewExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectNewArray(NewArrayExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectParameter(ParameterExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectRuntimeVariables(RuntimeVariablesExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectSwitch(SwitchExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectTry(TryExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectTypeBinary(TypeBinaryExpression node)
        {
            return this.Default;
        }

        protected virtual T SelectUnary(UnaryExpression node)
        {
            return this.Default;
        }

        /// <summary>
        /// Reached only through the reflective call in SelectCore, which supplies the delegate type
        /// as TFunc; renaming it or adding another overload named SelectLambda breaks that lookup.
        /// </summary>
        protected virtual T SelectLambda<TFunc>(Expression<TFunc> node)
        {
            return this.Default;
        }

        /// <summary>
        /// Sealed, so subclasses cannot change the text; it comes from ToTypeString.
        /// </summary>
        public sealed override String ToString()
        {
            return this.ToTypeString();
        }
    }

   
}
