/*
 * Builds the game's project settings, named assets and single scene in code, then hands control to
 * Host. Main registers everything before booting, and Register maps ScenePath to BuildScene, which
 * the host calls to create the scene objects. BuildScene and the asset builders share small
 * helpers (Go, Panel, Image, Button, Sprite, Clip) that create objects, attach components and fill
 * their fields, so the scripts find the references they read. Names matter: the state list points
 * at paths such as "Canvas/LoadingMenu", which resolve only because Canvas and Panel give those
 * exact names. Prefabs are built inside Host.PrefabScope blocks, and ThrowerPrefab and SpearPrefab
 * run inside the scope that TowerPrefab opens.
 */
extern alias Toolkit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Anima2D;
using Toolkit::BrilaBex;
using Framework.Audio;
using Framework.States;
using Framework.UI;
using Framework.Utils;
using Framework.View;
using SNLibrary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The game's start. Unity would load the game's scene, prefabs and assets; here they are built in code with the
/// objects and fields that the scripts read, wired as the editor would (buttons' persistent listeners, serialized
/// fields), with blank art and silent clips. Then the host runs the frames and reads the commands.
/// </summary>
public static class GameStart
{
    /// <summary>
    /// The same path is used to register BuildScene and in every state's SceneObjectReference,
    /// which keeps the two matched.
    /// </summary>
    public const string ScenePath = "Assets/Scenes/Game.unity";

    public static void Main(string[] args)
    {
        // Registration comes first, so the named assets exist and BuildScene is already stored
        // under the ScenePath that Boot receives.
        Register();
        Host.Boot(ScenePath);
        Host.Run(args);
    }

    /// <summary>
    /// The project's settings, the assets under Resources and the scene.
    /// </summary>
    public static void Register()
    {
        // Same 1920x1080 as the reference resolution in Canvas, so the canvas scaler starts at a
        // scale of 1.
        Host.SetScreen(1920, 1080);
        // Layer 8 is named "Void" and set to ignore collisions with each of the 32 layers, itself
        // included, so physics objects on it collide with nothing.
        LayerMask.Define(8, "Void");
        for (int layer = 0; layer < 32; layer++)
        {
            Physics.IgnoreLayerCollision(8, layer);
        }

        // Assets are registered under the names that scripts look them up by, and each builder
        // returns a new ScriptableObject.
        Host.RegisterAsset("GameStatesList", StatesList());
        Host.RegisterAsset("CalraVoSettings", CalraVoSettings());
        Host.RegisterAsset("SocialSettings", SocialSettings());
        Host.RegisterAsset("ShopData", ShopData());
        // BuildScene is passed as a delegate, not called here; the host runs it when it loads
        // ScenePath.
        Host.RegisterScene(ScenePath, BuildScene);
    }

    // ---- assets ----

    static GameStatesListSO StatesList()
    {
        // List order is index order, so startupStateIndex 0 below makes LoadingMenu the first
        // state.
        var list = ScriptableObject.CreateInstance<GameStatesListSO>();
        // Each path names the "Canvas" root and a panel that BuildScene creates under that exact
        // name. ShopMenu and BuyCoinsMenu use AddOnTop, and the other four states use ReplaceAll.
        list.states.Add(State<LoadingMenu>("Canvas/LoadingMenu", GameStatePushMethod.ReplaceAll));
        list.states.Add(State<MainMenu>("Canvas/MainMenu", GameStatePushMethod.ReplaceAll));
        // GamePlay has no scene object, and the null path makes State<T> choose the Script content
        // type.
        list.states.Add(State<GamePlay>(null, GameStatePushMethod.ReplaceAll));
        list.states.Add(State<GameoverMenu>("Canvas/GameoverMenu", GameStatePushMethod.ReplaceAll));
        list.states.Add(State<ShopMenu>("Canvas/ShopMenu", GameStatePushMethod.AddOnTop));
        list.states.Add(State<BuyCoinsMenu>("Canvas/BuyCoinsMenu", GameStatePushMethod.AddOnTop));
        // The startup state is taken from this list, at startupStateIndex.
        list.startupStateType = StartupStateType.State;
        list.startupStateIndex = 0;
        return list;
    }

    // A state on a scene object at objectPath, or a script added to the manager when objectPath is null.
    static GameStateDefinition State<T>(string objectPath, GameStatePushMethod pushMethod) where T : GameState
    {
        // The state type is stored as its assembly-qualified name string. sceneObjectRef is filled
        // even when objectPath is null, and contentType tells which form applies.
        // autoActivateDeactivate is set for every state.
        return new GameStateDefinition
        {
            stateScript = new ScriptReference { scriptType = new SerializableSystemType { assemblyQualifiedName = typeof(T).AssemblyQualifiedName } },
            contentType = objectPath == null ? GameStateContentType.Script : GameStateContentType.SceneObject,
            sceneObjectRef = new SceneObjectReference { objectPath = objectPath, scenePath = ScenePath },
            pushMethod = pushMethod,
            autoActivateDeactivate = true
        };
    }

