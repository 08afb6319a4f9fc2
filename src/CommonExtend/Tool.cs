/*
 * Loads an optional plugin by type name and method name through reflection.
 */
using System;
using System.Reflection;

namespace CommonExtend
{
    public class Tool
    {
        /// <summary>
        /// 创建插件实例；找不到类型或方法时返回 false（插件是可选的）
        /// </summary>
        /// <param name="typeName">类型全名,程序集名</param>
        public static bool CreatePluginInstance(string typeName, string methodName, ref object obj, ref MethodInfo method)
        {
            // Type.GetType returns null here instead of throwing. On false, obj is untouched and
            // method is null. The type needs a public parameterless constructor.
            Type type = Type.GetType(typeName, false);
            method = type?.GetMethod(methodName);
            if (method == null)
            {
                return false;
            }
            obj = Activator.CreateInstance(type);
            return true;
        }
    }
}
