/*
 * Describes an event on a type under construction and defines its accessor methods on the owner
 * while the event is being created. The add and remove accessors each take one "value" parameter
 * of the event's delegate type. A raise method is defined only when the delegate type yields
 * delegate information, and it copies that delegate's return and parameter types. The given method
 * attributes go only to these accessors, while the event itself always reports
 * EventAttributes.None and no custom attributes.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.Text;
using System;
using System.Linq;
using System.Reflection;
namespace PelsaVan.Reflection
{
    internal partial class ClrCodeEvent : EventInfo
    {
        private readonly MethodInfo _add;
        private readonly string _name;
        private readonly Type _owner;
        private readonly MethodInfo _raise;
        private readonly MethodInfo _remove;
        private readonly Type _type;

        public ClrCodeEvent(Type owner, string name, MethodAttributes attributes, Type type)
        {
            PelsaVan.Checker.ArgumentNotNull(owner, 1, null);
            PelsaVan.Checker.ArgumentNotNull(name, 1, null);
            PelsaVan.Checker.ArgumentNotNull(type, 1, null);

            _owner = owner;
            _name = name;
            _type = type;
            // For an event named "Changed", this line defines "add_Changed" and the next defines
            // "remove_Changed", each with null passed as the return type.
            _add = _owner.DefineMethod("add_" + _name, attributes, null, type.ToParameter("value"));
            _remove = _owner.DefineMethod("remove_" + _name, attributes, null, type.ToParameter("value"));
            var _info = DelegateInfo.FromDelegateType(type);
            // When FromDelegateType yields null, _raise stays null, so GetRaiseMethod returns
            // null.
            if (_info != null)
            {
                // The raise method is named "On" plus the event name, and each delegate parameter
                // is named from its index through ToExcelColumnLabel, lowercased.
                _raise = _owner.DefineMethod("On" + _name, attributes, null, _info.Return, _info.Parameters.Indexed().Select(pair => pair.Element.ToParameter(pair.Index.ToExcelColumnLabel().ToLower())).ToArray());
            }
        }

        #region Name
        public override string Name { get { return _name; } }
        public override EventAttributes Attributes { get { return System.Reflection.EventAttributes.None; } }
        #endregion

        #region Type
        public override Type EventHandlerType { get { return _type; } }
        public override Type DeclaringType { get { return _owner; } }
        public override Type ReflectedType { get { return DeclaringType; } }
        #endregion

        #region Methods
        /// <summary>
        /// All three getters ignore nonPublic, so each accessor comes back whatever its visibility.
        /// </summary>
        public override MethodInfo GetAddMethod(bool nonPublic) { return _add; }
        public override MethodInfo GetRaiseMethod(bool nonPublic) { return _raise; }
        public override MethodInfo GetRemoveMethod(bool nonPublic) { return _remove; }
        #endregion

        #region Attributes
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[] { }; }
        public override object[] GetCustomAttributes(bool inherit) { return new object[] { }; }
        public override bool IsDefined(Type attributeType, bool inherit) { return false; }
        #endregion
    }
}