    static CalraVoSettings CalraVoSettings()
    {
        var settings = ScriptableObject.CreateInstance<CalraVoSettings>();
        settings.androidAdUnits = new AdvertUnits("android-banner-unit", "android-interstitial-unit", "android-rewarded-unit");
        settings.iosAdUnits = new AdvertUnits("", "", "");
        settings.gameAnalyticsAndroidGameKey = "android-game-key";
        settings.gameAnalyticsAndroidSecretKey = "android-secret-key";
        // The analytics object is built as a prefab and left inactive, and the settings keep only
        // a reference to it.
        using (Host.PrefabScope())
        {
            var ga = new GameObject("GameAnalytics");
            ga.AddComponent<GameAnalyticsSDK.GameAnalytics>();
            ga.SetActive(false);
            settings.gameAnalyticsPrefab = ga;
        }
        // Path.Combine gives BaseDirectory/CrossPromoServer/ads.json, and Uri.AbsoluteUri turns
        // that absolute path into a file: URI, so the list is read from a file under the program's
        // directory.
        settings.crossPromoListUrl = new Uri(Path.Combine(AppContext.BaseDirectory, "CrossPromoServer", "ads.json")).AbsoluteUri;
        return settings;
    }

    static SocialSettings SocialSettings()
    {
        var settings = ScriptableObject.CreateInstance<SocialSettings>();
        settings.globalSettings = new SocialSettings.GlobalSettings();
        // Two module definitions: scores, with a Google Play variant using the leaderboard id
        // "best_scores", and initialization data, with a default module only.
        settings.activeModulesDefinition = new List<SocialModuleDefinition>
        {
            Module(typeof(ScoreModule), new ScoreModule(), new ScoreModuleGooglePlay { leaderboardId = "best_scores" }),
            Module(typeof(InitializationDataModule), new InitializationDataModule(), null)
        };
        return settings;
    }

    static SocialModuleDefinition Module(Type type, SocialModule byDefault, SocialModule onGooglePlay)
    {
        // Each definition gets its own new dictionary for the platform map.
        var definition = new SocialModuleDefinition(type) { moduleType = type, networkModuleMap = new Dictionary<PlatformType, SocialModule>() };
        // PlatformType.Default always gets an entry, and GooglePlay gets one only when a module is
        // passed, as it is for ScoreModule.
        definition.networkModuleMap[PlatformType.Default] = byDefault;
        if (onGooglePlay != null)
        {
            definition.networkModuleMap[PlatformType.GooglePlay] = onGooglePlay;
        }
        return definition;
    }

    static ShopData ShopData()
    {
        var data = ScriptableObject.CreateInstance<ShopData>();
        // Three armor items. For i = 0, 1, 2 the cost is 10, 20, 30 and the sprite scale is 0.5,
        // 0.75, 1.0, each with a 64x64 sprite.
        data.armor = new ShopArmorItemData[3];
        for (int i = 0; i < data.armor.Length; i++)
        {
            data.armor[i] = new ShopArmorItemData { sprite = Art(64, 64), cost = 10 * (i + 1), spriteScale = 0.5f + 0.25f * i };
        }
        return data;
    }

    // ---- the scene ----

