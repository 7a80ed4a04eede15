using System;
using System.Reflection;

namespace Plugin.Tests
{
    /// <summary>
    ///     Core (Welnolia.Tormetro.Core) keeps its types internal and grants them to the plug-in, not to these
    ///     tests: the tests reach the few Core members they need by name.
    /// </summary>
    internal static class CoreAccess
    {
        private static readonly Assembly Core = Assembly.Load("Welnolia.Tormetro.Core");

        public static object Instance(string typeName) =>
            Core.GetType("Welnolia.Tormetro.Core." + typeName, true).GetProperty("Instance").GetValue(null);

        public static object New(string typeName, params object[] arguments) =>
            Activator.CreateInstance(Core.GetType("Welnolia.Tormetro.Core." + typeName, true), arguments);

        public static object Call(string typeName, string method, params object[] arguments) =>
            Core.GetType("Welnolia.Tormetro.Core." + typeName, true).GetMethod(method).Invoke(null, arguments);

        public static object Get(object target, string name) => target.GetType().GetProperty(name).GetValue(target);

        /// <summary>Sets a property; an enum property takes its member name.</summary>
        public static void Set(object target, string name, object value)
        {
            var property = target.GetType().GetProperty(name);
            property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, (string)value) : value);
        }

        /// <summary>Signs in through the plug-in's offline login: the code the login screen shows is typed back.</summary>
        public static void SignIn()
        {
            var login = Instance("Login.LoginHelper");
            login.GetType().GetMethod("GetLoginQrcode").Invoke(login, null);
            var code = Get(Get(login, "QrcodeVo"), "id");
            login.GetType().GetMethod("OfflineLogin").Invoke(login, new[] { code });
        }
    }
}
