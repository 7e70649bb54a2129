using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

/// <summary>
/// Issue 19: analytics, and the build and platform gating, through the game's own classes on the
/// engine stand-in.
/// </summary>
public class AnalyticsAndGatingTests : GameTest
{
    public AnalyticsAndGatingTests()
    {
        AnalyticsStandIn.CustomEvents.Clear();
    }

    // ---------- 1. Analytics ----------

    [Fact]
    public void AnalyticsParser_ParsesAnExportedFileIntoSessionsAndEvents()
    {
        string file = Path.Combine(DataPath, "export.json");
        File.WriteAllLines(file, new[]
        {
            "{\"name\":\"Movement\",\"sessionid\":\"s1\",\"custom_params\":{\"PlayerIndex\":\"0\",\"PlayerPosition\":\"(1.0, 2.0)\"}}",
            "{\"name\":\"Movement\",\"sessionid\":\"s1\",\"custom_params\":{\"PlayerIndex\":\"1\"}}",
            "{\"name\":\"PlayerDeath\",\"sessionid\":\"s2\",\"custom_params\":{\"KillerName\":\"Boss\"}}"
        });

        List<AnalysedSession> sessions = AnalyticsParser.Parse(file);

        Assert.Equal(new[] { "s1", "s2" }, sessions.ConvertAll(session => session.ID));
        List<Dictionary<string, object>> movement = sessions[0].AllCustomInformation["Movement"];
        Assert.Equal(2, movement.Count);
        Assert.Equal("(1.0, 2.0)", movement[0]["PlayerPosition"]);
        Assert.Equal("1", movement[1]["PlayerIndex"]);
        Assert.Equal("Boss", sessions[1].AllCustomInformation["PlayerDeath"][0]["KillerName"]);
    }

    [Fact]
    public void AnalyticsParser_NoFileGivesNoSessionsAndEachParseStartsAfresh()
    {
        string file = Path.Combine(DataPath, "export.json");
        File.WriteAllLines(file, new[] { "{\"name\":\"DashUsed\",\"sessionid\":\"s1\",\"custom_params\":{\"PlayerIndex\":\"0\"}}" });
        List<AnalysedSession> first = AnalyticsParser.Parse(file);
        Assert.Single(first);

        Assert.Empty(AnalyticsParser.Parse(""));
        Assert.Empty(AnalyticsParser.Parse(null));
    }

    // ---------- 2. Build and platform gating ----------

    [Theory]
    [InlineData(true, true, false)]
    [InlineData(false, true, true)]
    [InlineData(true, false, true)]
    public void DisableByBuildVersion_DisablesTheListedComponentsAndObjectOnlyForAnUnmarkedBuild(bool retail, bool full, bool disabled)
    {
        GameObject go = Inactive("Gated");
        MonoBehaviour listed = go.AddComponent<SaveOptionsButton>();
        DisableByBuildVersion gate = go.AddComponent<DisableByBuildVersion>();
        gate.Retail = retail;
        gate.Full = full;
        gate.DisableLocalGameobject = true;
        gate.ConmponentsToDisable.Add(listed);
        gate.ConmponentsToDisable.Add(null);
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal(disabled, !listed.enabled);
        Assert.Equal(disabled, !go.activeSelf);
    }

    [Theory]
    [InlineData(true, true, false)]
    [InlineData(false, true, true)]
    [InlineData(true, false, true)]
    public void DestroyByBuildVersion_RemovesTheObjectOnlyForAnUnmarkedBuild(bool retail, bool full, bool destroyed)
    {
        GameObject go = Inactive("Gated");
        DestroyByBuildVersion gate = go.AddComponent<DestroyByBuildVersion>();
        gate.Retail = retail;
        gate.Full = full;
        go.SetActive(true);

        EngineLoop.RunFrames(2);

        Assert.Equal(destroyed, go == null);
    }

    [Theory]
    [InlineData(false, false, false, true)]
    [InlineData(true, false, false, false)]
    [InlineData(false, true, false, false)]
    [InlineData(false, false, true, true)]
    public void DisableByPlatform_HidesTheObjectAndComponentsWhenWindowsOrGogIsMarked(bool windows, bool gog, bool otherPlatforms, bool shown)
    {
        GameObject go = Inactive("Gated");
        MonoBehaviour listed = go.AddComponent<SaveOptionsButton>();
        DisableByPlatform gate = go.AddComponent<DisableByPlatform>();
        gate.Windows = windows;
        gate.GOG = gog;
        gate.Steam = gate.EpicGames = gate.OSX = gate.PS5 = gate.Switch = otherPlatforms;
        gate.XboxOne = gate.XboxSeriesX = otherPlatforms;
        gate.ConmponentsToDisable.Add(listed);
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal(shown, go.activeSelf);
        Assert.Equal(shown, listed.enabled);
    }

    [Theory]
    [InlineData(false, false, false, 2f)]
    [InlineData(true, false, false, 3f)]
    [InlineData(false, true, false, 3f)]
    [InlineData(false, false, true, 2f)]
    public void ScaleByPlatform_ScalesTheSceneScaleWhenWindowsOrGogIsMarked(bool windows, bool gog, bool otherPlatforms, float expected)
    {
        GameObject go = Inactive("Scaled");
        go.transform.localScale = new Vector3(2f, 2f, 1f);
        ScaleByPlatform scale = go.AddComponent<ScaleByPlatform>();
        scale.Windows = windows;
        scale.GOG = gog;
        scale.Steam = scale.SteamDeck = scale.Switch = scale.XboxOne = scale.XboxSeriesX = otherPlatforms;
        scale.scaleMod = 1.5f;
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal(expected, go.transform.localScale.x, 3);
        Assert.Equal(expected, go.transform.localScale.y, 3);
    }

    [Fact]
    public void BuildVersionLabel_ShowsTheApplicationVersion()
    {
        GameObject go = Inactive("Version");
        TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
        go.AddComponent<BuildVersionLabel>();
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal("V: " + Application.version, text.text);
    }

    [Fact]
    public void PlatformSpecificString_ShowsTheXboxText()
    {
        GameObject go = Inactive("Prompt");
        TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
        PlatformSpecificString platformString = go.AddComponent<PlatformSpecificString>();
        SetField(platformString, "_xboxText", "Press A");
        SetField(platformString, "_switchText", "Press B");
        SetField(platformString, "_playstationText", "Press Cross");
        go.SetActive(true);

        EngineLoop.RunFrame();

        Assert.Equal("Press A", text.text);
    }

    // ---------- helpers shared by the tests ----------

    /// <summary>
    /// An object as its prefab holds it: inactive while its components and fields are set.
    /// </summary>
    private static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Sets a serialized field as the engine does when it loads a prefab.
    /// </summary>
    private static void SetField(object target, string name, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }
}
