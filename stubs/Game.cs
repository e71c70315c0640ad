// Stand-in for the game's own types that the plugin patches and reads: the stats panel, the upgrade
// tables, the players in the lobby. The host's part fills them; the panel's renderer isn't rebuilt.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class StatsUI : MonoBehaviour
{
    public TextMeshProUGUI Text = new();
    public TextMeshProUGUI textNumbers = new();
    /// <summary>The header, holding the panel's own title.</summary>
    public TextMeshProUGUI upgradesHeader = new();
    public GameObject scanlineObject = new("Scanline");
    /// <summary>Above 0 while the panel is shown.</summary>
    public float showTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowStats()
    {
        showTimer = 1f;
        Fetch();
    }

    /// <summary>Runs once a frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
    }

    /// <summary>Lists the local player's upgrades: names in Text, levels in textNumbers.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Fetch()
    {
        var upgrades = StatsManager.instance.FetchPlayerUpgrades(PlayerController.instance?.playerSteamID)
            .Where(u => u.Value > 0)
            .ToList();
        Text.text = string.Concat(upgrades.Select(u => GetUpgradeDisplayName(u.Key) + "\n"));
        textNumbers.text = string.Concat(upgrades.Select(u => u.Value + "\n"));
        upgradesHeader.enabled = true;
        scanlineObject.SetActive(true);
    }

    /// <summary>A UI shake; nothing is rendered here.</summary>
    public void SemiUISpringShakeX(float amount, float frequency, float time)
    {
    }

    /// <summary>An upgrade's readable name: "playerUpgradeSprintSpeed" reads "Sprint Speed".</summary>
    public static string GetUpgradeDisplayName(string upgradeKey) =>
        Regex.Replace(upgradeKey.Replace("playerUpgrade", ""), "(?<=[a-z])(?=[A-Z])", " ");
}

public class StatsManager
{
    public static StatsManager instance;

    /// <summary>Table name, then Steam id, then value; upgrade tables are named playerUpgrade….</summary>
    public Dictionary<string, Dictionary<string, int>> dictionaryOfDictionaries = new();

    /// <summary>The player's level in each upgrade table, keyed by the table's name.</summary>
    public Dictionary<string, int> FetchPlayerUpgrades(string steamId) =>
        dictionaryOfDictionaries
            .Where(t => t.Key.StartsWith("playerUpgrade"))
            .ToDictionary(t => t.Key, t => steamId != null && t.Value.TryGetValue(steamId, out int level) ? level : 0);
}

public class PlayerController
{
    public static PlayerController instance;

    public string playerSteamID;
}

public class PlayerAvatar
{
    public string steamID;
    public string playerName;
}

public static class SemiFunc
{
    /// <summary>The players in the lobby, the local one among them.</summary>
    public static List<PlayerAvatar> players = new();
    /// <summary>True while a text input such as chat has focus.</summary>
    public static bool textInputActive;

    public static bool NoTextInputsActive() => !textInputActive;

    public static List<PlayerAvatar> PlayerGetList() => players;

    public static string PlayerGetName(PlayerAvatar player) => player.playerName;
}