    static void BuildScene()
    {
        // Tagged MainCamera and placed at z = -10, so sprites at z = 0 lie ahead of the
        // orthographic camera along its default +z view.
        var camera = Go("Main Camera", null);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<CameraEx>();

        // Startup gets a 120-second silent music clip.
        Go("Startup", null).AddComponent<Startup>().music = Clip("music", 120);

        // CalraVo's two popup prefabs go into private fields, so Set writes them through
        // reflection.
        var calraVo = Go("CalraVo", null).AddComponent<CalraVo>();
        Set(calraVo, "_gdprConsentPrefab", GdprPopupPrefab());
        Set(calraVo, "_crossPromoPopupPrefab", CrossPromoPopupPrefab());

        Go("FPSMeter", null).AddComponent<HudFPSMeter>();
        var ground = BuildBackground();
        // ParticleFx holds six particle systems, each on its own child object.
        var particles = Go("ParticleFx", null).AddComponent<ParticleFx>();
        particles.blood = Particles("Blood", particles.transform);
        particles.debris = Particles("Debris", particles.transform);
        particles.death = Particles("Death", particles.transform);
        particles.gotHp = Particles("GotHp", particles.transform);
        particles.heal = Particles("Heal", particles.transform);
        particles.headshot = Particles("Headshot", particles.transform);

        // The root must be named "Canvas", and the panels below carry the names the state list
        // uses, so "Canvas/MainMenu" and the other paths resolve.
        var canvas = Canvas("Canvas");
        BuildLoadingMenu(canvas);
        BuildMainMenu(canvas);
        BuildHud(canvas);
        var joystick = BuildJoystick(canvas);
        BuildGameoverMenu(canvas);
        BuildShopMenu(canvas);
        BuildBuyCoinsMenu(canvas);

        // BonusManager and GameManager share one object, and the BonusManager starts disabled.
        // GameManager receives the tower prefab, the ground wall transform from BuildBackground
        // and the joystick from BuildJoystick.
        var manager = Go("GameManager", null);
        var bonuses = manager.AddComponent<BonusManager>();
        bonuses.enabled = false;
        bonuses.hpBonusPrefab = HpBonusPrefab();
        var game = manager.AddComponent<GameManager>();
        game.towerPrefab = TowerPrefab();
        game.groundWall = ground;
        game.controlJoystick = joystick;
        game.startPlay = Clip("start_play", 1);
    }

    static Transform BuildBackground()
    {
        // Sorting orders layer the background: sky -100, forest -50, pattern layers -40 to -38 and
        // ground -10. The field's sprites use 0 and above.
        var root = Go("Background", null);
        var animator = root.AddComponent<BackgroundAnimator>();
        var sky = Go("Sky", root.transform);
        Sprite(sky, 256, 256, -100);
        sky.AddComponent<Background>();

        var forest = Go("Forest", root.transform);
        Sprite(forest, 1280, 200, -50);
        animator.forest = forest.transform;

        var ground = Go("GroundWall", root.transform);
        // The 2560x100 ground sprite is 25.6 x 1 units at 100 pixels per unit, and its collider is
        // 40 units wide.
        ground.transform.position = new Vector3(0, -3.6f);
        Sprite(ground, 2560, 100, -10);
        ground.AddComponent<BoxCollider>().size = new Vector3(40, 1, 1);
        // The ground's transform goes to BackgroundAnimator and is also returned to BuildScene for
        // GameManager.
        ground.AddComponent<Wall>();
        animator.groundWall = ground.transform;

        // Spears that fall off the field end here.
        var killzone = Go("Killzone", root.transform);
        killzone.tag = "Killzone";
        killzone.transform.position = new Vector3(0, -8);
        // The killzone box spans 80 x 2 units at y = -8, below the ground at y = -3.6.
        killzone.AddComponent<BoxCollider>().size = new Vector3(80, 2, 1);

        // Two pattern prefabs. In each, layers 0, 1, 2 sit at local (-2, 0), (0, 1), (2, 2) with
        // sorting orders -40, -39, -38.
        var patterns = new BackgroundPattern[2];
        using (Host.PrefabScope())
        {
            for (int i = 0; i < patterns.Length; i++)
            {
                var pattern = new GameObject("Pattern" + i);
                for (int layer = 0; layer < 3; layer++)
                {
                    var part = Go("Layer" + layer, pattern.transform);
                    part.transform.localPosition = new Vector3(2 * layer - 2, layer);
                    Sprite(part, 400, 300, -40 + layer);
                }
                patterns[i] = pattern.AddComponent<BackgroundPattern>();
            }
        }
        animator.patternPrefabs = patterns;

        // Clouds is a root object at y = 1.5 with two cloud sprites, of 200x100 and 300x120
        // pixels.
        var clouds = Go("Clouds", null).AddComponent<CloudManager>();
        clouds.transform.position = new Vector3(0, 1.5f);
        clouds.cloudPrefabs = new[] { Art(200, 100), Art(300, 120) };
        return ground.transform;
    }

    static void BuildLoadingMenu(Transform canvas)
    {
        var menu = Panel("LoadingMenu", canvas);
        Label("Text", menu.transform, "Loading...");
        menu.AddComponent<LoadingMenu>();
    }

