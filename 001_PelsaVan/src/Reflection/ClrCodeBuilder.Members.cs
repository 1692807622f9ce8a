/*
 * Defines the standard value members of the type being emitted, one member per read of Members.
 * The type and a member counter are shared state, and DefiningMembers sets both for the length of
 * a callback. Because DefiningMembers saves and restores the enclosing pair, nested types each run
 * their own sequence.
 */
using System;
using System.Reflection;

namespace PelsaVan.Reflection
{
    public partial class ClrCodeBuilder
    {
        private Type _defining_class;
        private int _defined_members;

        /// <summary>
        /// 获取正在输出的类型的下一个值成员：依次为 Equals(object)、GetHashCode()、operator ==、
        /// operator !=、ToString()。每次读取都前进一个成员。
        /// </summary>
        public MethodInfo Members
        {
            get
            {
                Checker.NotNull(_defining_class);
                var type = _defining_class;
                const MethodAttributes instance = MethodAttributes.Public | MethodAttributes.Virtual;
                const MethodAttributes @static = MethodAttributes.Public | MethodAttributes.Static;
                // The counter is post-incremented. The first read sees 0 and defines Equals,
                // leaving the counter at 1. From the fifth read on, every read falls to default
                // and defines another ToString.
                switch (_defined_members++)
                {
                    case 0: return type.DefineMethod("Equals", instance, typeof(bool), typeof(object).ToParameter("obj"));
                    case 1: return type.DefineMethod("GetHashCode", instance, typeof(int));
                    case 2: return type.DefineMethod("operator ==", @static, typeof(bool), type.ToParameter("left"), type.ToParameter("right"));
                    case 3: return type.DefineMethod("operator !=", @static, typeof(bool), type.ToParameter("left"), type.ToParameter("right"));
                    default: return type.DefineMethod("ToString", instance, typeof(string));
                }
            }
        }

        /// <summary>
        /// 输出类型内淳代码，期间 <see cref="Members"/> 从该类型的第一个值成员开始。
        /// </summary>
        private void DefiningMembers(Type newClass, Action inner)
        {
            // The outer type and count are kept here so that an inner DefiningMembers call does
            // not lose the enclosing type's place in its member sequence.
            var outer_class = _defining_class;
            var outer_members = _defined_members;
            _defining_class = newClass;
            _defined_members = 0;
            try
            {
                inner.Invoke();
            }
            finally
            {
                // The restore runs in finally, so the outer state comes back even when inner
                // throws.
                _defining_class = outer_class;
                _defined_members = outer_members;
            }
        }
    }
}
