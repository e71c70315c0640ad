/*
 * Plugin entry point that binds the paging options to the BepInEx config file and then applies
 * every Harmony patch in the assembly. The static config entries are read by the stats patch
 * whenever it handles input, builds pages or adds test pages.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace InspectTeamUpgrades
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "velrorix.InspectTeamUpgrades";
        public const string PluginName = "InspectTeamUpgrades";
        public const string PluginVersion = "0.9.1";

        /// <summary>
        /// Assigned in Awake; because of the null-forgiving initializers, none of these may be read
        /// before Awake has run.
        /// </summary>
        internal static ManualLogSource Log = null!;
        internal static ConfigEntry<bool> EnableScrollWheel = null!;
        internal static ConfigEntry<bool> InvertScrollWheel = null!;
        internal static ConfigEntry<Key> NextPageKey = null!;
        internal static ConfigEntry<Key> PrevPageKey = null!;
        internal static ConfigEntry<bool> EnableGamepad = null!;
        internal static ConfigEntry<GamepadButton> NextPageGamepadButton = null!;
        internal static ConfigEntry<GamepadButton> PrevPageGamepadButton = null!;
        internal static ConfigEntry<bool> ResetPageOnClose = null!;
        /// <summary>
        /// Limited to 0–10 by the AcceptableValueRange below; 0 adds no fake pages.
        /// </summary>
        internal static ConfigEntry<int> TestPages = null!;

        private Harmony? _harmony;

        private void Awake()
        {
            Log = Logger;
            // Section and key names set where each option appears in the config file, and the
            // description strings are written beside each entry.
            EnableScrollWheel = Config.Bind("Controls", "EnableScrollWheel", true,
                "Cycle player upgrade pages with the mouse scroll wheel while the map (Tab) is open.");
            InvertScrollWheel = Config.Bind("Controls", "InvertScrollWheel", false,
                "Invert the mouse scroll wheel direction for cycling pages (default: scroll down = next page).");
            NextPageKey = Config.Bind("Controls", "NextPageKey", Key.RightArrow,
                "Key to show the next player's upgrades while the map (Tab) is open.");
            PrevPageKey = Config.Bind("Controls", "PrevPageKey", Key.LeftArrow,
                "Key to show the previous player's upgrades while the map (Tab) is open.");
            EnableGamepad = Config.Bind("Controls", "EnableGamepad", true,
                "Cycle player upgrade pages with a gamepad while the map is open.");
            NextPageGamepadButton = Config.Bind("Controls", "NextPageGamepadButton", GamepadButton.DpadRight,
                "Gamepad button to show the next player's upgrades while the map is open.");
            PrevPageGamepadButton = Config.Bind("Controls", "PrevPageGamepadButton", GamepadButton.DpadLeft,
                "Gamepad button to show the previous player's upgrades while the map is open.");
            ResetPageOnClose = Config.Bind("General", "ResetPageOnClose", true,
                "Jump back to your own upgrades every time the map is closed.");
            TestPages = Config.Bind("Debug", "TestPages", 0,
                new ConfigDescription(
                    "Number of fake player pages to append, for testing the paging UI without other players. Set to 0 for normal play.",
                    new AcceptableValueRange<int>(0, 10)));

            // The Harmony ID reuses the plugin GUID; PatchAll applies the [HarmonyPatch] classes
            // in this assembly, such as StatsUIPatch.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
        }
    }
}
