using System.Reflection;
using BepInEx;
using Landfall.TABS;
using MementoPueritiae;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The host's part and no more: the mod loader adds the plug-in, the game starts, frames run
    /// until the plug-in has loaded, then each scene named on the command line loads.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Chainloader.LoadPlugins(Assembly.Load("MementoPueritiae"));
            Loader loader = Object.FindObjectOfType<Loader>();
            for (int i = 0; i < 3; i++) Engine.RunFrame();
            Game.Start();
            for (int i = 0; i < 100 && !loader.assetsBundle; i++) Engine.RunFrame();
            foreach (string scene in args)
            {
                SceneManager.LoadScene(scene);
                for (int i = 0; i < 10; i++) Engine.RunFrame();
            }
        }
    }
}
