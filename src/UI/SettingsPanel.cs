/*
 * An in-game settings window that shows and edits the plugin's config entries while it is open.
 * Update polls the menu hotkey and, while a key row is waiting for input, turns the next key press
 * into the stored key name. SetOpen frees the cursor and blocks mouse look on opening, restores
 * both on closing, then saves the config. OnGUI draws the chosen tab each frame, and the row
 * widgets write changes straight into the config entries so they take effect at once.
 */
using BepInEx.Configuration;
using LethalValrorenQOL.Features;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalValrorenQOL.UI
{
    /// In-game options menu with tabs, real-time apply,
    /// and key capture that writes verbatim key names.
    public class SettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// Static, so other code can check whether the menu is showing without holding a reference
        /// to the component.
        /// </summary>
        public static bool Open { get; private set; }
        /// <summary>
        /// Set in Awake so the static Toggle can reach the live component; until then Toggle does
        /// nothing.
        /// </summary>
        private static SettingsPanel inst;
        /// <summary>
        /// OnGUI's switch relies on this order: index 0 draws Controls, and index 5 or above falls
        /// through to About.
        /// </summary>
        private static readonly string[] Tabs = { "Controls", "Visuals", "Fog", "Graphics", "Selling", "About" };
        private int tab;

        private GUIStyle panel, title, tabOn, tabOff, label, hint, toggleOn, toggleOff, section, keyOn, keyOff;
        private Vector2 scroll;
        private Texture2D texPanel, texCard, texAccent, texDim, texTabOn, texTabOff;
        private bool styled;
        private CursorLockMode prevLock;
        private bool prevLookDisabled;
        /// <summary>
        /// The key config entry waiting for a key press, or null when no row is capturing. Because
        /// there is one field, only one row can capture at a time.
        /// </summary>
        private ConfigEntry<string> capturing;

        /// <summary>
        /// Flips the window state through SetOpen so the cursor and look-input handling always runs
        /// with it.
        /// </summary>
        public static void Toggle() { if (inst != null) inst.SetOpen(!Open); }

        private void Awake() { inst = this; }

        /// <summary>
        /// While a capture is pending, key presses go to the capture, so the menu hotkey cannot
        /// close the window in the same frame.
        /// </summary>
        private void Update()
        {
            if (capturing != null)
            {
                Key k = KeyInput.AnyPressed();
                // With no key down, the capture stays pending and the method returns early,
                // skipping the menu hotkey check.
                if (k == Key.None) return;
                // Backspace stores the literal "None" to unbind, any other key stores its enum
                // name verbatim, and Escape leaves the value unchanged; all three end the capture.
                if (k != Key.Escape)                       // escape cancels capture
                    capturing.Value = k == Key.Backspace ? "None" : k.ToString();
                capturing = null;
                return;
            }
            if (KeyInput.Pressed(Cfg.KeyMenu)) Toggle();
        }

        private void SetOpen(bool open)
        {
            // Repeating the current state is ignored, so prevLock and prevLookDisabled are not
            // overwritten by the menu's own values.
            if (open == Open) return;
            Open = open;
            var pc = GameNetworkManager.Instance?.localPlayerController;
            if (open)
            {
                // The lock mode from before opening is kept so it can be restored on close if the
                // game still needs a free cursor.
                prevLock = Cursor.lockState;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                // Mouse look is blocked while the menu is open so dragging sliders does not turn
                // the camera. The player's earlier flag is saved first.
                if (pc != null) { prevLookDisabled = pc.disableLookInput; pc.disableLookInput = true; }
            }
            else
            {
                if (pc != null) pc.disableLookInput = prevLookDisabled;
                // The cursor is locked again only when a player exists and neither the quick menu
                // nor the terminal is open. Otherwise, including when there is no player, the lock
                // mode from before opening comes back.
                if (pc != null && !pc.quickMenuManager.isMenuOpen && !pc.inTerminalMenu)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                else
                {
                    Cursor.lockState = prevLock;
                }
                // Edits made while open have already changed the entries; here they are written to
                // disk, once per close.
                Plugin.SaveConfig();
            }
        }

        /// <summary>
        /// Builds a 1x1 texture filled with one colour, used as a flat background for the GUI
        /// styles.
        /// </summary>
        private static Texture2D Solid(Color c) { var t = new Texture2D(1, 1); t.SetPixel(0, 0, c); t.Apply(); return t; }

        /// <summary>
        /// Runs once, from inside OnGUI, because it copies from GUI.skin, which Unity only allows
        /// during OnGUI calls.
        /// </summary>
        private void Style()
        {
            if (styled) return;
            styled = true;
            texPanel = Solid(new Color(0.07f, 0.08f, 0.1f, 0.96f));
            texCard = Solid(new Color(0.12f, 0.13f, 0.16f, 1f));
            texAccent = Solid(new Color(1.00f, 0.47f, 0.16f, 1f));
            texDim = Solid(new Color(0.22f, 0.23f, 0.27f, 1f));
            texTabOn = Solid(new Color(0.18f, 0.19f, 0.23f, 1f));
            texTabOff = Solid(new Color(0.1f, 0.11f, 0.13f, 1f));

            panel = new GUIStyle(GUI.skin.box) { normal = { background = texPanel }, padding = new RectOffset(18, 18, 14, 14) };
            title = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold, normal = { textColor = new Color(1f, 0.55f, 0.25f) } };
            section = new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.6f, 0.65f, 0.75f) }, margin = new RectOffset(0, 0, 10, 2) };
            label = new GUIStyle(GUI.skin.label) { fontSize = 14, normal = { textColor = new Color(0.92f, 0.93f, 0.95f) }, alignment = TextAnchor.MiddleLeft };
            hint = new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(0.55f, 0.58f, 0.65f) }, wordWrap = true };

            tabOn = new GUIStyle(GUI.skin.button) { fontSize = 14, fontStyle = FontStyle.Bold, fixedHeight = 32,
                normal = { background = texTabOn, textColor = new Color(1f, 0.6f, 0.3f) },
                hover = { background = texTabOn, textColor = new Color(1f, 0.6f, 0.3f) },
                active = { background = texTabOn } };
            // Copies the selected-tab style, then swaps in dimmer colours and a hover highlight
            // for tabs that are not selected.
            tabOff = new GUIStyle(tabOn)
            {
                fontStyle = FontStyle.Normal,
                normal = { background = texTabOff, textColor = new Color(0.7f, 0.72f, 0.78f) },
                hover = { background = texTabOn, textColor = Color.white },
            };
            toggleOn = new GUIStyle(GUI.skin.button) { fixedWidth = 54, fixedHeight = 24, fontSize = 11, fontStyle = FontStyle.Bold,
                normal = { background = texAccent, textColor = Color.black },
                hover = { background = texAccent, textColor = Color.black },
                active = { background = texAccent } };
            // Same size as toggleOn. Only the colours change, so ON and OFF buttons line up.
            toggleOff = new GUIStyle(toggleOn) { normal = { background = texDim, textColor = new Color(0.8f, 0.8f, 0.85f) },
                hover = { background = texDim, textColor = Color.white }, active = { background = texDim } };
            // Key buttons reuse the toggle colours but are wider to fit key names; keyOn marks the
            // row that is capturing.
            keyOn = new GUIStyle(toggleOn) { fixedWidth = 130, fontSize = 12 };
            keyOff = new GUIStyle(toggleOff) { fixedWidth = 130, fontSize = 12 };
        }

        private void OnGUI()
        {
            // Nothing is drawn, and no styles are built, until the window is first opened.
            if (!Open) return;
            Style();
            float w = 600f, h = 620f;
            // Centres a fixed 600x620 box on screen. At 1920x1080 it starts at x 660, y 230.
            var r = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
            GUI.Box(r, GUIContent.none, panel);
            // The inner area is inset 18 and 14 pixels, matching the panel style's padding.
            GUILayout.BeginArea(new Rect(r.x + 18, r.y + 14, w - 36, h - 28));

            GUILayout.BeginHorizontal();
            GUILayout.Label("LethalValrorenClient", title);
            GUILayout.FlexibleSpace();
            // The fixed 140 px width keeps the version and close-key hint from pushing the title
            // aside.
            GUILayout.Label("v" + Plugin.VERSION + "   " + KeyInput.Pretty(Cfg.KeyMenu.Value) + " to close", hint, GUILayout.Width(140));
            GUILayout.EndHorizontal();
            GUILayout.Space(6);

            GUILayout.BeginHorizontal();
            for (int i = 0; i < Tabs.Length; i++)
                if (GUILayout.Button(Tabs[i], i == tab ? tabOn : tabOff)) { if (tab != i) scroll = Vector2.zero; tab = i; }
            GUILayout.EndHorizontal();
            GUILayout.Space(10);

            // One shared scroll view holds whichever tab is active.
            scroll = GUILayout.BeginScrollView(scroll, false, false);
            switch (tab)
            {
                case 0: Controls(); break;
                case 1: VisualsTab(); break;
                case 2: FogTab(); break;
                case 3: GraphicsTab(); break;
                case 4: Selling(); break;
                default: About(); break;
            }
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        private void Controls()
        {
            GUILayout.Label("HOTKEYS", section);
            Toggle(Cfg.SlotHotkeys, "Item slot hotkeys", "Jump straight to a slot.");
            Toggle(Cfg.FlashlightToggle, "Flashlight toggle key", "Toggle a pocketed flashlight.");
            // Key rows store what Update captures. The section text describes Update's Escape and
            // Backspace handling.
            GUILayout.Label("KEYBINDS  (click, then press a key. Esc cancels, Backspace unbinds)", section);
            KeyRow(Cfg.KeySlot1, "Item slot 1"); KeyRow(Cfg.KeySlot2, "Item slot 2");
            KeyRow(Cfg.KeySlot3, "Item slot 3"); KeyRow(Cfg.KeySlot4, "Item slot 4");
            KeyRow(Cfg.KeyFlashlight, "Flashlight"); KeyRow(Cfg.KeyMenu, "This menu");
            GUILayout.Label("CONTROL TIPS", section);
            Toggle(Cfg.ControlTips, "Control tip lines", "Bottom-left tips show your real binds.");
            Toggle(Cfg.HoverTips, "Hover prompts", "Crosshair prompts like Grab : [E].");
            Toggle(Cfg.VotingTips, "Vote prompts", "Leave-early and spectator vote prompts.");
            Toggle(Cfg.BuildModeTips, "Build mode prompt", "Confirm / Store keys in ship build mode.");
        }

        private void VisualsTab()
        {
            GUILayout.Label("POST-PROCESSING", section);
            Toggle(Cfg.DisableOutline, "Disable outline pass", "Removes the item and player outline effect.");
            Toggle(Cfg.DisableFog, "Disable main post-processing volume", "Kills all VolumeMain effects at once. For fog alone, use the Fog tab.");
            GUILayout.Label("HUD", section);
            Toggle(Cfg.DisableHelmet, "Hide helmet visor", "Removes the helmet model overlay.");
            Toggle(Cfg.DisableHud, "Hide HUD", "Inventory, sprint, battery, weight and quota.");
            GUILayout.Label("SEE IN THE DARK", section);
            Toggle(Cfg.NightVision, "Night vision", "Lights up everything you look at, inside and outside. Only you see it.");
            // The brightness slider appears only while night vision is on. Its value snaps to 0.5
            // lux steps between 0.5 and 50.
            if (Cfg.NightVision.Value)
                SliderF(Cfg.NightVisionStrength, "Brightness", 0.5f, 50f, 0.5f, v => v.ToString("0.0") + " lux");
        }

        private void FogTab()
        {
            Toggle(Cfg.ClearView, "CLEAR VIEW", "Removes all fog and weather visuals in one go. Overrides everything below.");
            // With Clear View on, the rest of the tab is not drawn, so those entries keep their
            // values but cannot be edited.
            if (Cfg.ClearView.Value) return;                  // shortcut overrides everything below (sliders hidden)

            GUILayout.Label("AMBIENT / SKY FOG", section);
            // The mode value indexes the label array, and the slider's 0 to 2 range matches its
            // three entries.
            SliderI(Cfg.AmbientFogMode, "Mode", 0, 2, v => new[] { "Vanilla", "Off", "Custom" }[v]);
            if (Cfg.AmbientFogMode.Value == 2)
                SliderF(Cfg.AmbientFogDistance, "View distance", 0.25f, 10f, 0.25f, v => v.ToString("0.00") + "x");

            GUILayout.Label("INTERIOR FOG", section);
            SliderI(Cfg.InteriorFogMode, "Mode", 0, 2, v => new[] { "Vanilla", "Off", "Always" }[v]);
            // The density and colour options stay visible for every interior mode except Off (1).
            if (Cfg.InteriorFogMode.Value != 1)
            {
                Toggle(Cfg.InteriorFogCustomDensity, "Custom thinness", "Override how thick the facility fog is.");
                if (Cfg.InteriorFogCustomDensity.Value)
                    SliderF(Cfg.InteriorFogThinness, "Thinness", 1f, 40f, 1f, v => v.ToString("0") + "  (vanilla 5)");
                Toggle(Cfg.InteriorFogCustomColor, "Custom colour", "Hex colour and opacity for the fog.");
                if (Cfg.InteriorFogCustomColor.Value)
                {
                    GUILayout.BeginHorizontal(GUI.skin.box);
                    GUILayout.Label("Colour", label, GUILayout.Width(170));
                    string c = GUILayout.TextField(Cfg.InteriorFogColor.Value, GUILayout.Width(100));
                    // The entry is assigned only when the text actually changed, not on every GUI
                    // pass.
                    if (c != Cfg.InteriorFogColor.Value) Cfg.InteriorFogColor.Value = c;
                    GUILayout.EndHorizontal();
                    SliderF(Cfg.InteriorFogAlpha, "Opacity", 0f, 1f, 0.05f, v => v.ToString("0.00"));
                }
            }

            GUILayout.Label("FOGGY WEATHER", section);
            SliderI(Cfg.WeatherFogMode, "Mode", 0, 1, v => new[] { "Vanilla", "Off" }[v]);
            // The custom density options are shown only while weather fog is left at Vanilla (0).
            if (Cfg.WeatherFogMode.Value == 0)
            {
                Toggle(Cfg.WeatherFogCustomDensity, "Custom thinness", "Override the rolled fog density on foggy days.");
                if (Cfg.WeatherFogCustomDensity.Value)
                    SliderF(Cfg.WeatherFogThinness, "Thinness", 1f, 60f, 1f, v => v.ToString("0"));
            }
            GUILayout.Space(4);
            GUILayout.Label("Changes apply within a second. Ambient 'Off' skips status-effect volumes (poison, drunk, underwater) so those still work.", hint);
        }

        private void GraphicsTab()
        {
            Toggle(Cfg.GraphicsEnabled, "Apply graphics tweaks", "Master switch for this tab.");
            GUILayout.Label("RENDERING", section);
            bool screenChanged = false;
            // The label previews the scaled size from an 860x520 base. A scale of 1.5 shows
            // 1290x780.
            screenChanged |= SliderF(Cfg.ResolutionScale, "Resolution scale", 0.5f, 4f, 0.25f,
                v => v.ToString("0.00") + "x  (" + Mathf.RoundToInt(860 * v) + "x" + Mathf.RoundToInt(520 * v) + ")");
            screenChanged |= SliderI(Cfg.AntiAliasing, "Anti-aliasing", 0, 3, v => new[] { "None", "FXAA", "TAA", "SMAA" }[v]);
            GUILayout.Label("QUALITY", section);
            screenChanged |= SliderI(Cfg.TextureQuality, "Texture quality", 0, 3, v => new[] { "Full", "Half", "Quarter", "Eighth" }[v]);
            screenChanged |= SliderF(Cfg.LodBias, "LOD bias", 0.5f, 4f, 0.25f, v => v.ToString("0.00"));
            screenChanged |= SliderI(Cfg.Anisotropic, "Anisotropic filtering", 0, 2, v => new[] { "Default", "Off", "Force on" }[v]);
            GUILayout.Label("CAMERA", section);
            // The |= chain makes this condition true if any slider on this tab changed this pass,
            // so MarkDirty runs once for any of them, not only for the FOV.
            if (screenChanged |= SliderI(Cfg.FovOffset, "FOV offset", -10, 30, v => (v >= 0 ? "+" : "") + v))
                GraphicsTweaks.MarkDirty();

            GUILayout.Space(6);
            GUILayout.Label("Resolution scale above 1 sharpens the image at a GPU cost. TAA smooths edges but can blur; SMAA is a good middle ground.", hint);
        }

        private void Selling()
        {
            // Only the text says sells are host only; this panel just toggles the entry.
            Toggle(Cfg.SellCommands, "Terminal sell commands", "sell <amount>, sell quota, sell all, sell list. Host only.");
            Toggle(Cfg.SellShowItems, "Show items before confirming", "Lists what will be sold.");
            GUILayout.Label("NEVER SELL (comma-separated item names)", section);
            string txt = GUILayout.TextField(Cfg.DontSellList.Value, GUILayout.Height(26));
            // Same change-only write as the fog colour field.
            if (txt != Cfg.DontSellList.Value) Cfg.DontSellList.Value = txt;
            GUILayout.Space(8);
            GUILayout.Label("Type SELL in the ship terminal at The Company for a command list. Only the host can execute sells; anyone can use SELL LIST.", hint);
        }

        private void About()
        {
            GUILayout.Label("LethalValrorenClient combines item slot hotkeys, flashlight toggle, real-key control tips, post-processing and HUD toggles, graphics quality settings, and terminal sell commands into one client-side mod.", hint);
            GUILayout.Space(8);
            GUILayout.Label("Keybinds are set on the Controls tab. All options save to BepInEx/config/valvoto.LethalValrorenClient.cfg when this menu closes.", hint);
        }

        // ---------------------------------------------------------------- widgets

        private void Toggle(ConfigEntry<bool> e, string name, string desc)
        {
            // Each toggle is a boxed row with the name and hint on the left and the button on the
            // right.
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.BeginVertical();
            GUILayout.Label(name, label);
            GUILayout.Label(desc, hint);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();
            GUILayout.Space(8);
            // A click flips the entry at once; there is no apply step, and saving happens in
            // SetOpen on close.
            if (GUILayout.Button(e.Value ? "ON" : "OFF", e.Value ? toggleOn : toggleOff))
                e.Value = !e.Value;
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        private void KeyRow(ConfigEntry<string> e, string name)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(name, label, GUILayout.Width(170));
            GUILayout.FlexibleSpace();
            // Clicking the row that is capturing cancels it. Clicking another row moves the
            // capture there.
            bool capturingThis = capturing == e;
            if (GUILayout.Button(capturingThis ? "press a key..." : KeyInput.Pretty(e.Value),
                capturingThis ? keyOn : keyOff))
                capturing = capturingThis ? null : e;
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws one float row and returns true only when the entry was changed, which lets callers
        /// such as GraphicsTab detect edits.
        /// </summary>
        private bool SliderF(ConfigEntry<float> e, string name, float min, float max, float step, System.Func<float, string> fmt)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(name, label, GUILayout.Width(170));
            float v = GUILayout.HorizontalSlider(e.Value, min, max, GUILayout.Width(200));
            // Snaps to the nearest step before display and storage. With step 0.25, a drag to 1.37
            // gives 1.37/0.25 = 5.48, rounded to 5, so 1.25.
            v = Mathf.Round(v / step) * step;
            GUILayout.Label(fmt(v), label);
            GUILayout.EndHorizontal();
            // Approximately stops tiny float differences after snapping from counting as edits.
            if (!Mathf.Approximately(v, e.Value)) { e.Value = v; return true; }
            return false;
        }

        /// <summary>
        /// Integer version of SliderF. The slider's float is rounded, so a drag to 1.6 stores 2,
        /// and the result stays within min and max for the label lookups.
        /// </summary>
        private bool SliderI(ConfigEntry<int> e, string name, int min, int max, System.Func<int, string> fmt)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(name, label, GUILayout.Width(170));
            int v = Mathf.RoundToInt(GUILayout.HorizontalSlider(e.Value, min, max, GUILayout.Width(200)));
            GUILayout.Label(fmt(v), label);
            GUILayout.EndHorizontal();
            // The entry is written, and true returned, only when the rounded value differs from
            // what is stored.
            if (v != e.Value) { e.Value = v; return true; }
            return false;
        }
    }
}
