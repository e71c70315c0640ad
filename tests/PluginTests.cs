/*
 * Loads the plugin once through the stub engine with a planted config file, then gives each test a
 * three-player lobby with the panel open on the local player's page. Frame simulates one engine
 * frame of presses or scroll and runs Update. CloseAndOpen simulates closing and reopening the
 * map. Each test reads the header through Shown and checks both text columns against the page it
 * expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace InspectTeamUpgrades.Tests
{
    /// <summary>
    /// Loads the plugin once as the loader does, then drives the patched stats panel frame by frame.
    /// One class, so the tests share the patches and run one at a time.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// This is the path the stub ConfigFile builds from the plugin's GUID, so the file written
        /// here is the one the plugin's Awake reads.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg");
        private static readonly string LoadLog;
        private readonly StatsUI _ui = new();

        static PluginTests()
        {
            // A user's edits from an earlier run: one out of range, one off its default.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
            // This file is written before the load so that Bind reads it: TestPages = 42 is
            // expected back as 10, and InvertScrollWheel is expected to be kept as True.
            File.WriteAllText(ConfigPath, "[Debug]\nTestPages = 42\n[Controls]\nInvertScrollWheel = true\n");
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The stub AddComponent runs Awake, which binds the settings and applies the Harmony
            // patches. Console output is captured only around this call, so LoadLog holds the load
            // message. Being static, this happens once for all the tests.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Console.SetOut(console);
            LoadLog = log.ToString();
        }

        public PluginTests()
        {
            // xUnit makes a new instance for each test, so every test starts from these settings
            // and this lobby, whatever the previous test changed.
            Plugin.EnableScrollWheel.Value = true;
            Plugin.InvertScrollWheel.Value = false;
            Plugin.NextPageKey.Value = Key.RightArrow;
            Plugin.PrevPageKey.Value = Key.LeftArrow;
            Plugin.EnableGamepad.Value = true;
            Plugin.NextPageGamepadButton.Value = GamepadButton.DpadRight;
            Plugin.PrevPageGamepadButton.Value = GamepadButton.DpadLeft;
            Plugin.ResetPageOnClose.Value = true;
            Plugin.TestPages.Value = 0;

            StatsManager.instance = new StatsManager();
            var tables = StatsManager.instance.dictionaryOfDictionaries;
            // Local player "1" has Health 2 and Grab Strength 0, which Fetch drops. Alice ("2")
            // has all three upgrades, and Bob ("3") has none.
            tables["playerUpgradeHealth"] = new() { ["1"] = 2, ["2"] = 1 };
            tables["playerUpgradeSprintSpeed"] = new() { ["2"] = 3 };
            tables["playerUpgradeGrabStrength"] = new() { ["1"] = 0, ["2"] = 2 };
            PlayerController.instance = new PlayerController { playerSteamID = "1" };
            SemiFunc.players = new List<PlayerAvatar> { Player("1", "Me"), Player("2", "Alice"), Player("3", "Bob") };
            SemiFunc.textInputActive = false;
            _ui.upgradesHeader.text = "UPGRADES";
            _ui.Start();
            _ui.ShowStats();
        }

        /// <summary>The header's title and its "i/N".</summary>
        private string Shown => Regex.Replace(_ui.upgradesHeader.text,
            "<size=60%><noparse><</noparse> (.*) <noparse>></noparse></size>", "$1");

        private static PlayerAvatar Player(string steamId, string name) =>
            new() { steamID = steamId, playerName = name };

        /// <summary>One frame: a Key or GamepadButton is pressed, a float is scrolled.</summary>
        private void Frame(params object[] inputs)
        {
            Keyboard.current = new Keyboard();
            Gamepad.current = new Gamepad();
            Mouse.current = new Mouse();
            foreach (object input in inputs)
            {
                // Any input that is neither a Key nor a GamepadButton is unboxed as a float and
                // becomes the vertical scroll, where a negative value scrolls down.
                if (input is Key key)
                    Keyboard.current[key].wasPressedThisFrame = true;
                else if (input is GamepadButton button)
                    Gamepad.current[button].wasPressedThisFrame = true;
                else
                    Mouse.current.scroll.value = new Vector2(0f, (float)input);
            }
            _ui.Update();
        }

        private void CloseAndOpen()
        {
            // One frame with showTimer at 0 lets Update see the map closed. Reopening uses Fetch
            // rather than ShowStats, because ShowStats returns to page 1 even when
            // ResetPageOnClose is off.
            _ui.showTimer = 0f;
            Frame();
            _ui.showTimer = 1f;
            _ui.Fetch();
        }

        [Fact]
        public void LoadBindsTheSettingsFileAndAppliesThePatches()
        {
            Assert.Contains("InspectTeamUpgrades v0.9.1 loaded.", LoadLog);
            string config = File.ReadAllText(ConfigPath);
            Assert.Contains("TestPages = 10", config);
            Assert.Contains("InvertScrollWheel = True", config);
            Assert.Contains("## Key to show the next player's upgrades while the map (Tab) is open.\n"
                + "# Default value: RightArrow\nNextPageKey = RightArrow", config);
            // Nine lines of the form "key = value" are expected, one for each setting reset in the
            // constructor, along with four patched methods.
            Assert.Equal(9, Regex.Matches(config, "(?m)^\\w+ = ").Count);
            Assert.Equal(4, Harmony.GetAllPatchedMethods().Count());
        }

        [Fact]
        public void ShowsOnePagePerPlayer()
        {
            // The local page keeps the game's header, drops the level-0 upgrade and shows each
            // level in bold.
            Assert.Equal("UPGRADES 1/3", Shown);
            Assert.Equal("Health\n", _ui.Text.text);
            Assert.Equal("<b>2</b>\n", _ui.textNumbers.text);

            Frame(Key.RightArrow);
            Assert.Equal("<noparse>ALICE</noparse> 2/3", Shown);
            // Upgrades are expected in alphabetical order of their names, not in table order.
            Assert.Equal("Grab Strength\nHealth\nSprint Speed\n", _ui.Text.text);
            Assert.Equal("<b>2</b>\n<b>1</b>\n<b>3</b>\n", _ui.textNumbers.text);

            Frame(Key.RightArrow);
            Assert.Equal("<noparse>BOB</noparse> 3/3", Shown);
            // A player with no upgrades gets a dimmed dash and an empty number column.
            Assert.Equal("<alpha=#88><i>—</i>", _ui.Text.text);
            Assert.Equal("", _ui.textNumbers.text);
        }

        [Fact]
        public void FallsBackToTheGamesOwnPanelWhenAloneOrWithoutASteamId()
        {
            Frame(Key.RightArrow);
            // With only the local player left, the game's own panel is expected: a plain header,
            // no page count and no bold, and keys don't page. A null Steam id falls back the same
            // way.
            SemiFunc.players.RemoveRange(1, 2);
            _ui.Fetch();
            Assert.Equal("UPGRADES", _ui.upgradesHeader.text);
            Assert.Equal("2\n", _ui.textNumbers.text);
            Frame(Key.RightArrow);
            Assert.Equal("UPGRADES", _ui.upgradesHeader.text);

            SemiFunc.players.Add(Player("2", "Alice"));
            Frame(Key.RightArrow);
            PlayerController.instance.playerSteamID = null;
            _ui.Fetch();
            Assert.Equal("UPGRADES", _ui.upgradesHeader.text);
        }

        [Fact]
        public void FormatsNamesToBeShownLiterally()
        {
            // Names are expected in upper case inside noparse. A closing noparse tag in the name
            // is removed whatever its case, an empty name reads PLAYER, and 17 letters are cut to
            // 14 plus "..".
            SemiFunc.players = new List<PlayerAvatar>
            {
                Player("1", "Me"), Player("2", "x</NoParse><i>"), Player("3", ""), Player("4", "SeventeenLetters7"),
            };
            var titles = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                Frame(Key.RightArrow);
                titles.Add(Shown);
            }
            Assert.Equal(new[]
            {
                "<noparse>X<I></noparse> 2/4", "<noparse>PLAYER</noparse> 3/4", "<noparse>SEVENTEENLETTE..</noparse> 4/4",
            }, titles);
        }

        [Fact]
        public void KeyboardPagesAndWrapsBothWaysUnlessCancelledOrSetToNone()
        {
            Frame(Key.LeftArrow);
            Assert.Equal("<noparse>BOB</noparse> 3/3", Shown);
            Frame(Key.RightArrow);
            Assert.Equal("UPGRADES 1/3", Shown);
            // Both keys pressed in one frame cancel out, and once NextPageKey is None, pressing
            // Key.None must not page.
            Frame(Key.RightArrow, Key.LeftArrow);
            Plugin.NextPageKey.Value = Key.None;
            Frame(Key.None);
            Assert.Equal("UPGRADES 1/3", Shown);
        }

        [Fact]
        public void NothingPagesWhileTypingOrWhileThePanelIsClosed()
        {
            // With the reset off, a press that got through while the panel was closed would still
            // show after Fetch, so 1/3 proves that both presses were ignored.
            Plugin.ResetPageOnClose.Value = false;
            SemiFunc.textInputActive = true;
            Frame(Key.RightArrow);
            SemiFunc.textInputActive = false;
            _ui.showTimer = 0f;
            Frame(Key.RightArrow);
            _ui.showTimer = 1f;
            _ui.Fetch();
            Assert.Equal("UPGRADES 1/3", Shown);
        }

        [Fact]
        public void ScrollWheelPagesDownToNextUnlessSmallInvertedOrOff()
        {
            // A scroll of ±0.1 is expected to do nothing.
            Frame(-1f);
            Assert.Equal("<noparse>ALICE</noparse> 2/3", Shown);
            Frame(1f);
            Frame(-0.1f);
            Frame(0.1f);
            Assert.Equal("UPGRADES 1/3", Shown);
            Plugin.InvertScrollWheel.Value = true;
            Frame(1f);
            Assert.Equal("<noparse>ALICE</noparse> 2/3", Shown);
            Plugin.EnableScrollWheel.Value = false;
            Frame(1f);
            Assert.Equal("<noparse>ALICE</noparse> 2/3", Shown);
        }

        [Fact]
        public void GamepadPagesUnlessTurnedOff()
        {
            Frame(GamepadButton.DpadRight);
            Assert.Equal("<noparse>ALICE</noparse> 2/3", Shown);
            Frame(GamepadButton.DpadLeft);
            Plugin.EnableGamepad.Value = false;
            Frame(GamepadButton.DpadRight);
            Assert.Equal("UPGRADES 1/3", Shown);
        }

        [Fact]
        public void ClosingTheMapReturnsToTheOwnPageUnlessSetToKeepIt()
        {
            // By default closing and reopening returns to 1/3, while with the reset off the page
            // survives.
            Frame(Key.RightArrow);
            CloseAndOpen();
            Assert.Equal("UPGRADES 1/3", Shown);

            Plugin.ResetPageOnClose.Value = false;
            Frame(Key.RightArrow);
            CloseAndOpen();
            Assert.Equal("<noparse>ALICE</noparse> 2/3", Shown);
            _ui.ShowStats();
            Assert.Equal("UPGRADES 1/3", Shown);
        }

        [Fact]
        public void SelectionFollowsItsPlayerAndFallsBackWhenTheyLeave()
        {
            // The selection follows Bob, not his index: Carol inserted before him makes him 4/4,
            // and when he leaves the view falls back to the local page.
            Frame(Key.LeftArrow);
            SemiFunc.players.Insert(1, Player("4", "Carol"));
            _ui.Fetch();
            Assert.Equal("<noparse>BOB</noparse> 4/4", Shown);
            SemiFunc.players.RemoveAt(3);
            _ui.Fetch();
            Assert.Equal("UPGRADES 1/3", Shown);
        }

        [Fact]
        public void TestPagesAppendStableFakePlayers()
        {
            // Four fake pages make seven in all, and going back from page 1 wraps to the last fake
            // page.
            Plugin.TestPages.Value = 4;
            Frame(Key.LeftArrow);
            Assert.Equal("<noparse>TESTPLAYER4</noparse> 7/7", Shown);
            Frame(Key.LeftArrow);
            Assert.Equal("<noparse>EMPTYPLAYER</noparse> 6/7", Shown);
            Assert.Equal("<alpha=#88><i>—</i>", _ui.Text.text);
            Frame(Key.LeftArrow);
            Assert.Equal("<noparse>AVERYLONGTESTP..</noparse> 5/7", Shown);
            Assert.Equal("Grab Strength\nHealth\nSprint Speed\n", _ui.Text.text);
            // Leaving this page and coming back must show the same levels, so fake pages keep
            // their numbers between visits.
            string levels = _ui.textNumbers.text;
            Frame(Key.RightArrow);
            Frame(Key.LeftArrow);
            Assert.Equal(levels, _ui.textNumbers.text);
        }
    }
}
