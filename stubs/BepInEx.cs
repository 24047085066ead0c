// Stand-in for the BepInEx mod loader: the plug-in base class, its attribute, and the loader's one
// job of adding each plug-in of an assembly to the running game.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }

    public static class Chainloader
    {
        // Each plug-in type, public or not, is found by its attribute and added to a new object.
        public static void LoadPlugins(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                BepInPlugin plugin = type.GetCustomAttribute<BepInPlugin>();
                if (plugin != null && typeof(BaseUnityPlugin).IsAssignableFrom(type)) new GameObject(plugin.Name).AddComponent(type);
            }
        }
    }
}
