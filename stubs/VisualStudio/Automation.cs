// Stands in for Visual Studio: part of the plain host that loads x.doc on Linux (see README).
// Gives the add-in the EnvDTE interfaces of the stand-in's plain objects through RealProxy
// transparent proxies, so each object holds only the members that the add-in calls.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio
{
    /// <summary>
    /// A call on an EnvDTE interface reaches the public member of the same name on the target
    /// (a property getter get_X is the target's property X). An interface result that the target
    /// hands back as a plain object is wrapped in turn.
    /// </summary>
    public sealed class Automation : RealProxy, IRemotingTypeInfo
    {
        private static readonly ConditionalWeakTable<object, object> _proxies = new ConditionalWeakTable<object, object>();
        private readonly object _target;

        private Automation(object target, Type type) : base(type)
        {
            _target = target;
        }

        /// <summary>One target always gives the same proxy, so the add-in can compare references.</summary>
        public static T Wrap<T>(object target)
        {
            return (T)Wrap(target, typeof(T));
        }

        public static object Wrap(object target, Type type)
        {
            if (target == null) return null;
            return _proxies.GetValue(target, t => new Automation(t, type).GetTransparentProxy());
        }

        public string TypeName { get; set; }

        /// <summary>One object may stand for several interfaces, as DTE and DTE2 do.</summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;

            try
            {
                MethodInfo member = method.DeclaringType == typeof(object) ? method : _target.GetType().GetMethod(method.Name, BindingFlags.Public | BindingFlags.Instance);
                if (member == null) throw new NotImplementedException("The Visual Studio stand-in has no " + method.DeclaringType.Name + "." + method.Name + ".");

                object result = member.Invoke(_target, args);
                if (result != null && method.ReturnType.IsInterface && !method.ReturnType.IsInstanceOfType(result))
                {
                    result = Wrap(result, method.ReturnType);
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex is TargetInvocationException ? ex.InnerException : ex, call);
            }
        }
    }
}
