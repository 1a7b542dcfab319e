// The scene builders: each creates the objects a scene's scripts look up, wired as the inspector would, and
// nothing else. The scenes themselves are engine assets and are not here; tests reuse these builders.
using System;
using Cinemachine;
using Cinemachine.PostFX;
using Musics;
using Pathfinding;
using Rewired.Data;
using Scenes.History;
using Scenes.History._0___Beginning;
using Scenes.History._1___Dusty_Desert;
using Scenes.History._2___New_Jungle;
using Scenes.History._3___Windy_Water;
using Scenes.History._4___Frosty_Falls;
using Scenes.Menu.Launch_Screen;
using Scenes.Menu.Start_Menu;
using Simple_Cheat_System.Scripts;
using Sprites.Ennemies;
using Sprites.Ennemies.Compi;
using Sprites.Ennemies.Compi.attack.bullet;
using Sprites.Ennemies.Compi.attack.bullet_impact;
using Sprites.Ennemies.Enemy_life_indicator;
using Sprites.Ennemies.Giant_Worm;
using Sprites.Ennemies.Giant_Worm.digging;
using Sprites.Ennemies.Running_Blade;
using Sprites.Ennemies.Running_Blade.gpeffe;
using Sprites.Ennemies.Running_Blade.proj;
using Sprites.Ennemies.Worm;
using Sprites.Objects;
using Sprites.Objects.Respawn_Point;
using Sprites._Arena.Door_Opener;
using Sprites._Frosty.Final_boss;
using Sprites._Frosty.Final_boss.laser;
using Sprites._Jungle._Boss;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using Sprites._Water.Boss;
using TMPro;
using UI_Elements.DamageText;
using UI_Elements.HUD;
using UI_Elements.Indicators;
using UI_Elements.Loading;
using UI_Elements.Options;
using UI_Elements.Pause;
using UI_Elements.Quests;
using UI_Elements.Stats;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builders are keyed by scene name. Register hands each one to EngineHost, and each builder
    /// creates objects through Make and its helpers, then assigns them to the fields of that
    /// scene's scripts. Menus and levels share Managers; levels also share Level's HUD, pause
    /// screen, player and cameras. Level geometry is set in world units, with each floor top and
    /// each spawn height chosen so that the 2-unit boxes stand one unit above a floor top.
    /// </summary>
    public static class SceneBuilders
    {
        /// <summary>
        /// These are the five level scene names, in order. Register binds each builder by index,
        /// and the game over retry falls back to Levels[0] when no "CurrentFloor" preference is
        /// stored.
        /// </summary>
        public static readonly string[] Levels =
            { "0 - Beginning", "1 - Dusty Desert", "2 - New Jungle", "3 - Windy Water", "4 - Frosty Falls" };

        /// <summary>The Rewired actions of the game's input map.</summary>
        public static readonly string[] Actions =
            { "Jump", "Attack", "Bow", "Dash", "View", "Pause", "Ladder Vertical", "Horizontal Move" };

        /// <summary>
        /// Each level builder is wrapped in a lambda that calls Level() when the scene loads, so
        /// every load builds a fresh set of objects.
        /// </summary>
        public static void Register()
        {
            EngineHost.RegisterScene("Launch Screen", BuildLaunchScreen);
            EngineHost.RegisterScene("Start Menu", BuildStartMenu);
            // Level 0 alone ends the y 0 ground at x 900; the other levels keep the default end of
            // 2000.
            EngineHost.RegisterScene(Levels[0], () => BuildLevel0(Level(900)));
            EngineHost.RegisterScene(Levels[1], () => BuildLevel1(Level()));
            EngineHost.RegisterScene(Levels[2], () => BuildLevel2(Level()));
            EngineHost.RegisterScene(Levels[3], () => BuildLevel3(Level()));
            EngineHost.RegisterScene(Levels[4], () => BuildLevel4(Level()));
        }

        #region Pieces

        /// <summary>
        /// The component types go straight to the GameObject constructor. A null parent leaves the
        /// object at the scene root.
        /// </summary>
        public static GameObject Make(string name, Transform parent = null, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null)
            {
                // With worldPositionStays false, a new child keeps its zero local position and so
                // sits at its parent's origin; callers then set position or localPosition.
                go.transform.SetParent(parent, false);
            }

            return go;
        }

        /// <summary>
        /// Every text also gets an Animator, which Hud relies on when it takes the saving text's
        /// Animator. The text is empty unless one is given.
        /// </summary>
        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var t = Make(name, parent, typeof(TextMeshProUGUI), typeof(Animator)).GetComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        public static GameObject Button(string name, Transform parent, string label, UnityAction onClick)
        {
            var go = Make(name, parent, typeof(Image), typeof(Button));
            go.GetComponent<Button>().onClick.AddListener(onClick);
            // The label is a child text named after the button plus " Label", so Screen lists the
            // label under that name. The click action is added as a runtime onClick listener.
            Text(name + " Label", go.transform, label);
            return go;
        }

        /// <summary>
        /// A panel is an Image with an Animator. An inactive panel hides its children too, so their
        /// texts drop out of Program.Screen until something activates it.
        /// </summary>
        private static GameObject Panel(string name, Transform parent, bool active)
        {
            var go = Make(name, parent, typeof(Image), typeof(Animator));
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// The slider gets a child "Fill" SpriteRenderer; its range and value stay at the
        /// component's defaults.
        /// </summary>
        private static Slider Slider(string name, Transform parent)
        {
            var slider = Make(name, parent, typeof(Slider)).GetComponent<Slider>();
            Make(name + " Fill", slider.transform, typeof(SpriteRenderer));
            return slider;
        }

        /// <summary>
        /// Sprites are named by index, so Sprites("tip", 3) gives "tip 0", "tip 1" and "tip 2".
        /// </summary>
        private static Sprite[] Sprites(string name, int count)
        {
            var sprites = new Sprite[count];
            for (var i = 0; i < count; i++)
            {
                sprites[i] = new Sprite(name + " " + i);
            }

            return sprites;
        }

        /// <summary>
        /// The objects every scene has: GlobalVariables (with the music, XP system and control store),
        /// GameManager with its LevelLoader and loading screen, and the event system.
        /// </summary>
        public static GameManager Managers()
        {
            // One root object carries the global scripts and the music source, a 120 second
            // looping clip.
            var globals = Make("GlobalVariables", null, typeof(AudioSource), typeof(GlobalVariables),
                typeof(BackgroundMusicScript), typeof(XpSystemScript), typeof(UserDataStorePlayerPrefs));
            globals.GetComponent<AudioSource>().clip = new AudioClip("background music", 120f);
            globals.GetComponent<AudioSource>().loop = true;
            // There are 21 tip sprites, "tip 0" to "tip 20".
            globals.GetComponent<GlobalVariables>().tipSprites = Sprites("tip", 21);
            // The XP message prefab is the only XP system field set here.
            var xpMessage = EngineHost.Prefab("XP Message", typeof(TextMeshProUGUI));
            globals.GetComponent<XpSystemScript>().xpMessagePrefab = xpMessage;

            // The music plays from the scene's start (play on awake); the other sources play when a script says so.
            var manager = Make("GameManager", null, typeof(AudioSource), typeof(GameManager), typeof(LevelLoader));
            // Level later gives this source a 60 second ambiance clip; in the menus it has no
            // clip.
            manager.GetComponent<AudioSource>().playOnAwake = false;
            var gameManager = manager.GetComponent<GameManager>();
            // The click player is a child source with a 0.1 second clip that does not play on
            // awake.
            gameManager.uiClickPlayer = Make("UI Click", manager.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            gameManager.uiClickPlayer.clip = new AudioClip("click", 0.1f);
            gameManager.uiClickPlayer.playOnAwake = false;
            gameManager.dialogTextPrefab = EngineHost.Prefab("Dialog Text", typeof(TextMeshPro));
            // The damage text prefab adds a MeshRenderer and the DamagePopup script to a
            // TextMeshPro; the dialog prefab is a TextMeshPro alone.
            gameManager.damageTextPrefab = EngineHost.Prefab("Damage Text", typeof(MeshRenderer), typeof(TextMeshPro), typeof(DamagePopup));
            // The arrow points at a far door; its child picks its sprite by where it is from the player.
            var arrow = EngineHost.Prefab("Indicator Arrow");
            Make("Indicator", arrow.transform, typeof(SpriteRenderer), typeof(IndicatorScript))
                .GetComponent<IndicatorScript>().indicatorSprites = Sprites("indicator", 5);
            // The arrow gets its child before it is passed to MakePrefab, and the GameManager
            // keeps what MakePrefab returns.
            gameManager.indicatorArrow = EngineHost.MakePrefab(arrow);
            // The quest's title, message and progress texts are its children. The quest object is
            // passed to MakePrefab and is then assigned as defaultQuest.
            var quest = EngineHost.Prefab("Quest", typeof(Animator), typeof(QuestScript));
            var questScript = quest.GetComponent<QuestScript>();
            questScript.titleText = Text("Quest Title", quest.transform);
            questScript.messageText = Text("Quest Message", quest.transform);
            questScript.progressText = Text("Quest Progress", quest.transform);
            EngineHost.MakePrefab(quest);
            gameManager.defaultQuest = quest;

            var loader = manager.GetComponent<LevelLoader>();
            // The loading screen is an inactive root panel. Its bar and progress text also start
            // inactive inside it; the tip text does not.
            loader.loadingScreen = Panel("Loading Screen", null, false);
            loader.slider = Slider("Loading Bar", loader.loadingScreen.transform);
            loader.slider.gameObject.SetActive(false);
            loader.progressText = Text("Loading Progress", loader.loadingScreen.transform);
            loader.progressText.gameObject.SetActive(false);
            loader.tipText = Text("Loading Tip", loader.loadingScreen.transform);

            // Each scene gets an EventSystem here, which Program.Screen reads through
            // EventSystem.current to report the selected element.
            Make("EventSystem", null, typeof(EventSystem));
            return gameManager;
        }

        #endregion

        #region Menus

        /// <summary>
        /// This builds the managers, then a root canvas whose LaunchScreenScript drives the
        /// Animator on the same object. Its two mixers are new objects, apart from the ones Options
        /// creates.
        /// </summary>
        private static void BuildLaunchScreen()
        {
            Managers();
            // The start button is an Image with an Animator and no Button component; the gamepad
            // image is stored by its Animator.
            var canvas = Make("Launch Screen", null, typeof(Animator), typeof(LaunchScreenScript));
            var launch = canvas.GetComponent<LaunchScreenScript>();
            launch.animator = canvas.GetComponent<Animator>();
            launch.startButton = Make("Start Button", canvas.transform, typeof(Image), typeof(Animator));
            launch.gamepadImage = Make("Gamepad Image", canvas.transform, typeof(Image), typeof(Animator)).GetComponent<Animator>();
            launch.disclaimerTitle = Text("Disclaimer Title", canvas.transform).gameObject;
            launch.disclaimerText = Text("Disclaimer Text", canvas.transform).gameObject;
            launch.pressText = Text("Press Text", canvas.transform);
            launch.musicMixer = new AudioMixer("Music");
            launch.effectMixer = new AudioMixer("Effects");
            // The intro clip calls StartShowGui through an animation event at its end.
            EngineHost.PlayState(launch.animator, "Intro");
            EngineHost.AddAnimationEvent(launch.animator, "Intro", 1f, launch.StartShowGui);
        }

        /// <summary>
        /// Every panel but the main one starts inactive. Each panel's back or first button is
        /// stored in the menu's matching UiMainButton field.
        /// </summary>
        private static void BuildStartMenu()
        {
            Managers();
            var canvas = Make("Start Menu", null, typeof(MainMenuScript));
            var menu = canvas.GetComponent<MainMenuScript>();

            menu.mainPanel = Panel("Main Panel", canvas.transform, true);
            menu.mainMenuUiMainButton = Button("Continue Button", menu.mainPanel.transform, " continue", menu.ShowContinueRestart);
            Button("Options Button", menu.mainPanel.transform, " options", menu.ShowOptionsMenu);
            Button("Stats Button", menu.mainPanel.transform, " stats", menu.ShowStatsMenu);
            Button("Credits Button", menu.mainPanel.transform, " credits", menu.ShowCredits);
            Button("Bug Report Button", menu.mainPanel.transform, " report a bug", menu.OpenBugReportUrl);
            Button("Quit Button", menu.mainPanel.transform, " quit", menu.Quit);

            menu.continueRestartPanel = Panel("Continue Restart Panel", canvas.transform, false);
            menu.continueRestartUiMainButton = Button("Continue Game Button", menu.continueRestartPanel.transform, " continue", menu.ContinueGame);
            Button("Restart Button", menu.continueRestartPanel.transform, " new game", menu.ShowNewGame);
            Button("Continue Back Button", menu.continueRestartPanel.transform, " back", menu.HideContinueRestart);

            menu.newGamePanel = Panel("New Game Panel", canvas.transform, false);
            menu.newGameUiMainButton = Button("New Game Back Button", menu.newGamePanel.transform, " no, go back", menu.HideNewGame);
            // One listener erases the data, then shows the continue or restart panel, in that
            // order.
            Button("Clear Data Button", menu.newGamePanel.transform, " yes, erase my game", () =>
            {
                menu.ClearPlayerData();
                menu.ShowContinueRestart();
            });

            // The stats panel hangs under the Stats object, so StatsScript and its texts sit under
            // their own parent beside the other panels.
            var stats = Make("Stats", canvas.transform, typeof(StatsScript)).GetComponent<StatsScript>();
            menu.statsPanel = Panel("Stats Panel", stats.transform, false);
            stats.titleText = Text("Stats Title", menu.statsPanel.transform);
            stats.statsText = Text("Stats Text", menu.statsPanel.transform);
            menu.statsMenuUiMainButton = Button("Stats Back Button", menu.statsPanel.transform, " back", menu.HideStatsMenu);
            // The three stats buttons pass the screen names "general", "combat" and "items" to
            // ChangeScreen.
            Button("General Stats Button", menu.statsPanel.transform, " general", () => stats.ChangeScreen("general"));
            Button("Combat Stats Button", menu.statsPanel.transform, " combat", () => stats.ChangeScreen("combat"));
            Button("Items Stats Button", menu.statsPanel.transform, " items", () => stats.ChangeScreen("items"));

            menu.creditsPanel = Panel("Credits Panel", canvas.transform, false);
            menu.creditsUiMainButton = Button("Credits Back Button", menu.creditsPanel.transform, " back", menu.HideCredits);

            menu.optionsPanel = Panel("Options Panel", canvas.transform, false);
            // The options object is built before the back and tab buttons, so it comes first among
            // the options panel's children. The tabs pass "audio", "graphics" and "controls" to
            // ChangeActivePanel.
            var options = Options(menu.optionsPanel.transform);
            menu.optionsMenuUiMainButton = Button("Options Back Button", menu.optionsPanel.transform, " back", menu.HideOptionsMenu);
            Button("Audio Button", menu.optionsPanel.transform, " audio", () => options.ChangeActivePanel("audio"));
            Button("Graphics Button", menu.optionsPanel.transform, " graphics", () => options.ChangeActivePanel("graphics"));
            Button("Controls Button", menu.optionsPanel.transform, " controls", () => options.ChangeActivePanel("controls"));
        }

        /// <summary>The options panels, under the options panel of the start menu or of the pause screen.</summary>
        public static NewOptionsScript Options(Transform parent)
        {
            // The options object becomes a child of parent, and parent itself is recorded as
            // mainPanel. Its three sub-panels all start inactive.
            var go = Make("Options", parent, typeof(NewOptionsScript));
            var options = go.GetComponent<NewOptionsScript>();
            options.mainPanel = parent.gameObject;

            options.audioPanel = Panel("Audio Panel", go.transform, false);
            // These mixers are new objects named like the launch screen's, not the same instances.
            options.musicMixer = new AudioMixer("Music");
            options.effectsMixer = new AudioMixer("Effects");
            options.musicsSlider = Slider("Music Slider", options.audioPanel.transform);
            // Each slider's value event is wired to its setter, so a change of value calls
            // SetMusicsVolume or SetEffectsVolume with the new value.
            options.musicsSlider.onValueChanged.AddListener(options.SetMusicsVolume);
            // Each sub-panel's first element is kept in its MainButton field: the music slider
            // here, the poor button for graphics and the remap button for controls.
            options.audioMainButton = options.musicsSlider.gameObject;
            options.musicSliderValue = Text("Music Volume", options.audioPanel.transform);
            options.effectsSlider = Slider("Effects Slider", options.audioPanel.transform);
            options.effectsSlider.onValueChanged.AddListener(options.SetEffectsVolume);
            options.effectsSliderValue = Text("Effects Volume", options.audioPanel.transform);

            options.graphicsPanel = Panel("Graphics Panel", go.transform, false);
            // The quality buttons have two sprites, a default one and a "set" one.
            options.defaultQualitySprite = new Sprite("quality");
            options.setQualitySprite = new Sprite("quality set");
            // The poor, nice and wonderful buttons pass quality indexes 0, 1 and 2 to SetQuality.
            options.poorButton = Button("Poor Button", options.graphicsPanel.transform, "poor", () => options.SetQuality(0));
            options.niceButton = Button("Nice Button", options.graphicsPanel.transform, "nice", () => options.SetQuality(1));
            options.wonderfulButton = Button("Wonderful Button", options.graphicsPanel.transform, "wonderful", () => options.SetQuality(2));
            options.graphicsMainButton = options.poorButton;
            // The toggles are stored as GameObjects; only each Toggle's value event is wired here.
            options.fullScreenToggle = Make("Fullscreen Toggle", options.graphicsPanel.transform, typeof(Toggle));
            options.fullScreenToggle.GetComponent<Toggle>().onValueChanged.AddListener(options.SetFullScreen);
            options.vsyncToggle = Make("VSync Toggle", options.graphicsPanel.transform, typeof(Toggle));
            options.vsyncToggle.GetComponent<Toggle>().onValueChanged.AddListener(options.SetVSync);
            options.resolutionText = Text("Resolution", options.graphicsPanel.transform);
            Button("Previous Resolution Button", options.graphicsPanel.transform, "<", options.SetPreviousResolution);
            Button("Next Resolution Button", options.graphicsPanel.transform, ">", options.SetNextResolution);
            Button("Apply Button", options.graphicsPanel.transform, "apply", options.ApplyChanges);

            options.controlsPanel = Panel("Controls Panel", go.transform, false);
            options.controlsMainButton = Button("Remap Button", options.controlsPanel.transform, "change controls", options.ShowRemapMenu);
            // There is one glyph text for each of Jump, Attack, Bow, Pause, Dash and View; Ladder
            // Vertical and Horizontal Move have none.
            options.jumpText = Text("Jump Glyph", options.controlsPanel.transform);
            options.attackText = Text("Attack Glyph", options.controlsPanel.transform);
            options.bowText = Text("Bow Glyph", options.controlsPanel.transform);
            options.pauseText = Text("Pause Glyph", options.controlsPanel.transform);
            options.dashText = Text("Dash Glyph", options.controlsPanel.transform);
            options.viewText = Text("View Glyph", options.controlsPanel.transform);
            // The remap panel goes to parent's parent, beside the panel that holds the options.
            // That is the Start Menu canvas in the menu and the pause screen in a level. A parent
            // at the root leaves the panel at the root too.
            options.remapPanel = Panel("Remap Panel", parent.parent, false);
            options.remapMainButton = Button("Remap Done Button", options.remapPanel.transform, "done", options.HideRemapMenu);
            return options;
        }

        #endregion

        #region Levels

        /// <summary>The objects a level's cinematics script and its player need.</summary>
        public sealed class LevelObjects
        {
            /// <summary>
            /// GameManager comes from Managers, and Level creates the other fields. The level
            /// builders then add their own cinematics script to Cinematics.
            /// </summary>
            public GameManager GameManager;
            public GameObject Player;
            public CinemachineVirtualCamera VirtualCamera;
            public Camera PlayerCamera;
            public Light2D GlobalLight;
            public GameObject Cinematics;
        }

        /// <summary>
        /// What every level holds: managers, HUD, pause screen, game over panel, player, cameras, global
        /// light, ground at y 0 up to groundEnd, and the object of the level's cinematics script (with its
        /// LevelLoader and ambiance).
        /// </summary>
        private static LevelObjects Level(float groundEnd = 2000)
        {
            // Levels start from the same managers as the menus.
            var level = new LevelObjects { GameManager = Managers() };
            // Managers has already turned off playOnAwake for this source.
            level.GameManager.GetComponent<AudioSource>().clip = new AudioClip("ambiance music", 60f);
            // The CheatFactory is added to the GameManager object in levels only; the menus do not
            // get one.
            level.GameManager.gameObject.AddComponent<CheatFactory>();

            // The global light goes to the player's StoneSystem and to each level's cinematics
            // script.
            level.GlobalLight = Make("Global Light", null, typeof(Light2D)).GetComponent<Light2D>();
            // The main camera carries an AudioReverbFilter beside the Camera and is handed to
            // level 0's cinematics as playerCamera.
            var cameras = Make("Main Camera", null, typeof(Camera), typeof(AudioReverbFilter));
            level.PlayerCamera = cameras.GetComponent<Camera>();
            var virtualCamera = Make("CM Player Camera", null, typeof(CinemachineVirtualCamera),
                typeof(CinemachineBasicMultiChannelPerlin), typeof(CinemachineVolumeSettings));
            level.VirtualCamera = virtualCamera.GetComponent<CinemachineVirtualCamera>();
            level.VirtualCamera.m_Lens.FieldOfView = 100;
            // The profile holds color adjustments and chromatic aberration and goes to the virtual
            // camera's volume settings. Player later passes those same settings to StoneSystem as
            // cvs.
            var profile = new VolumeProfile();
            profile.Add<ColorAdjustments>();
            profile.Add<ChromaticAberration>();
            virtualCamera.GetComponent<CinemachineVolumeSettings>().m_Profile = profile;

            // Worked example with the default end: Ground("Ground", -2000, 2000, 0) is a box 4000
            // wide centred at (0, -0.5), its top at y 0, where Player stands.
            Ground("Ground", -2000, groundEnd, 0);

            Hud();
            // The game over panel is an inactive root panel, stored on the GameManager.
            var gameOver = Panel("Game Over Panel", null, false);
            // The retry reads "CurrentFloor" when clicked, not when the level is built, and loads
            // through the GameManager's LevelLoader.
            Button("Game Over Retry Button", gameOver.transform, "retry", () =>
                level.GameManager.GetComponent<LevelLoader>().LoadLevel(PlayerPrefs.GetString("CurrentFloor", Levels[0])));
            level.GameManager.gameOverPanel = gameOver;

            // The pause object is at the root; its screen starts inactive.
            var pause = Make("Pause", null, typeof(PauseScript)).GetComponent<PauseScript>();
            pause.pauseScreen = Panel("Pause Screen", pause.transform, false);
            pause.pauseMainButton = Button("Resume Button", pause.pauseScreen.transform, "resume", pause.Resume);
            Button("Respawn Point Button", pause.pauseScreen.transform, "back to the last respawn point", pause.BackToRespawnPoint);
            // The pause options panel sits inside the pause screen and starts inactive. The
            // options button shows it by SetActive alone, without calling PauseScript, and Options
            // puts its remap panel under the pause screen.
            var optionsPanel = Panel("Pause Options Panel", pause.pauseScreen.transform, false);
            pause.optionsScript = Options(optionsPanel.transform);
            Button("Pause Options Button", pause.pauseScreen.transform, "options", () => optionsPanel.SetActive(true));

            // The player is built after the cameras and light, because Player reads
            // level.VirtualCamera and level.GlobalLight.
            level.Player = Player(level);
            // The cinematics object carries a second LevelLoader and the ambiance source. That
            // source starts silent unless a level builder turns playOnAwake on, as level 1's does.
            level.Cinematics = Make("Cinematics", null, typeof(AudioSource), typeof(LevelLoader));
            var ambiance = level.Cinematics.GetComponent<AudioSource>();
            ambiance.clip = new AudioClip("ambiance", 60f);
            ambiance.loop = true;
            ambiance.playOnAwake = false;
            var loader = level.Cinematics.GetComponent<LevelLoader>();
            var ownLoader = level.GameManager.GetComponent<LevelLoader>();
            // The second loader shares the GameManager loader's loading screen, bar and texts
            // instead of getting its own.
            loader.loadingScreen = ownLoader.loadingScreen;
            loader.slider = ownLoader.slider;
            loader.progressText = ownLoader.progressText;
            loader.tipText = ownLoader.tipText;
            return level;
        }

        private static void Hud()
        {
            // All HUD parts hang from one root object. Its source holds a 1 second looping alarm
            // that does not play on awake.
            var hudObject = Make("HUD", null, typeof(AudioSource), typeof(HudScript));
            var hud = hudObject.GetComponent<HudScript>();
            var t = hudObject.transform;
            hudObject.GetComponent<AudioSource>().clip = new AudioClip("low life alarm", 1f);
            hudObject.GetComponent<AudioSource>().loop = true;
            hudObject.GetComponent<AudioSource>().playOnAwake = false;
            hud.healthbar = Make("Health Bar", t, typeof(Animator));
            hud.healthbarSlider = Slider("Health Slider", hud.healthbar.transform);
            hud.healthbarText = Text("Health Text", hud.healthbar.transform);
            hud.fillHealthSlider = Make("Health Fill", hud.healthbar.transform, typeof(Animator), typeof(Image)).GetComponent<Animator>();
            hud.shieldbar = Make("Shield Bar", t, typeof(Animator));
            hud.shieldbarSlider = Slider("Shield Slider", hud.shieldbar.transform);
            hud.shieldbarText = Text("Shield Text", hud.shieldbar.transform);
            hud.timeText = Text("Time Text", t);
            hud.arrowsPanel = Make("Arrows Panel", t, typeof(Image));
            hud.currentArrowsText = Text("Arrows Text", hud.arrowsPanel.transform);
            hud.maxArrowsText = Text("Max Arrows Text", hud.arrowsPanel.transform);
            hud.levelText = Text("Level Text", t);
            // savingText takes the Animator that Text puts on every label; its text reads
            // "saving..." from the start.
            hud.savingText = Text("Saving Text", t, "saving...").GetComponent<Animator>();
            hud.questStartPosition = Make("Quests", t).transform;
            hud.xpMessageLocation = Make("XP Messages", t).transform;
            hud.xpLevelText = Text("XP Level Text", t);
            hud.xpCurrentText = Text("XP Text", t);
            hud.xpSlider = Slider("XP Slider", t);
            // The "new level !" text starts inactive.
            hud.newLevelText = Text("New Level Text", t, "new level !").gameObject;
            hud.newLevelText.SetActive(false);
            hud.stonePanel = Make("Stone Panel", t, typeof(Image), typeof(Animator));
            hud.stoneText = Text("Stone Text", hud.stonePanel.transform);
            hud.stoneTimeText = Text("Stone Time Text", hud.stonePanel.transform);
            hud.stoneImage = Make("Stone Image", hud.stonePanel.transform, typeof(Image)).GetComponent<Image>();
            hud.tipPanel = Make("Tip Panel", t, typeof(Animator));
            hud.tipTitle = Text("Tip Title", hud.tipPanel.transform);
            hud.tipText = Text("Tip Text", hud.tipPanel.transform);
            hud.tipImage = Make("Tip Image", hud.tipPanel.transform, typeof(Image)).GetComponent<Image>();
            // The message box and help are stored as GameObjects; overviewObject keeps the text
            // component itself.
            hud.messageBox = Text("Message Box", t).gameObject;
            hud.helpObject = Text("Help", t).gameObject;
            hud.overviewObject = Text("Overview Help", t);
        }

        private static GameObject Player(LevelObjects level)
        {
            // One object holds the physics body, the controller scripts and the combat systems.
            var player = Make("Player", null, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator),
                typeof(AudioSource), typeof(SpriteRenderer), typeof(CharacterController2D), typeof(PlayerMovement),
                typeof(PlayerScript), typeof(StoneSystem), typeof(PlayerSystem));
            player.tag = "Player";
            // Worked example: at y 1 with a 1 by 2 box, the body spans y 0 to 2 and rests on the
            // ground top at 0. The ground check at local y -1 sits on its bottom edge.
            player.transform.position = new Vector3(0, 1, 0);
            player.GetComponent<BoxCollider2D>().size = new Vector2(1, 2);
            // Gravity scale is 4, and rotation is frozen so the box never tips.
            player.GetComponent<Rigidbody2D>().gravityScale = 4;
            player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
            player.GetComponent<CharacterController2D>().groundCheck = Make("Ground Check", player.transform).transform;
            player.GetComponent<CharacterController2D>().groundCheck.localPosition = new Vector3(0, -1, 0);
            // The player's controller: IsDead, set by GameManager.EndGame, plays "Dead".
            EngineHost.AddTransition(player.GetComponent<Animator>(), "IsDead", "Dead");

            // Health and shield both cap at 100.
            var system = player.GetComponent<PlayerSystem>();
            system.maxHealth = 100;
            system.maxShield = 100;
            // The system shares the level's virtual camera with the cinematics scripts.
            system.virtualCamera = level.VirtualCamera;
            system.bowSpawn = Make("Bow Spawn", player.transform).transform;
            // The bow spawn and attack point sit 1 unit ahead of the body. Attacks reach 1.5 units
            // from there, wait 0.3 seconds between them and deal 20.
            system.bowSpawn.localPosition = new Vector3(1, 0.2f, 0);
            system.attackPos = Make("Attack Position", player.transform).transform;
            system.attackPos.localPosition = new Vector3(1, 0, 0);
            system.attackRange = 1.5f;
            system.startTimeBetweenAttack = 0.3f;
            // The enemy mask is the "Ennemy" layer that LevelEnemy puts every enemy on.
            system.whatIsEnnemy = LayerMask.GetMask("Ennemy");
            system.currentWeaponDamage = 20;
            system.hitEffect = EngineHost.Prefab("Hit Effect", typeof(ParticleSystem));
            // The arrow prefab sits on its own "Arrow" layer, has gravity scale 0 and hits through
            // a 1 by 0.2 trigger box.
            system.arrow = EngineHost.Prefab("Arrow", typeof(Rigidbody2D), typeof(BoxCollider2D),
                typeof(SpriteRenderer), typeof(Sprites._Main_character.Bow.Arrow.ArrowScript));
            system.arrow.layer = LayerMask.NameToLayer("Arrow");
            system.arrow.GetComponent<Rigidbody2D>().gravityScale = 0;
            system.arrow.GetComponent<BoxCollider2D>().isTrigger = true;
            system.arrow.GetComponent<BoxCollider2D>().size = new Vector2(1, 0.2f);
            system.arrow.GetComponent<Sprites._Main_character.Bow.Arrow.ArrowScript>().explosionParticle =
                EngineHost.Prefab("Arrow Explosion", typeof(ParticleSystem));

            var script = player.GetComponent<PlayerScript>();
            // The overview screen is an inactive root panel; its inner panel is active, so it
            // shows as soon as the screen does.
            script.overviewScreen = Panel("Overview Screen", null, false);
            script.overviewPanel = Panel("Overview Panel", script.overviewScreen.transform, true);

            var stones = player.GetComponent<StoneSystem>();
            // StoneSystem gets the global light and the volume settings holding the profile built
            // in Level.
            stones.globalLight = level.GlobalLight;
            stones.cvs = level.VirtualCamera.GetComponent<CinemachineVolumeSettings>();
            return player;
        }

        /// <summary>
        /// A prop is a root object with the given components.
        /// </summary>
        private static GameObject Prop(string name, params Type[] components) => Make(name, null, components);

        private static void BuildLevel0(LevelObjects level)
        {
            // Each level builder adds its own cinematics component to the shared Cinematics object
            // and fills it from the level's objects.
            var cinematics = level.Cinematics.AddComponent<Level0Cinematics>();
            cinematics.virtualCamera = level.VirtualCamera;
            cinematics.playerCamera = level.PlayerCamera;
            // The intro camera prop holds both a Camera and a virtual camera and starts disabled;
            // its target is an Animator prop.
            cinematics.cmCamera1 = Prop("CM Intro Camera", typeof(Camera), typeof(CinemachineVirtualCamera)).GetComponent<Camera>();
            cinematics.cmCamera1.enabled = false;
            cinematics.cmCamera1Target = Prop("CM Intro Target", typeof(Animator)).GetComponent<Animator>();
            // The XP particles are a single-element array.
            cinematics.xpParticles = new[] { Prop("XP Particles", typeof(ParticleSystem)) };
            cinematics.beginCinematicScreen = Panel("Begin Cinematic Screen", null, false);
            cinematics.imageCinematicScreen = Panel("Begin Cinematic Image", cinematics.beginCinematicScreen.transform, true);
            cinematics.ambianceSound1 = new AudioClip("ambiance 1", 60f);
            cinematics.teleportSound = new AudioClip("teleport", 2f);
            // The level lies at its own height (its respawn spots, y -62 to -144), below where a new game starts:
            // the ground ends at x 900 over its floor, on which the boss's arena lies. The last respawn point before
            // the boss saves the spot level 1 starts from.
            Ground("Lower Floor", -40, 2000, -145);
            // Worked example: the lower floor's top is y -145, so the respawn point and the boss
            // at -144 sit one unit above it. With LevelEnemy's 2 by 2 box, the boss spans y -145
            // to -143.
            RespawnPoint(931, -144);
            cinematics.firstBoss = RunningBlade("[BOSS] Running Blade", new Vector3(1010, -144, 0));
            cinematics.firstBoss.GetComponent<RunningBladeIa>().isBoss = true;
            cinematics.firstBoss.GetComponent<RunningBladeIa>().onBossDie.AddListener(cinematics.KillBoss);
            // Along x: respawn 931, boss trigger 940, boss 1010, exit 1035. onBossDie calls
            // KillBoss and activates the exit trigger.
            Trigger("Boss Trigger", 940, cinematics.StartFirstBossCinematic);
            Trigger("Exit Trigger", 1035, cinematics.StartFirstBossEndCinematic, cinematics.firstBoss.GetComponent<RunningBladeIa>().onBossDie);
            cinematics.pressurePlate1 = Prop("Pressure Plate 1", typeof(Animator), typeof(BoxCollider2D));
            cinematics.pressurePlate2 = Prop("Pressure Plate 2", typeof(Animator), typeof(BoxCollider2D));
            cinematics.pressurePlate3 = Prop("Pressure Plate 3", typeof(Animator), typeof(BoxCollider2D));
            // The plates hold the minions above the boss's arena.
            cinematics.pressurePlate1.transform.position = new Vector3(995, -132, 0);
            cinematics.pressurePlate2.transform.position = new Vector3(1000, -132, 0);
            cinematics.pressurePlate3.transform.position = new Vector3(1005, -132, 0);
            cinematics.robitSbire1 = Prop("Robit", typeof(Animator));
            cinematics.harpieSbire1 = Prop("Harpie", typeof(Animator));
            cinematics.backgroundBossMusic = new AudioClip("boss music", 120f);
            cinematics.globalLight = level.GlobalLight;
            cinematics.teleportEffect = Prop("Teleport Effect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// The level 1 scene: trapdoors, the second floor, a Running Blade miniboss and the Giant
        /// Worm boss.
        /// </summary>
        private static void BuildLevel1(LevelObjects level)
        {
            var cinematics = level.Cinematics.AddComponent<Level1Cinematics>();
            cinematics.virtualCamera = level.VirtualCamera;
            cinematics.globalLight = level.GlobalLight;
            cinematics.teleportSound = new AudioClip("teleport", 2f);
            // Its script plays the ambiance only for a saved game: the scene's source plays it from the start.
            level.Cinematics.GetComponent<AudioSource>().playOnAwake = true;
            // Four trapdoors, each an Animator with a BoxCollider2D, placed by Line below.
            cinematics.trapdoor1 = Prop("Trapdoor 1", typeof(Animator), typeof(BoxCollider2D));
            cinematics.trapdoor2 = Prop("Trapdoor 2", typeof(Animator), typeof(BoxCollider2D));
            cinematics.trapdoor3 = Prop("Trapdoor 3", typeof(Animator), typeof(BoxCollider2D));
            cinematics.trapdoor4 = Prop("Trapdoor 4", typeof(Animator), typeof(BoxCollider2D));
            // The second floor (y 506, under the level's respawn spots, high enough for the worm's dive): the player
            // rises onto it through the trapdoors from a ledge below, then meets its respawn point, the miniboss and
            // the worm.
            Line(858.5f, 505.5f, cinematics.trapdoor1, cinematics.trapdoor2, cinematics.trapdoor3, cinematics.trapdoor4);
            Ground("Second Floor", -110, 858, 506);
            Ground("Second Floor Arena", 862, 2000, 506);
            // The start ledge lies 40 units lower, from x 855 to 865 at y 466. The start spot at
            // (860, 467) stands one unit above it, under the trapdoors.
            Ground("Second Floor Start Ledge", 855, 865, 466);
            cinematics.secondFloorStart = Prop("Second Floor Start").transform;
            cinematics.secondFloorStart.position = new Vector3(860, 467, 0);
            RespawnPoint(883, 507);
            // Along x on the second floor: respawn 883, miniboss trigger 905, miniboss 940, boss
            // trigger 990, worm 1030, exit 1110.
            var miniboss = RunningBlade("[BOSS] Running Blade", new Vector3(940, 507, 0)).GetComponent<RunningBladeIa>();
            miniboss.isBoss = true;
            miniboss.onBossDie.AddListener(cinematics.KillMiniboss);
            // One trigger starts both the cinematic and the miniboss's own script; the miniboss's
            // death calls KillMiniboss.
            Trigger("Miniboss Trigger", 905, () =>
            {
                cinematics.StartMiniboss();
                miniboss.StartBoss();
            });
            cinematics.firstBoss = GiantWorm(new Vector3(1030, 512, 0));
            cinematics.firstBoss.GetComponent<GiantWormIa>().dieEvent.AddListener(cinematics.KillBoss);
            // The worm's dieEvent calls KillBoss and StartSecondBossEndCinematic1 and activates
            // the exit trigger, which runs StartSecondBossEndCinematic2.
            cinematics.firstBoss.GetComponent<GiantWormIa>().dieEvent.AddListener(cinematics.StartSecondBossEndCinematic1);
            Trigger("Boss Trigger", 990, cinematics.StartSecondBossCinematic);
            Trigger("Exit Trigger", 1110, cinematics.StartSecondBossEndCinematic2, cinematics.firstBoss.GetComponent<GiantWormIa>().dieEvent);
            cinematics.backgroundBossMusic = new AudioClip("boss music", 120f);
            cinematics.teleportEffect2 = Prop("Teleport Effect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// The level 2 scene: a two-height floor, the arena with its door, and the Jungle Boss.
        /// </summary>
        private static void BuildLevel2(LevelObjects level)
        {
            var cinematics = level.Cinematics.AddComponent<Level2Cinematics>();
            cinematics.virtualCamera = level.VirtualCamera;
            cinematics.globalLight = level.GlobalLight;
            cinematics.ambianceSound1 = new AudioClip("ambiance 1", 60f);
            cinematics.teleportSound = new AudioClip("teleport", 2f);
            // The start at (883, 1339) is one unit above the floor top of 1338, under the
            // trapdoors at x 881.5 to 884.5, y 1358.
            cinematics.playerStartPosition = Prop("Player Start").transform;
            cinematics.playerStartPosition.position = new Vector3(883, 1339, 0);
            cinematics.trapdoor1 = Prop("Trapdoor 1", typeof(Animator), typeof(BoxCollider2D));
            cinematics.trapdoor2 = Prop("Trapdoor 2", typeof(Animator), typeof(BoxCollider2D));
            cinematics.trapdoor3 = Prop("Trapdoor 3", typeof(Animator), typeof(BoxCollider2D));
            cinematics.trapdoor4 = Prop("Trapdoor 4", typeof(Animator), typeof(BoxCollider2D));
            Line(881.5f, 1358, cinematics.trapdoor1, cinematics.trapdoor2, cinematics.trapdoor3, cinematics.trapdoor4);
            // The level lies at its own height (its respawn spots, y 1325 to 1427): ground at y 1324 under its first
            // spots, then a floor at y 1338 under the start, the arena, the last respawn point, the boss and the exit.
            Ground("Lower Floor", -2000, 215, 1324);
            Ground("Floor", 215, 2000, 1338);
            // Along x: arena trigger 950, spawners 975 and 1000, arena door 1020, respawn 1094,
            // boss trigger 1200, boss 1280, exit 1345.
            RespawnPoint(1094, 1339);
            cinematics.warmupScaleBird = Prop("Scale Bird", typeof(Animator));
            Arena();
            // The boss hangs above the arena's right side until its cinematic pushes it down, turned toward the
            // player (x scale -1).
            cinematics.floorBoss = LevelEnemy("Jungle Boss", "Jungle Boss", 200, new Vector3(1280, 1349.5f, 0), typeof(Rigidbody2D),
                typeof(JungleBossIa));
            cinematics.floorBoss.GetComponent<Rigidbody2D>().gravityScale = 0;
            cinematics.floorBoss.transform.localScale = new Vector3(-1, 1, 1);
            // The boss gets a solid 3 by 3 box instead of LevelEnemy's 2 by 2 trigger. At y 1349.5
            // it spans 1348 to 1351, 10 units above the floor top.
            cinematics.floorBoss.GetComponent<BoxCollider2D>().size = new Vector2(3, 3);
            cinematics.floorBoss.GetComponent<BoxCollider2D>().isTrigger = false;
            cinematics.floorBoss.GetComponent<JungleBossIa>().dieEvent.AddListener(cinematics.EndBossCinematic);
            // The life indicator is a child TextMeshPro 2.5 units above the boss, reading the
            // boss's EnnemySystem.
            var label = Make("Life Indicator", cinematics.floorBoss.transform, typeof(TextMeshPro), typeof(Animator),
                typeof(EnemyLifeIndicatorScript));
            label.transform.localPosition = new Vector3(0, 2.5f, 0);
            label.GetComponent<EnemyLifeIndicatorScript>().ennemySystem = cinematics.floorBoss.GetComponent<EnnemySystem>();
            Trigger("Boss Trigger", 1200, cinematics.StartBoss);
            Trigger("Exit Trigger", 1345, cinematics.StartFloorEndCinematic, cinematics.floorBoss.GetComponent<JungleBossIa>().dieEvent);
            // The two minions are Animator props at the origin; sbire1 and sbire2 name them.
            cinematics.sbire1 = Prop("Minion 1", typeof(Animator));
            cinematics.sbire2 = Prop("Minion 2", typeof(Animator));
            cinematics.backgroundBossMusic = new AudioClip("boss music", 120f);
            cinematics.teleportEffect2 = Prop("Teleport Effect", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// The level 3 scene: a stepped floor and the water boss.
        /// </summary>
        private static void BuildLevel3(LevelObjects level)
        {
            var cinematics = level.Cinematics.AddComponent<Level3Cinematics>();
            cinematics.virtualCamera = level.VirtualCamera;
            cinematics.globalLight = level.GlobalLight;
            // A single start trapdoor sits at (-149, 1997.5). It fills the 1 unit gap between x
            // -149.5 and -148.5 that the two floor stretches leave, its centre half a unit below
            // the floor top.
            cinematics.startTrapdoors = new[] { Prop("Start Trapdoor", typeof(Animator), typeof(BoxCollider2D)) };
            Line(-149, 1997.5f, cinematics.startTrapdoors);
            cinematics.playerStartPosition = Prop("Player Start").transform;
            // The start spot at (-149, 1990) lies 7.5 units below the trapdoor.
            cinematics.playerStartPosition.position = new Vector3(-149, 1990, 0);
            // The level lies at its own height (its respawn spots, y 1999 to 2049): the start trapdoor lies in a floor
            // at y 1998, which climbs in steps of 2 to y 2010 under the last respawn point, the boss and its arena.
            Ground("Floor", -2000, -149.5f, 1998);
            Ground("Floor", -148.5f, 1248, 1998);
            // Worked example: for i from 1 to 5, each step is 8 wide and 2 higher. i 1 spans x
            // 1248 to 1256 at y 2000, and i 5 spans 1280 to 1288 at 2008; the upper floor at 2010
            // begins where the last step ends.
            for (var i = 1; i < 6; i++)
            {
                Ground("Step", 1240 + 8 * i, 1248 + 8 * i, 1998 + 2 * i);
            }

            Ground("Upper Floor", 1288, 2000, 2010);
            RespawnPoint(1324, 2011);
            // The water boss's solid 4 by 8 box at y 2014 spans 2010 to 2018, its bottom on the
            // upper floor's top.
            var boss = LevelEnemy("Water Boss", "Water Boss", 200, new Vector3(1384, 2014, 0), typeof(WaterBossScript));
            boss.GetComponent<BoxCollider2D>().size = new Vector2(4, 8);
            boss.GetComponent<BoxCollider2D>().isTrigger = false;
            boss.GetComponent<WaterBossScript>().dieEvent.AddListener(cinematics.EndBoss);
            // The small tentacle is a scene enemy at (1390, 2011) with 100 health. The boss gets
            // it as an object, not through MakePrefab.
            boss.GetComponent<WaterBossScript>().smallTentacle =
                LevelEnemy("Tentacle", "Tentacle", 100, new Vector3(1390, 2011, 0), typeof(SmallTentacleScript));
            cinematics.waterBoss = boss;
            // Along x: respawn 1324, boss trigger 1370, boss 1384. This level builds no exit
            // trigger; the boss's dieEvent calls EndBoss.
            Trigger("Boss Trigger", 1370, cinematics.StartBoss);
            cinematics.bossAmbianceMusic = new AudioClip("boss ambiance", 120f);
        }

        /// <summary>
        /// The level 4 scene: one floor, the final boss and its TV, and the end panels.
        /// </summary>
        private static void BuildLevel4(LevelObjects level)
        {
            var cinematics = level.Cinematics.AddComponent<Level4Cinematics>();
            cinematics.startTrapdoors = new[] { Prop("Start Trapdoor", typeof(Animator), typeof(BoxCollider2D)) };
            // The start trapdoor stands at (68, 2488), the start spot 5 units below it, and the
            // floor top 23 units lower still at 2460.
            Line(68, 2488, cinematics.startTrapdoors);
            cinematics.playerStartPosition = Prop("Player Start").transform;
            cinematics.playerStartPosition.position = new Vector3(68, 2483, 0);
            cinematics.globalLight = level.GlobalLight;
            cinematics.bossMusicTheme = new AudioClip("boss theme", 120f);
            // The level lies at its own height (its respawn spots, y 2461 to 2543): the start trapdoor stands above a
            // floor at y 2460, which holds the last respawn point, the boss and its TV.
            Ground("Floor", -2000, 2000, 2460);
            // Along x: respawn 889, boss trigger 1640, boss 1680, TV 1700. The trigger calls
            // StartBossCinematic_EditorOnly.
            RespawnPoint(889, 2461);
            cinematics.finalBoss = FinalBoss(new Vector3(1680, 2462, 0));
            cinematics.tvBreakSound = new AudioClip("tv break", 2f);
            cinematics.bossTv = Prop("Boss TV", typeof(Animator));
            cinematics.bossTv.transform.position = new Vector3(1700, 2468, 0);
            Trigger("Boss Trigger", 1640, cinematics.StartBossCinematic_EditorOnly);
            // The end canvas and the credits panel are inactive root panels.
            cinematics.tfpCanvas = Panel("End Canvas", null, false);
            cinematics.virtualCamera = level.VirtualCamera;
            cinematics.creditsMusic = new AudioClip("credits music", 97f);
            cinematics.creditsHud = Panel("Credits", null, false);
        }

        /// <summary>
        /// Level 2's arena on the way to its boss: its trigger starts three waves of Running Blades from two
        /// spawners (2, 1 and 1); the win opens the arena's door.
        /// </summary>
        private static void Arena()
        {
            // The arena script gets its spawners here, and its onWin is wired to the door opener
            // below.
            var arena = Prop("Arena", typeof(Level2Arena1Script)).GetComponent<Level2Arena1Script>();
            // One Running Blade is built and passed to MakePrefab; the spawners list that result,
            // not a scene enemy.
            var blade = EngineHost.MakePrefab(RunningBlade("Running Blade", Vector3.zero));
            // Each spawner stands at y 1339, one unit above the floor top, with its own list of
            // objects to spawn.
            GameObject Spawner(float x, params GameObject[] enemies)
            {
                var spawner = Prop("Enemy Spawner", typeof(EnemySpawner));
                spawner.transform.position = new Vector3(x, 1339, 0);
                spawner.GetComponent<EnemySpawner>().enemiesToSpawn = enemies;
                return spawner;
            }

            // The two spawners stand at x 975 and 1000, between the arena trigger at 950 and the
            // door at 1020.
            arena.spawns = new[] { Spawner(975, blade, blade, blade), Spawner(1000, blade, EngineHost.Prefab("Default Object"), null) };
            Trigger("Arena Trigger", 950, arena.StartArena);
            var opener = Prop("Arena Door Opener", typeof(DoorOpenerScript)).GetComponent<DoorOpenerScript>();
            opener.opener = Prop("Opener", typeof(Animator));
            opener.guard = Prop("Guard", typeof(Animator));
            opener.poulie = Prop("Poulie", typeof(Animator));
            opener.door = Prop("Arena Door", typeof(Animator), typeof(BoxCollider2D));
            // Higher than a double jump; it rises 4 to let the player under.
            opener.door.transform.position = new Vector3(1020, 1344, 0);
            // Worked example: the 1 by 12 door at y 1344 spans 1338 to 1350, from the floor top
            // up.
            opener.door.GetComponent<BoxCollider2D>().size = new Vector2(1, 12);
            // Winning the arena calls OpenDoor on the opener, which holds the opener, guard,
            // poulie and door props.
            arena.onWin.AddListener(opener.OpenDoor);
        }

        /// <summary>A stretch of the level's ground (tag and layer "Foreground") from x to x2, its top at y.</summary>
        private static void Ground(string name, float x, float x2, float y)
        {
            // Every stretch is tagged and layered "Foreground".
            var ground = Prop(name, typeof(BoxCollider2D));
            ground.tag = "Foreground";
            ground.layer = LayerMask.NameToLayer("Foreground");
            // Worked example: Ground("Floor", 215, 2000, 1338) centres a 1785 by 1 box at (1107.5,
            // 1337.5), so its top lies at 1338.
            ground.transform.position = new Vector3((x + x2) / 2, y - 0.5f, 0);
            ground.GetComponent<BoxCollider2D>().size = new Vector2(x2 - x, 1);
        }

        /// <summary>A respawn point: the player passing it saves the game at its spot.</summary>
        private static void RespawnPoint(float x, float y)
        {
            // The box is a trigger, so the player passes through it. The point's Light2D is handed
            // to its script as objectLight, and its text is "respawn point".
            var point = Prop("Respawn Point", typeof(BoxCollider2D), typeof(Animator), typeof(Light2D), typeof(RespawnPointScript));
            point.transform.position = new Vector3(x, y, 0);
            point.GetComponent<BoxCollider2D>().isTrigger = true;
            point.GetComponent<RespawnPointScript>().text = "respawn point";
            point.GetComponent<RespawnPointScript>().objectLight = point.GetComponent<Light2D>();
        }

        /// <summary>Lines trapdoors up from x at height y, above the spot where the level's intro starts the player.</summary>
        private static void Line(float x, float y, params GameObject[] trapdoors)
        {
            // Trapdoor i goes to x + i, so n trapdoors take n consecutive unit spots from x, all
            // at height y.
            for (var i = 0; i < trapdoors.Length; i++)
            {
                trapdoors[i].transform.position = new Vector3(x + i, y, 0);
            }
        }

        /// <summary>
        /// A trigger box of the level across its whole height at x: the player passing it starts a cinematic. An exit
        /// is there only once the boss's death opens the way (opensOn).
        /// </summary>
        private static void Trigger(string name, float x, UnityAction action, UnityEvent opensOn = null)
        {
            // The box is a trigger, and its TriggerBoxScript's whatToDo runs the action.
            var trigger = Prop(name, typeof(BoxCollider2D), typeof(TriggerBoxScript));
            trigger.transform.position = new Vector3(x, 0, 0);
            trigger.GetComponent<BoxCollider2D>().isTrigger = true;
            trigger.GetComponent<BoxCollider2D>().size = new Vector2(1, 6000);
            trigger.GetComponent<TriggerBoxScript>().whatToDo.AddListener(action);
            // Worked example: at y 0 with height 6000, the box spans y -3000 to 3000, taking in
            // every level height from -145 to 2543. Given opensOn, it starts inactive and that
            // event's listener activates it; a second firing only activates it again.
            trigger.SetActive(opensOn == null);
            opensOn?.AddListener(() => trigger.SetActive(true));
        }

        /// <summary>
        /// The spot's position is local to parent. Under a root at the origin, such as Laser Paths,
        /// that equals its world spot.
        /// </summary>
        private static Transform Spot(string name, Transform parent, float x, float y)
        {
            var spot = Make(name, parent).transform;
            spot.localPosition = new Vector3(x, y, 0);
            return spot;
        }

        /// <summary>
        /// An enemy of a level as the scene holds it: on the "Ennemy" layer with a trigger body, its EnnemySystem
        /// (name, health, blood), animator and sound, and its own scripts.
        /// </summary>
        public static GameObject LevelEnemy(string name, string ennemyName, int maxHealth, Vector3 position, params Type[] components)
        {
            // The base components come first, then the extra types in the order given.
            var enemy = Make(name, null, typeof(BoxCollider2D), typeof(Animator), typeof(AudioSource), typeof(EnnemySystem));
            foreach (var type in components)
            {
                enemy.AddComponent(type);
            }

            // The "Ennemy" tag and layer match the player's whatIsEnnemy mask.
            enemy.tag = "Ennemy";
            enemy.layer = LayerMask.NameToLayer("Ennemy");
            enemy.transform.position = position;
            // The default 2 by 2 trigger box, centred one unit above a floor top, rests on it. The
            // Jungle Boss, the Water Boss and the Compi set isTrigger back to false.
            enemy.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
            enemy.GetComponent<BoxCollider2D>().isTrigger = true;
            var system = enemy.GetComponent<EnnemySystem>();
            system.ennemyName = ennemyName;
            system.maxHealth = maxHealth;
            // The blood prefab is named from ennemyName, as in "Running Blade Blood", and each
            // call builds a new one.
            system.bloodEffect = EngineHost.Prefab(ennemyName + " Blood", typeof(ParticleSystem));
            return enemy;
        }

        private static GameObject Shot(string name, params Type[] components)
        {
            // The components must include Rigidbody2D and BoxCollider2D, or GetComponent returns
            // null and the next line throws; each call here passes both.
            var shot = EngineHost.Prefab(name, components);
            shot.GetComponent<Rigidbody2D>().gravityScale = 0;
            shot.GetComponent<BoxCollider2D>().isTrigger = true;
            return shot;
        }

        /// <summary>The Running Blade: a boss of level 0, the miniboss of level 1 and an arena wave (as "[BOSS] ...").</summary>
        public static GameObject RunningBlade(string name, Vector3 position)
        {
            // Every Running Blade has 100 health, whatever its name.
            var blade = LevelEnemy(name, "Running Blade", 100, position, typeof(Rigidbody2D), typeof(AIPath),
                typeof(AIDestinationSetter), typeof(RunningBladeIa));
            // With Y frozen, the blade keeps its spawn height and moves only along x, at up to 10
            // through AIPath.
            blade.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            blade.GetComponent<AIPath>().maxSpeed = 10;
            var ia = blade.GetComponent<RunningBladeIa>();
            // Its projectile carries an impact particle prefab. Of the two ground-pound shots, the
            // left one gets dir -1 and the right one keeps its default.
            ia.projectileObject = Shot("Running Blade Projectile", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(ProjRnbScript));
            ia.projectileObject.GetComponent<ProjRnbScript>().particleEffect = EngineHost.Prefab("Projectile Impact", typeof(ParticleSystem));
            ia.jumpObject = Shot("Ground Pound Left", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(GpEffectScript));
            ia.jumpObject.GetComponent<GpEffectScript>().dir = -1;
            ia.jumpObject2 = Shot("Ground Pound Right", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(GpEffectScript));
            // The jump spots lie 1.5 to either side and 0.9 below centre, 0.1 above the bottom of
            // the 2 unit box.
            ia.jumpTransform = Spot("Jump Position", blade.transform, -1.5f, -0.9f);
            ia.jumpTransform2 = Spot("Jump Position 2", blade.transform, 1.5f, -0.9f);
            return blade;
        }

        /// <summary>The Giant Worm of level 1: its head (the boss) and four trailing segments under one parent.</summary>
        private static GameObject GiantWorm(Vector3 position)
        {
            // The parent is a root object at the origin.
            var parent = Make("Giant Worm", null);
            // LevelEnemy places the head at position first. Moving it under the origin parent
            // keeps its world position.
            var head = LevelEnemy("Giant Worm Head", "Giant Worm", 200, position, typeof(Rigidbody2D), typeof(SpriteRenderer),
                typeof(AIPath), typeof(AIDestinationSetter), typeof(GiantWormIa));
            head.transform.SetParent(parent.transform);
            // With gravity scale 0, the head does not fall.
            head.GetComponent<Rigidbody2D>().gravityScale = 0;
            // A small head: hovering at the player's height it stays clear of the ground, which only its dive meets.
            head.GetComponent<BoxCollider2D>().size = new Vector2(1, 1);
            head.GetComponent<AIPath>().maxSpeed = 10;
            var worm = head.GetComponent<GiantWormIa>();
            worm.parent = parent;
            worm.body1 = Make("Giant Worm Body 1", parent.transform, typeof(SpriteRenderer));
            worm.body2 = Make("Giant Worm Body 2", parent.transform, typeof(SpriteRenderer));
            worm.body3 = Make("Giant Worm Body 3", parent.transform, typeof(SpriteRenderer));
            worm.rear = Make("Giant Worm Rear", parent.transform, typeof(SpriteRenderer));
            // All four segments start stacked on the head's spot and reach GiantWormIa through
            // body1, body2, body3 and rear.
            worm.body1.transform.position = worm.body2.transform.position = worm.body3.transform.position =
                worm.rear.transform.position = position;
            // The dig hole and summon particles are prefabs; the idle and attack materials are new
            // ones.
            worm.digHole = EngineHost.Prefab("Dig Hole", typeof(Animator), typeof(DigScript));
            worm.wormPrefabParticle = EngineHost.Prefab("Worm Summon Particles", typeof(ParticleSystem));
            worm.idleMat = new Material("giant worm idle");
            worm.attackMat = new Material("giant worm attack");

            // The worm it summons: a head with its body and rear under one parent.
            var small = Make("Worm", null);
            // The small worm is built at the origin and becomes wormPrefab through MakePrefab. Its
            // head has 40 health, and each of its three parts carries a Light2D.
            var smallHead = LevelEnemy("Worm Head", "Worm", 40, Vector3.zero, typeof(SpriteRenderer), typeof(Light2D),
                typeof(AIPath), typeof(AIDestinationSetter), typeof(WormIa));
            smallHead.transform.SetParent(small.transform);
            var wormIa = smallHead.GetComponent<WormIa>();
            wormIa.parent = small;
            wormIa.body = Make("Worm Body", small.transform, typeof(SpriteRenderer), typeof(Light2D));
            wormIa.rear = Make("Worm Rear", small.transform, typeof(SpriteRenderer), typeof(Light2D));
            wormIa.idleMaterial = new Material("worm idle");
            wormIa.attackMaterial = new Material("worm attack");
            // The Giant Worm returns its head, which carries GiantWormIa and its dieEvent.
            worm.wormPrefab = EngineHost.MakePrefab(small);
            return head;
        }

        /// <summary>The final boss of level 4 with its colliders, summoned Compi, lasers and their paths.</summary>
        private static GameObject FinalBoss(Vector3 position)
        {
            // The Final Boss has 200 health and a 3 by 4 box. At y 2462 the box spans 2460 to
            // 2464, its bottom on the floor top.
            var boss = LevelEnemy("Final Boss", "Final Boss", 200, position, typeof(Rigidbody2D), typeof(AIPath),
                typeof(AIDestinationSetter), typeof(FinalBossScript));
            boss.GetComponent<BoxCollider2D>().size = new Vector2(3, 4);
            // With Y frozen, the boss stays at its spawn height; its AIPath speed is 8.
            boss.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            // Its drag slows a rush's charge to a stop.
            boss.GetComponent<Rigidbody2D>().drag = 5;
            boss.GetComponent<AIPath>().maxSpeed = 8;
            var script = boss.GetComponent<FinalBossScript>();
            // A 3 by 4 trigger child named "Body" matches the main box and is kept as
            // jumpCollider.
            script.jumpCollider = Make("Body", boss.transform, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            script.jumpCollider.size = new Vector2(3, 4);
            script.jumpCollider.isTrigger = true;
            // Worked example: the 4 tall box's top is 2 above centre. With offset 2.2 and height
            // 0.4, the 2 wide hat platform spans 2.0 to 2.4, sitting right on that top.
            script.hatPlatformCollider = Make("Hat Platform", boss.transform, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            script.hatPlatformCollider.offset = new Vector2(0, 2.2f);
            script.hatPlatformCollider.size = new Vector2(2, 0.4f);
            script.ennemySpawnParticle = EngineHost.Prefab("Compi Summon Particles", typeof(ParticleSystem));
            // Compi appear 3 units to the boss's left, where their summon particles also play.
            script.ennemySpawnTransform = Spot("Compi Spawn", boss.transform, -3, 0);
            script.ennemySpawnParticleTransform = Spot("Compi Summon Spot", boss.transform, -3, 0);
            // The two laser spawns sit 1 unit to either side and 3 above centre.
            script.laserSpawn = Spot("Laser Spawn", boss.transform, -1, 3);
            script.laserSpawn2 = Spot("Laser Spawn 2", boss.transform, 1, 3);
            script.laserObject = EngineHost.Prefab("Final Boss Laser", typeof(BoxCollider2D), typeof(FinalBossLaserScript));
            script.laserObject.GetComponent<BoxCollider2D>().isTrigger = true;
            // The lasers enter at the nearest point above the boss, then sweep the floor on the player's side.
            var paths = Make("Laser Paths", null).transform;
            // Worked example for the boss at (1680, 2462): the entry points are (1670, 2472) and
            // (1690, 2472). The sweeps go to x 1660 then 1630 on the left and to 1700 then 1730 on
            // the right, all at y 2461, one unit above the floor top.
            Transform Path(string name, float dx, float dy) => Spot(name, paths, position.x + dx, position.y + dy);
            script.laserPaths = new[] { Path("Laser Path Left", -10, 10), Path("Laser Path Right", 10, 10) };
            script.movementPathLeft = new[] { Path("Laser Sweep Left 1", -20, -1), Path("Laser Sweep Left 2", -50, -1) };
            script.movementPathRight = new[] { Path("Laser Sweep Right 1", 20, -1), Path("Laser Sweep Right 2", 50, -1) };

            // The Compi has 60 health and a solid body that falls, with only rotation frozen. It
            // moves at speed 6, and its patrol ground checker sits 1 ahead and 1 below. Built at
            // the origin, it becomes ennemySpawnObject through MakePrefab.
            var compi = LevelEnemy("Compi", "Compi", 60, Vector3.zero, typeof(Rigidbody2D), typeof(AIPath),
                typeof(AIDestinationSetter), typeof(PatrolScript), typeof(CompiIa));
            compi.GetComponent<BoxCollider2D>().isTrigger = false;
            compi.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
            compi.GetComponent<AIPath>().maxSpeed = 6;
            compi.GetComponent<PatrolScript>().groundCheckerPosition = Spot("Ground Checker", compi.transform, 1, -1);
            var compiIa = compi.GetComponent<CompiIa>();
            // It attacks every 3 seconds from a bullet spot 1 ahead. Its bullet deals 10, with an
            // impact prefab carrying Animator, Light2D and BulletImpactScript.
            compiIa.startTimeBetweenAttack = 3;
            compiIa.bulletTransform = Spot("Bullet Position", compi.transform, 1, 0);
            compiIa.bulletSprite = Shot("Compi Bullet", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(BulletScript));
            compiIa.bulletSprite.GetComponent<BulletScript>().damage = 10;
            compiIa.bulletSprite.GetComponent<BulletScript>().impactEffect =
                EngineHost.Prefab("Bullet Impact", typeof(Animator), typeof(Light2D), typeof(BulletImpactScript));
            script.ennemySpawnObject = EngineHost.MakePrefab(compi);
            return boss;
        }

        #endregion
    }
}
