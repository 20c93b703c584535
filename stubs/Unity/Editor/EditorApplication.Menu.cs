// Stand-in for Unity's editor menu (UnityEditor): [MenuItem] methods run by their path through EditorApplication.ExecuteMenuItem.
using System;
using System.Reflection;
using UnityEngine.UIElements;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItemAttribute : Attribute
    {
        public string menuItem;

        public MenuItemAttribute(string itemName) { menuItem = itemName; }
    }

    public static partial class EditorApplication
    {
        // Runs the static [MenuItem] method with that path; false when no loaded assembly has one.
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            foreach (var type in LoadedTypes.UnityTypes())
            {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.GetParameters().Length != 0) continue;
                    foreach (var item in method.GetCustomAttributes<MenuItemAttribute>(false))
                    {
                        if (item.menuItem != menuItemPath) continue;
                        EditorMessages.Invoke(method, null);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
