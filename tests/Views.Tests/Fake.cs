using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Views.Tests
{
    /// <summary>
    /// A test double of one of Core's host interfaces (IDatabase, IPrinter, IJigger ...), which 007 implements
    /// against the CAD host. Core's types are internal to the product's assemblies, so the double is built at run
    /// time: each call is recorded and answered from Answers, else with an empty value.
    /// </summary>
    internal class Fake : RealProxy
    {
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
        public readonly List<string> Calls = new List<string>();
        public readonly Dictionary<string, Delegate> Events = new Dictionary<string, Delegate>();

        public Fake(string coreInterface) : base(Core.Type(coreInterface))
        {
        }

        public object Instance => GetTransparentProxy();

        public void Raise(string eventName, params object[] args) => Events[eventName].DynamicInvoke(args);

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            var args = call.Args;
            Calls.Add(method.Name);
            object result = null;
            if (method.Name.StartsWith("add_"))
            {
                var name = method.Name.Substring(4);
                Events[name] = Delegate.Combine(Events.TryGetValue(name, out var d) ? d : null, (Delegate)args[0]);
            }
            else if (method.Name.StartsWith("remove_"))
            {
            }
            else if (Answers.TryGetValue(method.Name, out var answer))
            {
                result = answer(args);
            }
            else
            {
                result = Empty(method.ReturnType);
            }
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }

        private static object Empty(Type type)
        {
            if (type == typeof(void)) return null;
            if (type == typeof(string)) return string.Empty;
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Array.CreateInstance(type.GetGenericArguments()[0], 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            return null;
        }
    }

    /// <summary>
    /// Reaches Core's and the screens' internal members by name.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Keeps the settings and frame files of the tests apart from a real installation's.
        /// </summary>
        public static void Isolate()
        {
            Core.Call(Core.Type("Common.PathHelper"), "SetProductName", "Tormetro.Views.Tests");
        }
    }

    internal static class Core
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static Type Type(string name) => System.Type.GetType("Welnolia.Tormetro.Core." + name + ", Welnolia.Tormetro.Core", true);

        public static object New(string name, params object[] args) =>
            Activator.CreateInstance(Type(name), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);

        public static object Enum(string name, string member) => System.Enum.Parse(Type(name), member);

        public static object Get(object target, string member)
        {
            var type = target as Type ?? target.GetType();
            var instance = target is Type ? null : target;
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(member, All);
                if (f != null) return f.GetValue(instance);
                var p = t.GetProperty(member, All);
                if (p != null) return p.GetValue(instance, null);
            }
            throw new MissingMemberException(type.Name, member);
        }

        public static void Set(object target, string member, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, All);
                if (f != null) { f.SetValue(target, value); return; }
                var p = t.GetProperty(member, All);
                if (p != null) { p.SetValue(target, value, null); return; }
            }
            throw new MissingMemberException(target.GetType().Name, member);
        }

        public static object Call(object target, string method, params object[] args) => Call(target, method, args, null);

        /// <summary>
        /// Calls the method of that name and arity; a generic method is closed over the given type argument and the
        /// overload whose first parameter takes the first argument is chosen.
        /// </summary>
        public static object Call(object target, string method, object[] args, Type typeArgument)
        {
            var type = target as Type ?? target.GetType();
            var instance = target is Type ? null : target;
            var m = type.GetMethods(All)
                .Where(x => x.Name == method && x.GetParameters().Length == args.Length)
                .Select(x => x.IsGenericMethodDefinition ? x.MakeGenericMethod(typeArgument) : x)
                .First(x => args.Length == 0 || args[0] == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(args[0]));
            try
            {
                return m.Invoke(instance, args);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// A frame block of the given frame size at the given place, as the host's reader would give it.
        /// </summary>
        public static object FrameBlock(double x, double y, double width, double height, long id, string space = "Model")
        {
            var block = New("Entity.FrameBlock", New("Geometry.Point3D", x, y, 0.0), width, height,
                Enum("Entity.Rotation", "Rotation0"), 1.0, id, true);
            Set(block, "Space", space);
            Set(block, "FrameBounds", Rect(x, y, x + width, y + height));
            Set(block, "Frame", Call(Type("Entity.FrameCollection"), "CreateDefaultFrames") is System.Collections.IList frames ? frames[0] : null);
            return block;
        }

        public static object Rect(double x1, double y1, double x2, double y2)
        {
            var rect = New("Geometry.Rectangle");
            Set(rect, "LeftBottom", New("Geometry.Point3D", x1, y1, 0.0));
            Set(rect, "RightTop", New("Geometry.Point3D", x2, y2, 0.0));
            return rect;
        }
    }
}