    static void BuildMainMenu(Transform canvas)
    {
        var go = Panel("MainMenu", canvas);
        var menu = go.AddComponent<MainMenu>();
        menu.logoTop = Image("LogoTop", go.transform, new Vector2(0, 350), new Vector2(800, 200));
        menu.logoBottom = Image("LogoBottom", go.transform, new Vector2(0, 180), new Vector2(800, 120));
        // Group adds a CanvasGroup to each of these buttons, and the menu fields hold those
        // groups. The bottom row runs from x = -450 to 450 in steps of 150 at y = -300. Sound and
        // Music get a hidden mark, and Leaderboard and SwapControls get two icons.
        menu.btnPlay = Group(Button("Play", go.transform, new Vector2(0, -50), menu.OnPlayClick));
        menu.btnSound = Group(Checkable(Button("Sound", go.transform, new Vector2(-450, -300), menu.OnSoundClick)));
        menu.btnMusic = Group(Checkable(Button("Music", go.transform, new Vector2(-300, -300), menu.OnMusicClick)));
        menu.btnMoregames = Group(Button("Moregames", go.transform, new Vector2(-150, -300), menu.OnMoregamesClick));
        menu.btnLeaderboard = Group(Switchable(Button("Leaderboard", go.transform, new Vector2(0, -300), menu.OnLeaderboardClick)));
        menu.btnLike = Group(Button("Like", go.transform, new Vector2(150, -300), menu.OnLikeClick));
        menu.btnSwapControls = Group(Switchable(Button("SwapControls", go.transform, new Vector2(300, -300), menu.OnSwapControls)));
        // DownloadAndroid is the one menu button kept as a Button rather than a CanvasGroup, and
        // it starts hidden.
        menu.btnDownloadAndroid = Button("DownloadAndroid", go.transform, new Vector2(450, -300), menu.OnDownloadAndroidClick);
        menu.btnDownloadAndroid.gameObject.SetActive(false);
    }

    static void BuildHud(Transform canvas)
    {
        var hud = Panel("Hud", canvas).AddComponent<Hud>();
        hud.txtScore = Label("Score", hud.transform, "0");
    }

    static VirtualJoystick BuildJoystick(Transform canvas)
    {
        var go = Panel("Joystick", canvas);
        var zone = Panel("TouchZone", go.transform);
        zone.AddComponent<VirtualButtonTouchZone>();
        var joystick = go.AddComponent<VirtualJoystick>();
        // movementRange 150 is half the 300-pixel background, and the knob is parented to the
        // background image rather than to the joystick object.
        joystick.behaviour = VirtualJoystick.PositionBehaviour.Floating;
        joystick.movementRange = 150;
        joystick.background = Image("Background", go.transform, Vector2.zero, new Vector2(300, 300)).rectTransform;
        joystick.knob = Image("Knob", joystick.background, Vector2.zero, new Vector2(100, 100)).rectTransform;
        // Input is turned on by GameManager after a round's start delay.
        joystick.enabled = false;
        return joystick;
    }

    static void BuildGameoverMenu(Transform canvas)
    {
        var go = Panel("GameoverMenu", canvas);
        var menu = go.AddComponent<GameoverMenu>();
        menu.txtBestScore = Label("BestScore", go.transform, "");
        menu.txtScore = Label("Score", go.transform, "");
        // The best mark sits at (300, 100) and is kept as a GameObject, not an Image.
        menu.bestMark = Image("BestMark", go.transform, new Vector2(300, 100), new Vector2(100, 100)).gameObject;
        // Play and Home are wired to handlers only, and the menu keeps no field for either.
        Button("Play", go.transform, new Vector2(0, -200), menu.PlayClick);
        Button("Home", go.transform, new Vector2(-200, -200), menu.HomeClick);
        menu.share = Switchable(Button("Share", go.transform, new Vector2(200, -200), menu.ShareClick));
        menu.btnDownloadAndroid = Button("DownloadAndroid", go.transform, new Vector2(400, -200), menu.OnDownloadAndroidClick);
        menu.btnDownloadAndroid.gameObject.SetActive(false);
        menu.paper = Clip("paper", 0.5f);
    }

    static void BuildShopMenu(Transform canvas)
    {
        var go = Panel("ShopMenu", canvas);
        var menu = go.AddComponent<ShopMenu>();
        menu.textCoinsNum = Label("Coins", go.transform, "");
        menu.itemsListContent = Panel("Items", go.transform);
        // GridLayoutGroup arranges the Items panel's children in a grid.
        menu.itemsListContent.AddComponent<GridLayoutGroup>();
        menu.btnBuyCoins = Button("BuyCoins", go.transform, new Vector2(0, -400), menu.OnBuyCoinsClick);
        using (Host.PrefabScope())
        {
            // In the shop button prefab, the Button's persistent listener targets the ShopButton
            // on the same object. Its child images and price label fill ShopButton's fields.
            var item = new GameObject("ShopButton");
            var shopButton = item.AddComponent<ShopButton>();
            var button = item.AddComponent<Button>();
            button.onClick.AddPersistentListener(shopButton.OnClick);
            shopButton.backgroundImage = item.AddComponent<Image>();
            shopButton.normalBackground = Art(200, 200);
            shopButton.lockedBackground = Art(200, 200);
            shopButton.icon = Image("Icon", item.transform, Vector2.zero, new Vector2(64, 64));
            shopButton.lockImage = Image("Lock", item.transform, new Vector2(60, 60), new Vector2(40, 40));
            shopButton.selection = Image("Selection", item.transform, Vector2.zero, new Vector2(200, 200));
            shopButton.pricePanel = Image("PricePanel", item.transform, new Vector2(0, -80), new Vector2(160, 40)).rectTransform;
            shopButton.textPrice = Label("Price", item.transform, "");
            menu.shopButtonPrefab = item;
        }
    }

