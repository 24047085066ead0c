/*
 * Checks that the plug-in leaves its bundle alone until the game starts, and afterwards loads the
 * bundle and registers its map.
 */
using System.Reflection;
using BepInEx;
using Landfall.TABS;
using MementoPueritiae;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests : GameTest
{
    [Fact]
    public void PluginWaitsForTheGameThenLoadsTheBundleMaps()
    {
        var map = new MapAsset { name = "MEPU_OrigamiPlayground", MapName = "Origami Playground", Entity = { GUID = new DatabaseID(77, 1) } };
        AssetBundle.Build("mementopueritiaeassetsbundle", map);
        Chainloader.LoadPlugins(Assembly.Load("MementoPueritiae"));
        Loader loader = Object.FindObjectOfType<Loader>();
        for (int i = 0; i < 5; i++) Engine.RunFrame();
        Assert.Null(loader.assetsBundle);

        Game.Start();
        for (int i = 0; i < 5; i++) Engine.RunFrame();
        Assert.NotNull(loader.assetsBundle);
        Assert.Same(map, DM.ContentDatabase.Instance().LandfallContentDatabase.GetMapAsset(new DatabaseID(77, 1)));
    }
}
