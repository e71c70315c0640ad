// The start: does the mod loader's, the engine's and the game's part around the real plugin.
// Each argument is one frame; its words, joined by '+', are what happens in that frame.
using System;
using System.Collections.Generic;
using InspectTeamUpgrades;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

// The loader's part: creating the component runs Awake, which binds the config and patches.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// The game's part: a lobby of the local player and two others, each with a few upgrades.
var players = new List<PlayerAvatar>
{
    new() { steamID = "76561190000000001", playerName = "You" },
    new() { steamID = "76561190000000002", playerName = "Alice" },
    new() { steamID = "76561190000000003", playerName = "Bob" },
};
var levels = new Dictionary<string, int[]>
{
    ["playerUpgradeHealth"] = new[] { 2, 0, 1 },
    ["playerUpgradeSprintSpeed"] = new[] { 1, 3, 0 },
    ["playerUpgradeGrabStrength"] = new[] { 0, 1, 4 },
    ["playerUpgradeExtraJump"] = new[] { 3, 2, 0 },
};
StatsManager.instance = new StatsManager();
foreach (var (table, values) in levels)
{
    StatsManager.instance.dictionaryOfDictionaries[table] = new Dictionary<string, int>();
    for (int i = 0; i < players.Count; i++)
        StatsManager.instance.dictionaryOfDictionaries[table][players[i].steamID] = values[i];
}
SemiFunc.players.AddRange(players);
PlayerController.instance = new PlayerController { playerSteamID = players[0].steamID };

var ui = new StatsUI();
ui.upgradesHeader.text = "UPGRADES";
ui.Start();
ui.ShowStats();
Print("ShowStats");

// The engine's part: each frame sets its inputs, runs Update, and the next frame starts clear.
foreach (string frame in args)
{
    Keyboard.current = new Keyboard();
    Gamepad.current = new Gamepad();
    Mouse.current = new Mouse();
    foreach (string word in frame.Split('+'))
    {
        if (word == "ScrollUp" || word == "ScrollDown")
            Mouse.current.scroll.value = new Vector2(0f, word == "ScrollUp" ? 1f : -1f);
        else if (word == "Close")
            ui.showTimer = 0f;
        else if (word == "Open")
        {
            ui.showTimer = 1f;
            ui.Fetch();
        }
        else if (Enum.TryParse(word, out Key key))
            Keyboard.current[key].wasPressedThisFrame = true;
        else if (Enum.TryParse(word, out GamepadButton button))
            Gamepad.current[button].wasPressedThisFrame = true;
        else
        {
            Console.Error.WriteLine($"Unknown input '{word}': use a Key or GamepadButton name, ScrollUp, ScrollDown, Close or Open.");
            return 1;
        }
    }
    ui.Update();
    Print(frame);
}
return 0;

void Print(string frame)
{
    Console.WriteLine($"[{frame}]{(ui.showTimer > 0f ? "" : " (map closed)")} {ui.upgradesHeader.text}");
    string[] names = ui.Text.text.TrimEnd('\n').Split('\n');
    string[] numbers = ui.textNumbers.text.Split('\n');
    for (int i = 0; i < names.Length; i++)
        Console.WriteLine($"    {names[i],-24} {numbers[i]}");
}