    static void BuildBuyCoinsMenu(Transform canvas)
    {
        var go = Panel("BuyCoinsMenu", canvas);
        var menu = go.AddComponent<BuyCoinsMenu>();
        // Pack places each button by column: x = 300 * column - 150, so columns -1, 0, 1, 2 give x
        // = -450, -150, 150, 450 at y = 0.
        menu.button1 = Pack("Pack1", go.transform, -1, menu.OnButton1Click);
        menu.button2 = Pack("Pack2", go.transform, 0, menu.OnButton2Click);
        menu.button3 = Pack("Pack3", go.transform, 1, menu.OnButton3Click);
        menu.button4 = Pack("Pack4", go.transform, 2, menu.OnButton4Click);
        // Close sits at (800, 400), near the top right of the 1920x1080 reference area.
        Button("Close", go.transform, new Vector2(800, 400), menu.Close);
    }

    static Button Pack(string name, Transform parent, int column, UnityEngine.Events.UnityAction onClick)
    {
        var button = Button(name, parent, new Vector2(300 * column - 150, 0), onClick);
        // Each pack has two empty TextMeshPro labels as children, named TextCoins and TextCost.
        Label("TextCoins", button.transform, "");
        Label("TextCost", button.transform, "");
        return button;
    }

    // ---- the toolkit's popups ----

    static GameObject GdprPopupPrefab()
    {
        using (Host.PrefabScope())
        {
            // Each popup prefab gets its own Canvas root, separate from the scene's Canvas.
            var root = Canvas("GDPRConsentPopup");
            var popup = root.gameObject.AddComponent<CalraVoGDPRPopup>();
            popup.content = Panel("Content", root).GetComponent<RectTransform>();
            // agePanel lies inside content and ageToggle inside agePanel, while consentToggle sits
            // directly in content.
            popup.agePanel = Panel("AgePanel", popup.content).GetComponent<RectTransform>();
            popup.ageToggle = Toggle("AgeToggle", popup.agePanel, popup.OnAgeToggle);
            popup.consentToggle = Toggle("ConsentToggle", popup.content, popup.OnConsentToggle);
            var play = Button("PlayButton", popup.content, new Vector2(0, -300), popup.OnPlayClick);
            // The play label is a UnityEngine.UI.Text, not TextMeshPro, and GDPRPlayButton
            // receives it as its text.
            var label = Go("Text", play.transform).AddComponent<Text>();
            label.text = "Play";
            popup.playButton = play.gameObject.AddComponent<GDPRPlayButton>();
            popup.playButton.text = label;
            return root.gameObject;
        }
    }

    static GameObject CrossPromoPopupPrefab()
    {
        using (Host.PrefabScope())
        {
            var root = Canvas("CrossPromoPopup");
            var popup = root.gameObject.AddComponent<CalraVoCrossPromoPopup>();
            // A full 1920x1080 background, black at 60% alpha, lies behind the 800x450 ad image.
            popup.background = Image("Background", root, Vector2.zero, new Vector2(1920, 1080));
            popup.background.color = new Color(0, 0, 0, 0.6f);
            popup.adImage = Image("AdImage", root, Vector2.zero, new Vector2(800, 450));
            popup.adImage.gameObject.AddComponent<Button>().onClick.AddPersistentListener(popup.OnAdImageClicked);
            // The 100-pixel close button centered at (850, 450) reaches x = 900 and y = 500,
            // inside the reference screen's 960 x 540 half-extents.
            popup.closeButton = Image("CloseButton", root, new Vector2(850, 450), new Vector2(100, 100));
            popup.closeButton.gameObject.AddComponent<Button>().onClick.AddPersistentListener(popup.OnCloseClicked);
            popup.marginLeft = popup.marginRight = popup.marginTop = popup.marginBottom = 50;
            return root.gameObject;
        }
    }

    // ---- the field's prefabs ----

