/*
 * Adds paging to the game's stats panel so its upgrade list can show each player in the session,
 * not only the local one. Harmony hooks on StatsUI share static state: Start captures the stock
 * header, Update turns scroll, keyboard and gamepad input into a step direction, and Fetch
 * rebuilds the page list. With only one page, Fetch defers to the original method; otherwise it
 * writes the selected page's upgrades, numbers and a header with a position counter itself. The
 * selection is stored as a steam ID rather than an index, so it follows the same player across
 * rebuilds when others join or leave.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace InspectTeamUpgrades.Patches
{
    [HarmonyPatch(typeof(StatsUI))]
    internal static class StatsUIPatch
    {
        /// <summary>
        /// Names longer than this are cut by FormatName to their first 14 characters plus two dots,
        /// so the result is exactly 16 characters.
        /// </summary>
        private const int MaxNameLength = 16;

        /// <summary>
        /// Cleared and rebuilt by BuildPages on every page step and every Fetch; when it is not
        /// empty, page 0 is always the local player.
        /// </summary>
        private static readonly List<Page> Pages = new();
        /// <summary>
        /// Null means the local player's page; otherwise it holds the steam ID of the shown page,
        /// which SelectedIndex looks up again after each rebuild.
        /// </summary>
        private static string? _selectedSteamId;
        /// <summary>
        /// Stock header text, put back when there is nothing to page and used as the title of the
        /// local player's page.
        /// </summary>
        private static string? _originalHeader;
        /// <summary>
        /// Remembers whether the panel showed on the previous frame, so the reset on close runs
        /// once, on the first hidden frame.
        /// </summary>
        private static bool _wasVisible;

        private static readonly string[] TestNames =
        {
            "TestPlayer",
            "AVeryLongTestPlayerName",
            "EmptyPlayer",
        };

        /// <summary>
        /// Fake upgrade sets indexed by test page number and grown on demand, so each test page
        /// keeps the same values across rebuilds.
        /// </summary>
        private static readonly List<Dictionary<string, int>> TestUpgrades = new();

        private struct Page
        {
            public string SteamId;
            public string Title;
            /// <summary>
            /// When set, it is used instead of the StatsManager lookup; only test pages fill it.
            /// </summary>
            public Dictionary<string, int>? FakeUpgrades;
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(StatsUI.Start))]
        private static void StartPostfix(StatsUI __instance)
        {
            _originalHeader = __instance.upgradesHeader.text;
            _selectedSteamId = null;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(StatsUI.ShowStats))]
        private static void ShowStatsPrefix()
        {
            // Each ShowStats call starts again at the local player's page.
            _selectedSteamId = null;
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(StatsUI.Update))]
        private static void UpdatePostfix(StatsUI __instance)
        {
            // A showTimer of zero or less is treated as the panel being hidden.
            if (__instance.showTimer <= 0f)
            {
                if (_wasVisible && Plugin.ResetPageOnClose.Value)
                    _selectedSteamId = null;
                _wasVisible = false;
                return;
            }

            _wasVisible = true;
            // Paging input is ignored while a text input is active, so typing does not flip pages.
            if (!SemiFunc.NoTextInputsActive())
                return;

            // Input from all devices is summed, so pressing next and previous in the same frame
            // cancels to 0 and nothing changes.
            int direction = 0;

            if (Plugin.EnableScrollWheel.Value)
            {
                var mouse = Mouse.current;
                if (mouse != null)
                {
                    float scroll = mouse.scroll.ReadValue().y;
                    // The 0.1 threshold ignores tiny scroll values; by default scrolling up gives
                    // -1 (previous) and scrolling down gives +1 (next).
                    if (scroll > 0.1f)
                        direction += Plugin.InvertScrollWheel.Value ? 1 : -1;
                    else if (scroll < -0.1f)
                        direction += Plugin.InvertScrollWheel.Value ? -1 : 1;
                }
            }

            var keyboard = Keyboard.current;
            if (keyboard != null)
            {
                if (WasPressed(keyboard, Plugin.NextPageKey.Value)) direction++;
                if (WasPressed(keyboard, Plugin.PrevPageKey.Value)) direction--;
            }

            if (Plugin.EnableGamepad.Value)
            {
                var gamepad = Gamepad.current;
                if (gamepad != null)
                {
                    if (WasPressed(gamepad, Plugin.NextPageGamepadButton.Value)) direction++;
                    if (WasPressed(gamepad, Plugin.PrevPageGamepadButton.Value)) direction--;
                }
            }

            if (direction == 0)
                return;

            // Pages are rebuilt before stepping so the index matches the players present now.
            BuildPages();
            if (Pages.Count <= 1)
                return;

            // Wraps in both directions, with the second modulo handling negatives: for example,
            // index 0, direction -1 and 4 pages give (-1 % 4 + 4) % 4 = 3.
            int newIndex = (((SelectedIndex() + direction) % Pages.Count) + Pages.Count) % Pages.Count;
            // Page 0 is stored as null so it keeps following the local player.
            _selectedSteamId = newIndex == 0 ? null : Pages[newIndex].SteamId;
            // This Fetch call goes through FetchPrefix, which redraws the panel for the new page.
            __instance.Fetch();
            __instance.SemiUISpringShakeX(5f, 10f, 0.15f);
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(StatsUI.Fetch))]
        private static bool FetchPrefix(StatsUI __instance)
        {
            // Covers a Fetch that runs before Start has captured the header.
            _originalHeader ??= __instance.upgradesHeader.text;

            BuildPages();

            // With no other pages, the stock header is put back and the original Fetch runs
            // unchanged.
            if (Pages.Count <= 1)
            {
                _selectedSteamId = null;
                __instance.upgradesHeader.text = _originalHeader;
                // Returning true lets the original Fetch run; the false at the end skips it.
                return true;
            }

            int index = SelectedIndex();
            var page = Pages[index];

            var stats = new StringBuilder();
            var numbers = new StringBuilder();
            var upgrades = page.FakeUpgrades ?? StatsManager.instance.FetchPlayerUpgrades(page.SteamId);
            // Only upgrades with a positive level are listed, sorted by display name; both
            // builders get one line per upgrade, so each number sits beside its name.
            foreach (var upgrade in upgrades
                .Where(u => u.Value > 0)
                .OrderBy(u => StatsUI.GetUpgradeDisplayName(u.Key)))
            {
                stats.Append(StatsUI.GetUpgradeDisplayName(upgrade.Key)).Append('\n');
                numbers.Append("<b>").Append(upgrade.Value).Append("</b>\n");
            }
            // A page with no upgrades shows a faded dash instead of a blank panel.
            if (stats.Length == 0)
                stats.Append("<alpha=#88><i>—</i>");

            __instance.Text.text = stats.ToString();
            __instance.textNumbers.text = numbers.ToString();
            // The angle brackets are wrapped in noparse so TextMeshPro does not read them as a
            // tag; the counter is 1-based, for example 2/4.
            __instance.upgradesHeader.text =
                $"{page.Title} <size=60%><noparse><</noparse> {index + 1}/{Pages.Count} <noparse>></noparse></size>";
            __instance.upgradesHeader.enabled = true;
            __instance.scanlineObject.SetActive(true);

            return false;
        }

        /// <summary>
        /// Key.None means the key is unbound, so it never counts as pressed.
        /// </summary>
        private static bool WasPressed(Keyboard keyboard, Key key) =>
            key != Key.None && keyboard[key].wasPressedThisFrame;

        /// <summary>
        /// Any exception from looking up the button is treated as not pressed.
        /// </summary>
        private static bool WasPressed(Gamepad gamepad, GamepadButton button)
        {
            try
            {
                return gamepad[button]?.wasPressedThisFrame == true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves the stored steam ID to a page index; if that player is gone, the selection is
        /// cleared and falls back to the local page.
        /// </summary>
        private static int SelectedIndex()
        {
            if (_selectedSteamId == null)
                return 0;
            int index = Pages.FindIndex(p => p.SteamId == _selectedSteamId);
            if (index < 0)
            {
                _selectedSteamId = null;
                return 0;
            }
            return index;
        }

        private static void BuildPages()
        {
            Pages.Clear();

            string? localSteamId = PlayerController.instance != null
                ? PlayerController.instance.playerSteamID
                : null;
            // Without a local steam ID the list stays empty, which Fetch treats as nothing to
            // page.
            if (string.IsNullOrEmpty(localSteamId))
                return;

            Pages.Add(new Page { SteamId = localSteamId, Title = _originalHeader! });

            var players = SemiFunc.PlayerGetList();
            if (players != null)
            {
                foreach (var player in players)
                {
                    // Skips entries without a steam ID and the local player, who already holds
                    // page 0.
                    if (player == null || string.IsNullOrEmpty(player.steamID) || player.steamID == localSteamId)
                        continue;
                    string name = player.playerName;
                    // Falls back to SemiFunc.PlayerGetName when the field is empty; if that is
                    // also empty, FormatName shows "Player".
                    if (string.IsNullOrEmpty(name))
                        name = SemiFunc.PlayerGetName(player);
                    Pages.Add(new Page { SteamId = player.steamID, Title = FormatName(name) });
                }
            }

            AddTestPages();
        }

        // Fabricated pages exercising the long/empty name paths in the UI
        private static void AddTestPages()
        {
            // Test pages also need StatsManager.instance, because MakeTestUpgrades reads its
            // upgrade keys.
            int count = Plugin.TestPages.Value;
            if (count <= 0 || StatsManager.instance == null)
                return;

            for (int i = 0; i < count; i++)
            {
                if (i >= TestUpgrades.Count)
                    TestUpgrades.Add(MakeTestUpgrades(i));

                // The first three pages use the plain names; later ones repeat them with a 1-based
                // number, so i = 4 gives "AVeryLongTestPlayerName5".
                string name = TestNames[i % TestNames.Length] + (i < TestNames.Length ? "" : (i + 1).ToString());
                Pages.Add(new Page
                {
                    SteamId = "test-page-" + i,
                    Title = FormatName(name),
                    FakeUpgrades = TestUpgrades[i],
                });
            }
        }

        private static Dictionary<string, int> MakeTestUpgrades(int pageIndex)
        {
            var result = new Dictionary<string, int>();
            // Pages 2, 5, 8 and so on stay empty, which exercises the dash placeholder.
            if (pageIndex % TestNames.Length == 2)
                return result; // empty page
            int index = 0;
            foreach (string key in StatsManager.instance.dictionaryOfDictionaries.Keys)
            {
                if (!key.StartsWith("playerUpgrade"))
                    continue;
                int value;
                // On pages with remainder 1, every upgrade gets a level from 1 to 6; for example,
                // pageIndex 1 and index 0 give 1 + 1 % 6 = 2. On remainder-0 pages, one key in
                // each run of four gets a level from 1 to 3 and the rest get 0, which Fetch hides.
                if (pageIndex % TestNames.Length == 1)
                    value = 1 + (index * 5 + pageIndex) % 6;
                else
                    value = (index * 7 + pageIndex * 3) % 4 == 0 ? 1 + index % 3 : 0;
                result[key] = value;
                index++;
            }
            return result;
        }

        private static string FormatName(string rawName)
        {
            var name = string.IsNullOrEmpty(rawName) ? "Player" : rawName;
            // For example, a 23-character name becomes its first 14 characters followed by "..".
            if (name.Length > MaxNameLength)
                name = name.Substring(0, MaxNameLength - 2) + "..";
            // Upper-casing comes before the removal, so a closing noparse tag in any letter case
            // is stripped and the whole name stays inside one noparse block.
            return "<noparse>" + name.ToUpperInvariant().Replace("</NOPARSE>", "") + "</noparse>";
        }
    }
}