    static GameObject HpBonusPrefab()
    {
        using (Host.PrefabScope())
        {
            var go = new GameObject("HpBonus");
            Sprite(go, 60, 60, 5);
            // At 100 pixels per unit the 60x60 sprite is 0.6 units wide, so the 0.3 trigger radius
            // matches its outline.
            var trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 0.3f;
            go.AddComponent<HpBonus>().healSound = Clip("heal", 1);
            return go;
        }
    }

    static Tower TowerPrefab()
    {
        using (Host.PrefabScope())
        {
            var go = new GameObject("Tower");
            var body = Go("Body", go.transform);
            // The tower's top is under the thrower's feet.
            body.transform.localPosition = new Vector3(0, -3.3f);
            Sprite(body, 120, 500, 0);
            // The 120x500-pixel body sprite is 1.2 x 5 units, the same as the collider. At local y
            // = -3.3 with half height 2.5, its top is at y = -0.8, the offset where ThrowerPrefab
            // puts BottomPoint.
            body.AddComponent<BoxCollider>().size = new Vector3(1.2f, 5, 1);
            body.AddComponent<Wall>();

            var tower = go.AddComponent<Tower>();
            tower.flag = Go("Flag", go.transform);
            Sprite(tower.flag, 40, 60, 1);
            // The flag starts hidden.
            tower.flag.SetActive(false);
            // The HP bar sits 1.1 units above the tower origin. Bar<HpBar> returns the GameObject,
            // so GetComponent fetches the HpBar it added.
            tower.hpBar = Bar<HpBar>("HpBar", go.transform, new Vector3(0, 1.1f)).GetComponent<HpBar>();
            // ThrowerPrefab is called inside this PrefabScope, so the thrower and, through it, the
            // spear are built in the same scope.
            tower.throwerPrefab = ThrowerPrefab();
            return tower;
        }
    }

    // A bar of 1 unit with a fill pivoted at its left end.
    static GameObject Bar<T>(string name, Transform parent, Vector3 position) where T : MonoBehaviour
    {
        var go = Go(name, parent);
        go.transform.localPosition = position;
        // The bar sprite is 100x10 pixels, 1 x 0.1 units, centered on the bar's position.
        Sprite(go, 100, 10, 20);
        var fill = Go("Fill", go.transform);
        // The fill sits at local x = -0.5 with pivot (0, 0.5), so its left edge is on the bar's
        // left end and it extends to the right.
        fill.transform.localPosition = new Vector3(-0.5f, 0);
        fill.AddComponent<SpriteRenderer>().sprite = UnityEngine.Sprite.Create(new Texture2D(100, 10), new Rect(0, 0, 100, 10), new Vector2(0, 0.5f));
        // T must declare a public field named fill that accepts a Transform. GetField without
        // flags finds public fields only, and a missing field makes it return null, so SetValue
        // throws.
        typeof(T).GetField("fill").SetValue(go.AddComponent<T>(), fill.transform);
        return go;
    }

    static Thrower ThrowerPrefab()
    {
        // There is no PrefabScope here; this method is only called from inside TowerPrefab's
        // scope.
        var go = new GameObject("Thrower");
        var thrower = go.AddComponent<Thrower>();
        var animator = go.AddComponent<Animator>();
        // The throw animation's event releases the spear.
        animator.AddEvent("throw", "AnimEventThrow", 0.2f);

        // Both arms are behind the body (local +x; the thrower faces -x unless mirrored), the spear hand raised.
        thrower.leftLegT = Limb(go, "left_leg_t", new Vector2(0.1f, -0.4f), new Vector2(0.12f, 0.3f), 25);
        // The lower legs sit 0.28 units below the upper ones. Left parts use x = 0.1 and right
        // parts mirror them at x = -0.1.
        thrower.leftLegB = Limb(go, "left_leg_b", new Vector2(0.1f, -0.68f), new Vector2(0.1f, 0.25f), 25);
        thrower.rightLegT = Limb(go, "right_leg_t", new Vector2(-0.1f, -0.4f), new Vector2(0.12f, 0.3f), 25);
        thrower.rightLegB = Limb(go, "right_leg_b", new Vector2(-0.1f, -0.68f), new Vector2(0.1f, 0.25f), 25);
        thrower.body = Limb(go, "body", new Vector2(0, 0), new Vector2(0.35f, 0.5f), 50);
        // The head sits 0.45 units above the origin with 100 hit points, against 50 for the body
        // and 25 for each arm and leg segment.
        thrower.head = Limb(go, "head", new Vector2(0, 0.45f), new Vector2(0.36f, 0.36f), 100);
        thrower.lefthandT = Limb(go, "left_hand_t", new Vector2(0.22f, -0.05f), new Vector2(0.1f, 0.25f), 25);
        thrower.leftHandB = Limb(go, "left_hand_b", new Vector2(0.3f, -0.22f), new Vector2(0.1f, 0.25f), 25);
        thrower.rightHandT = Limb(go, "right_hand_t", new Vector2(0.22f, 0.15f), new Vector2(0.1f, 0.25f), 25);
        thrower.rightHandB = Limb(go, "right_hand_b", new Vector2(0.3f, 0.35f), new Vector2(0.1f, 0.25f), 25);

        // The thrower's origin is its hip. The aiming bone starts there and points up at rest; the IK turns it
        // toward the view target, 2 units from the origin.
        var hip = Go("hip2", go.transform);
        // Rotating 90 degrees about z turns the bone's local +x to world up.
        hip.transform.localRotation = Quaternion.Euler(0, 0, 90);
        thrower.hip2 = hip.AddComponent<Bone2D>();
        thrower.hip2.length = 0.5f;
        var ik = Go("ViewIK", go.transform);
        ik.transform.localPosition = new Vector3(0, 2f);
        thrower.viewIk = ik.AddComponent<IkCCD2D>();
        thrower.viewIk.target = thrower.hip2;

        // The attach point is a child of hip2, 0.35 along it and turned another 90 degrees, so it
        // follows the aiming bone's rotation.
        var attach = Go("JavelinAttachPoint", hip.transform);
        attach.transform.localPosition = new Vector3(0.35f, 0);
        attach.transform.localRotation = Quaternion.Euler(0, 0, 90);
        thrower.javelinAttachPoint = attach.transform;
        thrower.middlePoint = Go("MiddlePoint", go.transform).transform;
        thrower.bottomPoint = Go("BottomPoint", go.transform).transform;
        // BottomPoint is 0.8 units below the origin, and MiddlePoint stays at the origin.
        thrower.bottomPoint.localPosition = new Vector3(0, -0.8f);

        // The power bar sits 0.9 units above the origin and starts hidden.
        var powerBar = Bar<PowerBar>("PowerBar", go.transform, new Vector3(0, 0.9f));
        powerBar.SetActive(false);
        thrower.powerBar = powerBar.GetComponent<PowerBar>();

        // hurt and swoosh are SequenceAudioEvent assets, while headshot is a plain one-second
        // clip.
        thrower.hurtSound = Sound("hurt");
        thrower.swooshSound = Sound("swoosh");
        thrower.headshotSound = Clip("headshot", 1);
        thrower.javelinPrefab = SpearPrefab();
        return thrower;
    }

    static Rigidbody Limb(GameObject thrower, string name, Vector2 position, Vector2 size, float hitPoints)
    {
        var limb = Go(name, thrower.transform);
        limb.transform.localPosition = position;
        // Sprite pixels are size * 100 cast to int. For the head, 0.36 x 0.36 units gives a 36x36
        // sprite, matching the collider at 100 pixels per unit.
        Sprite(limb, (int)(size.x * 100), (int)(size.y * 100), 10);
        var body = limb.AddComponent<Rigidbody>();
        // Kinematic, so gravity and collisions do not move the limb.
        body.isKinematic = true;
        // Only the limb named "head" gets a sphere, with radius half its width (0.18). Every other
        // limb gets a box of its size with depth 1.
        if (name == "head")
        {
            limb.AddComponent<SphereCollider>().radius = size.x * 0.5f;
        }
        else
        {
            limb.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 1);
        }
        // RagdollPart carries the limb's hit points.
        limb.AddComponent<RagdollPart>().hitPoints = hitPoints;
        return body;
    }

    static GameObject SpearPrefab()
    {
        // Called from ThrowerPrefab, so it also runs inside the tower's PrefabScope.
        var go = new GameObject("Spear");
        // The 120x6-pixel sprite is 1.2 x 0.06 units, from x = -0.6 to 0.6.
        Sprite(go, 120, 6, 15);
        // Unlike the limbs, the spear's Rigidbody stays non-kinematic.
        go.AddComponent<Rigidbody>();
        var main = go.AddComponent<BoxCollider>();
        // The main collider covers x = -0.6 to 0.4 and the point collider x = 0.5 to 0.6, the tip.
        // Bow receives both colliders, the trail and the hit sound.
        main.center = new Vector3(-0.1f, 0);
        main.size = new Vector3(1f, 0.06f, 1);
        var point = go.AddComponent<BoxCollider>();
        point.center = new Vector3(0.55f, 0);
        point.size = new Vector3(0.1f, 0.06f, 1);
        var trail = Go("Trail", go.transform).AddComponent<TrailRenderer>();
        var bow = go.AddComponent<Bow>();
        bow.mainCollider = main;
        bow.pointCollider = point;
        bow.trail = trail;
        bow.hitSound = Sound("hit");
        return go;
    }

    // ---- building blocks ----

    static GameObject Go(string name, Transform parent)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            // worldPositionStays false keeps the new object's local position at zero under the
            // parent, so callers then set local positions.
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    static void Set(object target, string field, object value)
    {
        // Finds public or non-public instance fields on the object's runtime type, but not private
        // fields declared on a base class. If the field is missing, GetField returns null and
        // SetValue throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    static Sprite Art(int width, int height)
    {
        // A new texture of the given size becomes a sprite with a centered pivot at the default
        // 100 pixels per unit, so 200 pixels is 2 units.
        return UnityEngine.Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
    }

    static SpriteRenderer Sprite(GameObject go, int width, int height, int order)
    {
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = Art(width, height);
        // Among sprites, a higher sortingOrder draws on top.
        renderer.sortingOrder = order;
        return renderer;
    }

    static AudioClip Clip(string name, float seconds)
    {
        // A silent mono clip at 44,100 Hz, not streamed, with seconds * 44100 samples: 0.5 s gives
        // 22,050 and the 120-second music 5,292,000.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static SequenceAudioEvent Sound(string name)
    {
        // Each call creates a new asset named after its single 0.5-second clip.
        var sound = ScriptableObject.CreateInstance<SequenceAudioEvent>();
        sound.name = name;
        sound.clips.Add(Clip(name, 0.5f));
        return sound;
    }

    static ParticleSystem Particles(string name, Transform parent)
    {
        return Go(name, parent).AddComponent<ParticleSystem>();
    }

    static Transform Canvas(string name)
    {
        var go = new GameObject(name);
        // An overlay canvas that scales with the screen, where matchWidthOrHeight 0.5 weighs width
        // and height equally against the 1920x1080 reference.
        go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        var scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;
        return go.transform;
    }

    // A full-screen UI object.
    static GameObject Panel(string name, Transform parent)
    {
        // Created with a RectTransform and anchored from 0 to 1 with a zero sizeDelta, so the
        // panel covers its parent exactly.
        var go = new GameObject(name, typeof(RectTransform));
        var rect = go.GetComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return go;
    }

    static Image Image(string name, Transform parent, Vector2 position, Vector2 size)
    {
        var image = Go(name, parent).AddComponent<Image>();
        // The sprite matches the size in pixels. With the default centered anchors,
        // anchoredPosition is measured from the parent's center, so (0, -300) is 300 pixels below
        // it.
        image.sprite = Art((int)size.x, (int)size.y);
        image.rectTransform.sizeDelta = size;
        image.rectTransform.anchoredPosition = position;
        return image;
    }

    static TextMeshProUGUI Label(string name, Transform parent, string text)
    {
        var label = Go(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static Button Button(string name, Transform parent, Vector2 position, UnityEngine.Events.UnityAction onClick)
    {
        // Every button is a 120x120 image with a Button on it, and its handler is added as a
        // persistent listener.
        var image = Image(name, parent, position, new Vector2(120, 120));
        var button = image.gameObject.AddComponent<Button>();
        button.onClick.AddPersistentListener(onClick);
        return button;
    }

    static Toggle Toggle(string name, Transform parent, UnityEngine.Events.UnityAction<bool> onValueChanged)
    {
        var toggle = Image(name, parent, Vector2.zero, new Vector2(60, 60)).gameObject.AddComponent<Toggle>();
        // isOn is set before the listener is added, so that starting value reaches no handler.
        toggle.isOn = false;
        toggle.onValueChanged.AddPersistentListener(onValueChanged);
        return toggle;
    }

    static CanvasGroup Group(Component button)
    {
        return button.gameObject.AddComponent<CanvasGroup>();
    }

    static Button Checkable(Button button)
    {
        // Checkable adds a hidden 100x100 mark and makes it the button's disabledMark.
        var mark = Image("Mark", button.transform, Vector2.zero, new Vector2(100, 100)).gameObject;
        mark.SetActive(false);
        button.gameObject.AddComponent<CheckableButton>().disabledMark = mark;
        return button;
    }

    static Button Switchable(Button button)
    {
        // Two 80x80 icons go on the button, and the second starts hidden.
        var icons = button.gameObject.AddComponent<SwitchableIconButton>();
        icons.mainIcon = Image("Icon", button.transform, Vector2.zero, new Vector2(80, 80)).gameObject;
        icons.secondIcon = Image("SecondIcon", button.transform, Vector2.zero, new Vector2(80, 80)).gameObject;
        icons.secondIcon.SetActive(false);
        return button;
    }
}
