// The scene table of the start program: for every scene the game loads, its root objects with the
// game's own scripts and the serialized values that a blank placeholder cannot supply (string
// paths, array sizes, prefab references, names and tags that the code looks up, the hierarchy that
// the code walks with GetChild); and the prefabs registered for the Resources paths the game loads
// as GameObjects. Data only: no game logic. Art is blank, and every serialized reference left unset
// here becomes a blank object in the engine stand-in, named after its field.
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds the game's scenes and shared prefabs in code. Register first calls MakePrefabs, which
/// fills the static prefab fields and registers prefabs at their Resources paths, then pairs each
/// scene name with the static method that builds that scene. The scene builders read those static
/// fields, so MakePrefabs has to run before any of them. Each builder begins with Common, for the
/// camera, event system and canvas, then adds the scene's scripts and wires their fields to
/// children made with Go, Add and Button. Object names and the order children are made in both
/// matter: game code walks children by index, and the command host finds objects by their name
/// paths.
/// </summary>
static class Scenes
{
    /// <summary>
    /// Program loads this name right after Register, so it has to equal one of the names passed to
    /// SceneManager.AddScene below.
    /// </summary>
    public const string First = "SplashScreen";

    // Resources paths of the dialog prefabs (DialogSystem's path fields)
    const string DialogPath = "Dialogs/";
    /// <summary>
    /// One constant serves both sides: MakePrefabs registers the toast prefab at this path, and
    /// SplashScreen hands the same string to IngameToastSystem.toastBasicPath.
    /// </summary>
    const string ToastPath = "Toasts/ToastBasic";

    /// <summary>
    /// Filled once by MakePrefabs and read later by the scene builders. A builder that ran before
    /// MakePrefabs would find these fields null.
    /// </summary>
    static BoostedUnitItem boostedUnitPrefab;
    static Button campaignButtonPrefab;
    static GameObject starPrefab, skullPrefab;
    static GameObject tilePrefab, highlightPrefab, boosterItemPrefab, abilityItemPrefab, qualItemPrefab,
        taskPrefab, achievementPrefab, chestPrefab, nextQuestPrefab, mailItemPrefab, chatItemPrefab, uiTilePrefab;
    /// <summary>
    /// Indexed in the same order as the terrains array in MakePrefabs. Every board slot of Match
    /// shares this one array.
    /// </summary>
    static GameObject[] terrainPrefabs;

    /// <summary>
    /// Fills the scene table (Unity's build order: the splash screen is scene 0) and registers the
    /// prefabs.
    /// </summary>
    public static void Register()
    {
        // Runs before any AddScene so that every prefab field is set by the time a scene builder
        // reads it.
        MakePrefabs();
        SceneManager.AddScene("SplashScreen", SplashScreen);
        SceneManager.AddScene("MainMenu", MainMenu);
        SceneManager.AddScene("MatchMaking", MatchMaking);
        SceneManager.AddScene("Match", Match);
        SceneManager.AddScene("DeckEditor", DeckEditor);
        SceneManager.AddScene("Shop", Shop);
        SceneManager.AddScene("TaskScene", TaskScene);
        SceneManager.AddScene("MailScene", MailScene);
        SceneManager.AddScene("EventScene", EventScene);
        SceneManager.AddScene("CampaignMap", CampaignMap);
        // The names registered here are the exact strings the scenes' buttons pass to
        // sceneHelper.LoadScene, for example "MatchMaking" from the Duel button. Renaming a scene
        // means changing both places.
        SceneManager.AddScene("DemoScene", DemoScene);
    }

    // ---- building blocks ----------------------------------------------------------------------

    static GameObject Go(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject g = new GameObject(name);
        // SetParent with worldPositionStays false, then localPosition, makes x, y and z relative
        // to the parent. With no parent they are world coordinates, as for the camera poses in
        // Match.
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        // Makes a new object called name holding just one component of T and returns that
        // component. Callers reach the object through its gameObject or transform.
        return Go(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// A prefab asset, registered at a Resources path when one is given. Its children are made with
    /// Go under it before components are added to them.
    /// </summary>
    static GameObject Prefab(string name, string path = null)
    {
        // The object is made through the engine loop's prefab call, not placed as a live scene
        // object. Scenes reach it through a static field or Instantiate.
        GameObject p = EngineLoop.CreatePrefab(name);
        // Without a path, the prefab is reachable only through the field it is stored in, as for
        // boostedUnitPrefab and tilePrefab.
        if (path != null) Resources.Register(path, p);
        return p;
    }

    static Sprite[] Sprites(string path, int count)
    {
        var list = new Sprite[count];
        // Loads path plus index for 0 to count-1. Sprites("Shop/qual_", 6), for example, asks for
        // "Shop/qual_0" through "Shop/qual_5". The array always has count entries, whatever Load
        // returns.
        for (int i = 0; i < count; i++) list[i] = Resources.Load<Sprite>(path + i);
        return list;
    }

    static AudioClip[] Clips(string path, float seconds, params string[] names)
    {
        // Each clip is named path plus name and has seconds times 44100 samples, two channels at
        // 44100 Hz, not streamed. A 120-second music clip gets 5,292,000 samples and a one-second
        // sound gets 44100.
        return names.Select(n => AudioClip.Create(path + n, (int)(seconds * 44100), 2, 44100, false)).ToArray();
    }

    static Button Button(string name, Transform parent, string label, UnityEngine.Events.UnityAction onClick = null)
    {
        GameObject g = Go(name, parent);
        // The Image becomes the button's targetGraphic. The label goes on a child named "Text",
        // which Program's show reads through GetComponentsInChildren to print "[button] label".
        Image image = g.AddComponent<Image>();
        Button b = g.AddComponent<Button>();
        b.targetGraphic = image;
        Add<TextMeshProUGUI>("Text", g.transform).text = label;
        // The listener is optional. Several callers pass none and add listeners themselves, or
        // wire the button into a script field that the script handles.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// For a reference that the game sets at run time (null in the real prefab): an inert script
    /// on an asset that is never instantiated, so that no blank with a running script of that type
    /// is made in each clone.
    /// </summary>
    static T Unset<T>() where T : Component
    {
        // One inert asset can be shared by many prefabs, as modelTile is by the three unit models
        // and taskScene by the three task row prefabs.
        return EngineLoop.CreatePrefab("(unset " + typeof(T).Name + ")").AddComponent<T>();
    }

    /// <summary>
    /// A private [SerializeField] field of a game script.
    /// </summary>
    static void SetField(object target, string field, object value)
    {
        // GetField without FlattenHierarchy does not return private fields declared on a base
        // class, so the field has to be declared on the target's own runtime type. When no field
        // matches, GetField returns null and SetValue throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>
    /// What every scene has: the main camera (Camera.main), the UI event system and a canvas tagged
    /// "Canvas", returned for the scene's UI.
    /// </summary>
    static Transform Common(string canvasName = "Canvas")
    {
        // Placed at z -10 and tagged MainCamera. Match finds this object by that tag to add its
        // CameraController, so Common has to run first there.
        GameObject cam = Go("Main Camera", null, 0f, 0f, -10f);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        // The EventSystem gives Program's click command an EventSystem.current to mark the tapped
        // object as selected.
        Add<EventSystem>("EventSystem");
        // Match passes "Hud" here, so its canvas root has a different name but still carries the
        // "Canvas" tag.
        GameObject canvas = Go(canvasName);
        canvas.tag = "Canvas";
        canvas.AddComponent<Canvas>();
        return canvas.transform;
    }

    static void Currencies(Transform canvas)
    {
        // Two coinsHelper objects, one per priceType, each with its own text child. Every scene
        // that shows the player's currencies calls this right after Common.
        coinsHelper coins = Add<coinsHelper>("Coins", canvas);
        coins.type = priceType.coins;
        coins.coinsText = Add<TextMeshProUGUI>("CoinsText", coins.transform);
        coinsHelper qual = Add<coinsHelper>("Qual", canvas);
        qual.type = priceType.qual;
        qual.coinsText = Add<TextMeshProUGUI>("QualText", qual.transform);
    }

    // ---- prefabs ------------------------------------------------------------------------------

    static void MakePrefabs()
    {
        // Each dialog prefab is registered at "Dialogs/" plus its class name. SplashScreen points
        // DialogSystem's path fields at the same strings.
        Dialogs();

        // toast (IngameToastSystem.toastBasicPath)
        Prefab("ToastBasic", ToastPath).AddComponent<IngameToastBasic>();

        // event and mail reward items
        Prefab("RewardCoins", "EventRewards/coins").AddComponent<EvenUiRewardCoins>();
        // The three event reward items are registered under "EventRewards/", one per reward kind,
        // each holding only its script.
        Prefab("RewardQual", "EventRewards/qual").AddComponent<EvenUiRewardQual>();
        Prefab("RewardTile", "EventRewards/tile").AddComponent<EvenUiRewardTile>();
        // Not registered at a path. EventScene gets it through this field.
        boostedUnitPrefab = Prefab("BoostedUnitItem").AddComponent<BoostedUnitItem>();
        // the battle log's marks of a game's stars (won) or skulls (lost)
        starPrefab = Prefab("Star");
        // Star and skull each carry a text child reading "star" or "skull", so show prints a
        // battle log row's marks as words.
        Add<TextMeshProUGUI>("Text", starPrefab.transform).text = "star";
        skullPrefab = Prefab("Skull");
        Add<TextMeshProUGUI>("Text", skullPrefab.transform).text = "skull";

        // the units' 3D models by movement (Tile loads "AnimPrefabs/" + unit name, then these);
        // UnitEffectHandler finds its tile in Start
        Tile modelTile = Unset<Tile>();
        // One model per movement kind, each registered at "AnimPrefabs/" plus its name. A Body
        // child carries the MeshRenderer and hitHelper, and the root carries the Animator and the
        // two unit scripts.
        foreach (string m in new[] { "default_land", "default_water", "default_air" })
        {
            GameObject model = Prefab(m, "AnimPrefabs/" + m);
            GameObject body = Go("Body", model.transform);
            model.AddComponent<Animator>();
            // Each of the three models gets the same inert Tile asset from Unset, not a Tile of
            // its own.
            model.AddComponent<UnitEffectHandler>().tile = modelTile;
            model.AddComponent<UnitTouchBehaviour>();
            body.AddComponent<MeshRenderer>();
            body.AddComponent<hitHelper>();
        }
        // hit effects (UnitEffectHandler loads "TileFX/" + unit type and the shield)
        foreach (string fx in new[] { "infantry", "cavalry", "ranged", "PrefabShield" })
        {
            // Empty objects registered only so that loading these paths finds something. They
            // carry no components.
            Prefab(fx, "TileFX/" + fx);
        }

        tilePrefab = TilePrefab();
        highlightPrefab = Prefab("Highlight");
        // Blank apart from its HilightHandler. The match hand gets it as highligthPrefab.
        highlightPrefab.AddComponent<HilightHandler>();

        // terrain under the board slots, by TerrainSlot.SetTerrainSpecial's index; TerrainHandler
        // knows them by name
        string[] terrains = { "mountain", "water", "hill", "forest", "plains", "swamp", "ruins", "desert", "fort", "ice", "normal" };
        terrainPrefabs = new GameObject[terrains.Length];
        for (int i = 0; i < terrains.Length; i++)
        {
            GameObject t = Prefab(terrains[i]);
            GameObject container = Go("container", t.transform);
            // Each terrain's material is loaded from "Terrain/" plus its name, and the "container"
            // child made above becomes TerrainObject.container.
            t.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Terrain/" + terrains[i]);
            t.AddComponent<TerrainObject>().container = container;
            terrainPrefabs[i] = t;
        }

        // a unit as a UI tile (booster eggs, tutorial rewards, upgrade sacrifices)
        uiTilePrefab = Prefab("UiTile");
        uiTilePrefab.AddComponent<Image>();
        uiTilePrefab.AddComponent<SimpleUiTile>();   // no Button: UpgradehudHandler adds its own

        // shop items (ShopSceneManager)
        boosterItemPrefab = Prefab("BoosterItem");
        BoosterShopItem booster = boosterItemPrefab.AddComponent<BoosterShopItem>();
        // Four background and four image sprites for boosters, six images for qual items. These
        // counts decide how many sprites each script can index.
        booster.bgs = Sprites("Shop/booster_bg_", 4);
        booster.imgs = Sprites("Shop/booster_", 4);
        abilityItemPrefab = Prefab("AbilityItem");
        AbilityShopItem ability = abilityItemPrefab.AddComponent<AbilityShopItem>();
        qualItemPrefab = Prefab("QualItem");
        QualShopItem qual = qualItemPrefab.AddComponent<QualShopItem>();
        qual.imgs = Sprites("Shop/qual_", 6);
        // a tap on an item buys it
        boosterItemPrefab.AddComponent<Button>().onClick.AddListener(booster.buy);
        abilityItemPrefab.AddComponent<Button>().onClick.AddListener(ability.buy);
        qualItemPrefab.AddComponent<Button>().onClick.AddListener(qual.buy);
        // a campaign of the campaign map (CampaignMapController sets its label and tap)
        campaignButtonPrefab = Prefab("CampaignButton").AddComponent<Button>();
        Add<TextMeshProUGUI>("Text", campaignButtonPrefab.transform);

        // the task scene's rows (TaskSceneController sets their controller)
        TaskSceneController taskScene = Unset<TaskSceneController>();
        taskPrefab = Prefab("TaskItem");
        TaskItem task = taskPrefab.AddComponent<TaskItem>();
        task.images = Sprites("Tasks/task_", 3);
        task.tasksceneController = taskScene;
        achievementPrefab = Prefab("AchievementItem");
        AchievementItem achievement = achievementPrefab.AddComponent<AchievementItem>();
        achievement.images = Sprites("Tasks/achievement_", 3);
        // Five children, Trophy0 to Trophy4, made under the achievement row.
        achievement.trophies = Enumerable.Range(0, 5).Select(i => Go("Trophy" + i, achievementPrefab.transform)).ToArray();
        // an achievement row has no go or change button
        achievement.goButton = Button("goButton", achievementPrefab.transform, "");
        achievement.refreshButton = Button("refreshButton", achievementPrefab.transform, "");
        // Inactive buttons are skipped by Resolve, which matches only objects active in the
        // hierarchy. Neither show nor click can reach them.
        achievement.goButton.gameObject.SetActive(false);
        achievement.refreshButton.gameObject.SetActive(false);
        achievement.tasksceneController = taskScene;
        nextQuestPrefab = Prefab("NextQuestItem");
        NextQuestTaskItem nextQuest = nextQuestPrefab.AddComponent<NextQuestTaskItem>();
        nextQuest.images = Sprites("Tasks/task_", 3);
        nextQuest.tasksceneController = taskScene;
        // the next-quest slot only counts down: no claim, go or change button
        foreach (string b in new[] { "claimButton", "goButton", "refreshButton" })
        {
            Button off = Button(b, nextQuestPrefab.transform, "");
            off.gameObject.SetActive(false);
            // These fields are private, so they are set by name. Each button is named after its
            // field, so one string serves as both.
            SetField(nextQuest, b, off);
        }
        chestPrefab = Prefab("ChestItem");
        // The chest's animation child carries a SkeletonGraphic. The open and done buttons and
        // three sets of four sprites are wired into ChestItem.
        GameObject chestAnimation = Go("animationObject", chestPrefab.transform);
        Button openChest = Button("openButtonChest", chestPrefab.transform, "");
        Button doneChest = Button("doneButton", chestPrefab.transform, "");
        chestAnimation.AddComponent<Spine.Unity.SkeletonGraphic>();
        ChestItem chest = chestPrefab.AddComponent<ChestItem>();
        chest.animationObject = chestAnimation;
        chest.openChestButton = openChest;
        chest.doneButton = doneChest;
        chest.backgrounds = Sprites("Tasks/chest_", 4);
        chest.openedBackgrounds = Sprites("Tasks/chest_open_", 4);
        chest.keyBackgrounds = Sprites("Tasks/key_", 4);

        // the mail scene's rows (MailSceneController sets their controller)
        mailItemPrefab = Prefab("MailItem");
        // The footer's children are made in a fixed order: "Closed" is child 0 and "Buttons" is
        // child 1. The GetChild(1) calls below depend on that order.
        GameObject footer = Go("footer", mailItemPrefab.transform);
        Go("Closed", footer.transform);
        // "Buttons" starts inactive, so the delete, reply and claim buttons made under it are not
        // active in the prefab.
        Go("Buttons", footer.transform).SetActive(false);
        GameObject headerIcon = Go("headerIcon", mailItemPrefab.transform);
        GameObject typeIcon = Go("messageTypeIcon", mailItemPrefab.transform);
        mailItemPrefab.AddComponent<Animator>();
        MailItemHelper mail = mailItemPrefab.AddComponent<MailItemHelper>();
        // An inert controller on an asset. Per the comment above, the mail scene sets its own at
        // run time.
        mail.mMailSceneController = Unset<MailSceneController>();
        mail.footer = footer.transform;
        mail.headerIcon = headerIcon.transform;
        mail.messageTypeIcon = typeIcon.transform;
        mail.activateButton = Button("activateButton", mailItemPrefab.transform, "");
        mail.deleteMessageButton = Button("deleteMessageButton", footer.transform.GetChild(1), "Delete");
        mail.replyButton = Button("replyButton", footer.transform.GetChild(1), "Reply");
        mail.claimRewardsButton = Button("claimRewardsButton", footer.transform.GetChild(1), "Claim");
        chatItemPrefab = Prefab("ChatItem");
        chatItemPrefab.AddComponent<ChatItemHelper>();
    }

    /// <summary>
    /// One prefab per dialog type, a GameObject with the game's dialog script at
    /// Dialogs/ClassName. Their texts are blanks named after the fields.
    /// </summary>
    static void Dialogs()
    {
        // These dialogs get only what Dialog<T> makes: the script plus a button for each public
        // Button field.
        Dialog<DialogConfirm>();
        Dialog<DialogConfirmPurchase>();
        Dialog<DialogConfirmPurchaseMissing>();
        Dialog<DialogGameEnd>();
        Dialog<DialogWaiting>();
        Dialog<DialogForfeit>();
        Dialog<DialogConnectionError>();
        Dialog<DialogReward>();
        Dialog<DialogWarning>();
        Dialog<DialogOpenChests>();

        GameObject vs = Dialog<DialogVsSreen>();
        vs.AddComponent<Animator>();
        VsScreenAnimEnd animEnd = Add<VsScreenAnimEnd>("Animation", vs.transform);
        // DialogVsSreen derives from DialogBase, so GetComponent<DialogBase> returns the dialog
        // script on the prefab root.
        animEnd.dialog = vs.GetComponent<DialogBase>();
        // the intro animation ends with the event that closes the dialog
        AnimationClip intro = new AnimationClip { name = "VsIntro" };
        // The event fires 2.5 seconds into the clip and calls AnimationEnd. The clip sits on the
        // same child as VsScreenAnimEnd.
        intro.AddEvent(new AnimationEvent { time = 2.5f, functionName = "AnimationEnd" });
        animEnd.gameObject.AddComponent<Animation>().clip = intro;

        GameObject booster = Dialog<DialogOpenBoosterPack>();
        // The egg is an Image plus a Button, with a Spine animation on its child "Spine". The
        // booster dialog's egg field points at it.
        GameObject egg = Go("Egg", booster.transform);
        egg.AddComponent<Image>();
        egg.AddComponent<Button>();
        Add<Spine.Unity.SkeletonGraphic>("Spine", egg.transform);
        DialogOpenBoosterPack boosterDialog = booster.GetComponent<DialogOpenBoosterPack>();
        boosterDialog.egg = egg;
        boosterDialog.uiTilePrefab = uiTilePrefab;

        GameObject tutorial = Dialog<DialogTutorial>();
        tutorial.AddComponent<Animator>();
        DialogTutorial tutorialDialog = tutorial.GetComponent<DialogTutorial>();
        // Range(1, 5) yields 1 to 5, so the balls are Ball1 to Ball5. Each gets an Image and
        // starts inactive.
        tutorialDialog.balls = Enumerable.Range(1, 5).Select(i => Go("Ball" + i, tutorial.transform)).ToArray();
        foreach (GameObject ball in tutorialDialog.balls)
        {
            ball.AddComponent<Image>();
            ball.SetActive(false);
        }
        // Five empty children, Image1 to Image5, with no components.
        tutorialDialog.images = Enumerable.Range(1, 5).Select(i => Go("Image" + i, tutorial.transform)).ToArray();

        Dialog<DialogTutorialRewards>().GetComponent<DialogTutorialRewards>().uiTilePrefab = uiTilePrefab;
    }

    /// <summary>
    /// The dialog's buttons are real buttons with their label as a child (the label field is the
    /// button's name + "Text", or buttonText for continueButton).
    /// </summary>
    static GameObject Dialog<T>() where T : DialogBase
    {
        GameObject p = Prefab(typeof(T).Name, DialogPath + typeof(T).Name);
        T dialog = p.AddComponent<T>();
        // Only public instance fields whose type is exactly Button are matched. Each gets a real
        // button with an empty label, named after the field.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(Button)))
        {
            Button b = Button(f.Name, p.transform, "");
            f.SetValue(dialog, b);
            // Looks up the label field by naming rule: a Button field named "xButton" pairs with
            // "xButtonText", and continueButton pairs with "buttonText". The label is wired only
            // when that field exists and is a TextMeshProUGUI.
            FieldInfo label = typeof(T).GetField(f.Name == "continueButton" ? "buttonText" : f.Name + "Text");
            if (label != null && label.FieldType == typeof(TextMeshProUGUI))
            {
                label.SetValue(dialog, b.GetComponentInChildren<TextMeshProUGUI>());
            }
        }
        // Returns the prefab root so that callers can add children and components of their own.
        return p;
    }

    /// <summary>
    /// A unit tile: the hierarchy that Tile, hexEffectHandler and teamColorSwitcher walk.
    /// Child 0 "Chip" holds the powers (each a flag sprite, its number and the number's wedge
    /// sprite as child 0), then the hex and the wedge sprites (hexEffectHandler fades children 1
    /// and 2); the sides are texts each under its own parent; the 3D model goes under "Unit".
    /// </summary>
    static GameObject TilePrefab()
    {
        GameObject t = Prefab("Tile");
        // Tagged "Tile" on the root, beside the Tile script that Program finds when listing and
        // dragging tiles.
        t.tag = "Tile";
        GameObject chip = Go("Chip", t.transform);
        GameObject powers = Go("Powers", chip.transform);
        string[] dirs = { "N", "NE", "SE", "S", "SW", "NW" };
        var power = new TextMeshPro[6];
        var sides = new GameObject[6];
        // For each direction there is a chain Flag, then Power, then Wedge. The number is a child
        // of the flag, and the wedge is child 0 of the number. The order N, NE, SE, S, SW, NW
        // matches the powerN to powerNW fields below and show's "power a/b/c/d/e/f".
        for (int i = 0; i < 6; i++)
        {
            GameObject flag = Go("Flag" + dirs[i], powers.transform);
            GameObject number = Go("Power" + dirs[i], flag.transform);
            GameObject wedge = Go("Wedge" + dirs[i], number.transform);
            flag.AddComponent<SpriteRenderer>();
            power[i] = number.AddComponent<TextMeshPro>();
            wedge.AddComponent<SpriteRenderer>();
        }
        // Made right after Powers, so Hex is the chip's child 1 and Wedge its child 2, the
        // children hexEffectHandler fades. Adding a chip child before these would shift both
        // indices.
        GameObject hex = Go("Hex", chip.transform);
        GameObject chipWedge = Go("Wedge", chip.transform);
        GameObject chip3D = Go("Chip3D", chip.transform);
        GameObject chip2D = Go("Chip2D", chip.transform);
        GameObject unit2DBack = Go("Unit2DBack", chip.transform);
        GameObject unit2D = Go("Unit2D", unit2DBack.transform);
        GameObject typeBox = Go("TypeBox", chip.transform);
        GameObject sidesRoot = Go("Sides", chip.transform);
        for (int i = 0; i < 6; i++)
        {
            // Each side text sits under its own SideHolder, which is what sides[i] hangs from.
            sides[i] = Go("Side" + dirs[i], Go("SideHolder" + dirs[i], sidesRoot.transform).transform);
        }
        // "Unit" is the root's child that tile.unit points at, the place for the 3D model.
        GameObject unit = Go("Unit", t.transform);
        GameObject team = Go("TeamColor", t.transform);
        GameObject teamWedge = Go("TeamWedge", team.transform);

        hex.AddComponent<SpriteRenderer>();
        chipWedge.AddComponent<SpriteRenderer>();
        chip3D.AddComponent<MeshRenderer>();
        chip2D.AddComponent<SpriteRenderer>();
        unit2DBack.AddComponent<SpriteRenderer>();
        SpriteRenderer unit2DRenderer = unit2D.AddComponent<SpriteRenderer>();
        SpriteRenderer typeRenderer = typeBox.AddComponent<SpriteRenderer>();
        foreach (GameObject side in sides) side.AddComponent<TextMeshPro>();
        teamWedge.AddComponent<SpriteRenderer>();
        // The team color script's hex field gets the Hex sprite. Its types array is empty.
        teamColorSwitcher teamColor = team.AddComponent<teamColorSwitcher>();
        teamColor.hex = hex.GetComponent<SpriteRenderer>();
        teamColor.types = new SpriteRenderer[0];

        t.AddComponent<Animator>();
        t.AddComponent<AudioSource>();
        // a thin hex-sized box: a tile lifted by the editor's drag offset is in front of the one below
        t.AddComponent<BoxCollider>().size = new Vector3(1.2f, 1.2f, 0.1f);
        // Dragable is the tile's drag handler. Program's drag command drives it through tile.drag.
        t.AddComponent<Dragable>();
        t.AddComponent<hexEffectHandler>();
        // Tile is added last, so the hexEffectHandler it references already exists on the object.
        Tile tile = t.AddComponent<Tile>();
        tile.chip3D = chip3D;
        tile.chip2D = chip2D;
        tile.teamColor = teamColor;
        tile.hexEffectHandler = t.GetComponent<hexEffectHandler>();
        tile.powerN = power[0];
        tile.powerNE = power[1];
        tile.powerSE = power[2];
        tile.powerS = power[3];
        tile.powerSW = power[4];
        tile.powerNW = power[5];
        tile.tileTypeObject = typeBox;
        tile.typeRenderer = typeRenderer;
        // Three type sprites, "Tiles/type_0" to "Tiles/type_2".
        tile.tileTypes = Sprites("Tiles/type_", 3);
        tile.unit = unit;
        tile.wedge = chipWedge;
        tile.sides = sides;
        tile.Unit2D = unit2DRenderer;
        // Empty arrays rather than null, here and for teamColor.types.
        tile.SpritesChangeLayer = new SpriteRenderer[0];
        return t;
    }

    // ---- scenes -------------------------------------------------------------------------------

    /// <summary>
    /// Scene 0: Loader starts the engine, SplashState picks the way on; the dialog system, the
    /// audio manager and the toast system stay for the whole game.
    /// </summary>
    static void SplashScreen()
    {
        Transform canvas = Common();
        // Loader and SplashState are root objects of their own, outside the canvas.
        Add<Loader>("Loader");
        Add<SplashState>("SplashState");
        Add<TextMeshProUGUI>("Title", canvas).text = "Loading...";

        DialogSystem dialogs = Add<DialogSystem>("DialogSystem");
        // The dialog system carries its own Canvas.
        dialogs.gameObject.AddComponent<Canvas>();
        // Every path is DialogPath plus the class name. This is the same string Dialog<T>
        // registered, so each path loads the matching dialog prefab.
        dialogs.confirmPath = DialogPath + nameof(DialogConfirm);
        dialogs.confirmPurchasePath = DialogPath + nameof(DialogConfirmPurchase);
        dialogs.confirmPurchaseMissingPath = DialogPath + nameof(DialogConfirmPurchaseMissing);
        dialogs.gameendPath = DialogPath + nameof(DialogGameEnd);
        dialogs.waitingPath = DialogPath + nameof(DialogWaiting);
        dialogs.vsscreenPath = DialogPath + nameof(DialogVsSreen);
        dialogs.forfeitPath = DialogPath + nameof(DialogForfeit);
        dialogs.ConnErrorPath = DialogPath + nameof(DialogConnectionError);
        dialogs.boosterOpenPath = DialogPath + nameof(DialogOpenBoosterPack);
        dialogs.openChestPath = DialogPath + nameof(DialogOpenChests);
        dialogs.rewardPath = DialogPath + nameof(DialogReward);
        dialogs.nameChangePath = "";
        dialogs.warningPath = DialogPath + nameof(DialogWarning);
        dialogs.tutorialPath = DialogPath + nameof(DialogTutorial);
        dialogs.tutorialRewardsPath = DialogPath + nameof(DialogTutorialRewards);
        // The modality panel is a child of the dialog system with an Image, and starts inactive.
        GameObject modality = Go("Modality", dialogs.transform);
        modality.AddComponent<Image>();
        modality.SetActive(false);
        dialogs.modalityPanel = modality;

        AudioManager audio = Add<AudioManager>("AudioManager");
        // Both sources are on the same object. The first added is the music source and the second
        // the effects source.
        audio.musicSource = audio.gameObject.AddComponent<AudioSource>();
        audio.sfxSource = audio.gameObject.AddComponent<AudioSource>();
        audio.musicClips = Clips("Music/", 120f, "main", "match");
        // sfxClips in AudioManager's lookup order
        audio.sfxClips = Clips("Sfx/", 1f, "card_select", "card_deselect", "card_landing", "card_attack", "card_defend",
            "card_plus", "card_minus", "match_win", "match_lose", "terrain_focus", "turn_change", "card_turn",
            "card_deal", "UI_click", "UI_dialog_forfeit", "button_click_head", "button_click", "claim_currency",
            "claim_keys", "transition_sacrifise", "open_chest", "open_egg");
        // Three variants each for attack, zoom and terrain-turn sounds, one second each.
        audio.attackClips = Clips("Sfx/", 1f, "card_attack_1", "card_attack_2", "card_attack_3");
        audio.zoomClips = Clips("Sfx/", 1f, "card_zoom_1", "card_zoom_2", "card_zoom_3");
        audio.turnClips = Clips("Sfx/", 1f, "terrain_turn_1", "terrain_turn_2", "terrain_turn_3");
        // The tester is set to play the UI click sound.
        audio.gameObject.AddComponent<AudioTester>().clip = SfxSingle.UI_click;

        IngameToastSystem toasts = Add<IngameToastSystem>("IngameToastSystem");
        toasts.gameObject.AddComponent<Canvas>();
        toasts.toastBasicPath = ToastPath;
        // The toast system has its own Canvas, and its container is the "Toasts" child made here.
        toasts.container = Go("Toasts", toasts.transform).transform;
    }

    /// <summary>
    /// The hub: a button for each way on, each doing what the game's code does to open it (a duel
    /// as the tutorial's rewards dialog and the event window's play start one).
    /// </summary>
    static void MainMenu()
    {
        Transform canvas = Common();
        Add<TextMeshProUGUI>("Title", canvas).text = "Main menu";
        Currencies(canvas);
        // The Duel button gets two listeners in this order: first createDuelMatch, then the load
        // of MatchMaking.
        Button duel = Button("ButtonDuel", canvas, "Duel", () => Engine.Instance.createDuelMatch());
        duel.onClick.AddListener(() => Engine.Instance.sceneHelper.LoadScene("MatchMaking"));
        string[][] ways = {
            new[] { "ButtonCampaign", "Campaign", "CampaignMap" }, new[] { "ButtonDeck", "Deck", "DeckEditor" },
            new[] { "ButtonShop", "Shop", "Shop" }, new[] { "ButtonTasks", "Tasks", "TaskScene" },
            new[] { "ButtonMail", "Mail", "MailScene" }, new[] { "ButtonEvent", "Event", "EventScene" },
        };
        foreach (string[] way in ways)
        {
            // The foreach variable is fresh in each pass, so each lambda keeps its own row and
            // each button loads its own scene.
            Button(way[0], canvas, way[1], () => Engine.Instance.sceneHelper.LoadScene(way[2]));
        }
    }

    static void MatchMaking()
    {
        Transform canvas = Common();
        MatchmakingPageHandler page = Add<MatchmakingPageHandler>("MatchmakingPage", canvas);
        // The title field holds the GameObject, and its text is set through the TextMeshProUGUI on
        // that object.
        page.title = Add<TextMeshProUGUI>("Title", page.transform).gameObject;
        page.title.GetComponent<TextMeshProUGUI>().text = "Searching for an opponent...";
        page.tutorials = Sprites("Matchmaking/tutorial_", 3);
        // The Cancel button is a child of the page and calls the page's cancelButton method.
        Button("ButtonCancel", page.transform, "Cancel", page.cancelButton);
    }

    /// <summary>
    /// The match: the 17 board slots at their hex positions (MatchController's slot order) under
    /// the board with TerrainHandler, the hands, the HUDs and the camera.
    /// </summary>
    static void Match()
    {
        Transform canvas = Common("Hud");
        // The camera made by Common; the CameraController is added to that same object.
        GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
        CameraController cameraController = camera.AddComponent<CameraController>();
        // The two camera poses mirror each other at y -2 and y 2, on the camera's z of -10.
        cameraController.playerPose = Go("CameraPlayerView", null, 0f, -2f, -10f).transform;
        cameraController.opponentPose = Go("CameraOpponentView", null, 0f, 2f, -10f).transform;
        Go("LookAt", null, 0f, 0f, -3f);

        GameObject earthBender = Go("EarthBender");
        earthBender.AddComponent<Animator>();

        // board slots: hex (x, y, z) of MatchController's table, 2.1 units apart
        int[][] hex = {
            new[] { -2, 0, 2 }, new[] { -2, 1, 1 }, new[] { -1, 1, 0 }, new[] { -1, 2, -1 }, new[] { 0, 2, -2 },
            new[] { -1, -1, 2 }, new[] { -1, 0, 1 }, new[] { 0, 0, 0 }, new[] { 0, 1, -1 }, new[] { 1, 1, -2 },
            new[] { 0, -2, 2 }, new[] { 0, -1, 1 }, new[] { 1, -1, 0 }, new[] { 1, 0, -1 }, new[] { 2, 0, -2 },
            new[] { 1, -2, 1 }, new[] { 2, -1, -1 } };
        const float r = 1.2f;
        GameObject board = Go("Board");
        GameObject indicators = Go("BattleIndicators");
        var slots = new TerrainSlot[hex.Length];
        for (int i = 0; i < hex.Length; i++)
        {
            // Axial hex to position: x = 1.5 r q and y = sqrt(3) r (s + q/2), where q/2f is float
            // division. For slot 0, (-2, 0, 2) gives x = -3.6, y = -2.078. For slot 5, (-1, -1, 2)
            // gives x = -1.8, y = -3.118. Slot 7, (0, 0, 0), sits at the origin.
            float x = 1.5f * r * hex[i][0], y = Mathf.Sqrt(3f) * r * (hex[i][1] + hex[i][0] / 2f);
            // nothing may be parented to a slot but a tile: a child counts as occupied
            GameObject s = Go("Slot" + i, board.transform, x, y, 0f);
            // Show leaves the "Slot" tag out of its board listing and prints any other tag a slot
            // carries.
            s.tag = "Slot";
            TerrainSlot slot = s.AddComponent<TerrainSlot>();
            slot.type = SlotType.Board;
            slot.hexId = i;
            // Show leaves out slots whose boardId is still empty. FindSlot can match a slot by
            // boardId or by its object name "SlotN".
            slot.boardId = "";
            // Every slot shares the one terrain array from MakePrefabs.
            slot.terrainPrefab = terrainPrefabs;
            slot.earthBender = earthBender;
            slots[i] = slot;

            // The battle marks live under BattleIndicators at z -0.1, not under the slot, in line
            // with the rule above about slot children.
            Transform marks = Go("Indicator" + i, indicators.transform, x, y, -0.1f).transform;
            BattleIndicator bi = s.AddComponent<BattleIndicator>();
            bi.indicators = marks;
            bi.hilightGlow = Add<HilightHandler>("glow", marks);
            bi.swWin = Go("swWin", marks);
            bi.nwWin = Go("nwWin", marks);
            bi.nWin = Go("nWin", marks);
            bi.neWin = Go("neWin", marks);
            bi.seWin = Go("seWin", marks);
            bi.sWin = Go("sWin", marks);
            bi.bonusPositive = Go("bonusPositive", marks);
            bi.bonusNegative = Go("bonusNegative", marks);
        }
        // TerrainHandler goes on the board after all 17 slots are its children.
        board.AddComponent<TerrainHandler>();

        // the player's hand: 4 hand slots, deck slots behind them, away from the board
        PlayerHandHandler hand = Add<PlayerHandHandler>("PlayerHand");
        hand.transform.position = new Vector3(0f, -7.5f, -1f);
        hand.gameObject.AddComponent<Animator>();
        hand.gameObject.AddComponent<BoxCollider>();
        // Four hand slots at x -1.8, -0.6, 0.6 and 1.8, 1.2 apart and centred on the hand.
        hand.handSlots = Enumerable.Range(0, 4).Select(i => Go("HandSlot" + i, hand.transform, -1.8f + 1.2f * i, 0f, 0f)).ToArray();
        hand.deckSlots = Enumerable.Range(0, 12).Select(i => Go("DeckSlot" + i, hand.transform, 3.5f + 0.3f * i, -0.8f, 0.1f)).ToArray();
        // Hand slots and deck slots alike are Slots of type BattleDeck.
        foreach (GameObject s in hand.handSlots.Concat(hand.deckSlots)) s.AddComponent<Slot>().type = SlotType.BattleDeck;
        hand.tilesRemainning = Enumerable.Range(0, 12).Select(i => Go("TileLeft" + i, hand.transform, 3.5f + 0.3f * i, -1.6f, 0f)).ToArray();
        hand.tilePrefab = tilePrefab;
        hand.highligthPrefab = highlightPrefab;
        hand.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        hand.focusWeigthBonus = 2f;

        OpponentHandHandler opponent = Add<OpponentHandHandler>("OpponentHand");
        opponent.transform.position = new Vector3(0f, 7.5f, -1f);
        opponent.tilePrefab = tilePrefab;
        // Sixteen enemy slots at 1.2 spacing, starting at x -1.8 under the opponent's hand at y
        // 7.5.
        opponent.testEnemySlots = Enumerable.Range(0, 16).Select(i => Go("EnemySlot" + i, opponent.transform, -1.8f + 1.2f * i, 0f, 0f)).ToArray();

        MatchSceneController scene = Add<MatchSceneController>("MatchScene");
        scene.gameObject.AddComponent<UnitTargetting>();
        // Program's drag and show read this array, so slot index 0 to 16 is the order of the hex
        // table above.
        scene.mBoardSlots = slots;
        // the tutorial's 7-hex board
        scene.mTutorialSlots = new[] { 7, 6, 2, 11, 12, 13, 8 }.Select(i => slots[i]).ToArray();
        // Starts at the centre slot 7, then its six neighbours, then the outer ring, covering all
        // 17 slots once.
        scene.mAnimationOrderedBoardSlots = new[] { 7, 2, 6, 8, 11, 12, 13, 1, 3, 5, 9, 10, 14, 0, 4, 15, 16 }.Select(i => slots[i]).ToArray();
        scene.ligths = new FadeLigth[0];
        scene.earthBender = earthBender.GetComponent<Animator>();
        scene.tilePrefab = tilePrefab;
        scene.mHandHandler = hand;
        scene.opponentHandler = opponent;
        scene.cameraSlider = Add<CameraSlider>("CameraSlider");
        // Three linear curves from 0 to 1.
        scene.revealToBoard = new[] { AnimationCurve.Linear(0f, 0f, 1f, 1f), AnimationCurve.Linear(0f, 0f, 1f, 1f), AnimationCurve.Linear(0f, 0f, 1f, 1f) };
        GameObject flight = Go("TutorialFlightCanvas");
        // FlyingIndicator1 to FlyingIndicator4 under the tutorial flight canvas.
        for (int i = 0; i < 4; i++) Go("FlyingIndicator" + (i + 1), flight.transform);
        scene.tutorialFlightCanvas = flight;

        // The HUD script sits on the "Hud" canvas itself.
        HudController hud = canvas.gameObject.AddComponent<HudController>();
        GameObject autoplayObject = Go("ButtonAutoplay", canvas);
        Image autoplayImage = autoplayObject.AddComponent<Image>();
        // Autoplay is a Toggle, not a Button, so Program's click flips its isOn.
        Toggle autoplay = autoplayObject.AddComponent<Toggle>();
        autoplay.targetGraphic = autoplayImage;
        Add<UnityStandardAssets.Utility.AutoMoveAndRotate>("Spinner", autoplay.transform);
        Add<TextMeshProUGUI>("Text", autoplay.transform).text = "Autoplay";
        hud.buttonAutoplay = autoplay;
        hud.buttonForfeit = Button("ButtonForfeit", canvas, "Forfeit");
        GameObject turnBar = Go("OpponentTurnBar", canvas);
        turnBar.AddComponent<SpriteRenderer>();
        Add<TextMeshProUGUI>("Text", turnBar.transform);
        // The opponent turn bar starts inactive.
        turnBar.SetActive(false);
        hud.OpponentTurnBar = turnBar;
        hud.stars = Enumerable.Range(1, 3).Select(i => Add<Image>("Star" + i, canvas)).ToArray();
        MatchTimer timer = Add<MatchTimer>("Timer", canvas);
        timer.timerText = Add<TextMeshProUGUI>("TimerText", timer.transform);
        // No timer indicators are given. The threshold is 10 seconds.
        timer.indicators = new Image[0];
        timer.indicatorThreshold = 10f;
        hud.timer = timer;
        hud.timerRect = timer.GetComponent<RectTransform>();

        GameObject tutorialHud = Go("TutorialHud");
        tutorialHud.AddComponent<Canvas>();
        // The tutorial HUD is a root object with a canvas of its own.
        tutorialHud.AddComponent<TutorialHudController>();
    }

    static void DeckEditor()
    {
        Transform canvas = Common();
        Currencies(canvas);

        // rows of slots 1.3 apart (DeckbuiderHandler.slotSpacing), the deck's six centred
        GameObject deck = Go("DeckContainer", null, -3.25f, 2f, 0f);
        GameObject collection = Go("CollectionContainer", null, -3.25f, -2f, 0f);
        // The CollectionScroller's container is the "Content" child made here.
        collection.AddComponent<CollectionScroller>().container = Go("Content", collection.transform);
        GameObject unit3D = Go("Unit3DContainer", null, 3.6f, 1.6f, 4f);
        // A tile instance goes into the 3D unit container.
        UnityEngine.Object.Instantiate(tilePrefab, unit3D.transform);

        Transform filterPanel = Go("Filters", canvas).transform;
        // Each filter is a button holding a Filter, with its type, the text shown while off, and
        // the texts of its values. FilterNew has the single value "filter_new".
        Filter[] filters = {
            MakeFilter(filterPanel, "FilterRarity", Filter.FilterType.rarity, "filter_rarity", "rarity_common", "rarity_uncommon", "rarity_rare", "rarity_epic"),
            MakeFilter(filterPanel, "FilterMovement", Filter.FilterType.movement, "filter_movement", "movement_walking", "movement_swimming", "movement_flying"),
            MakeFilter(filterPanel, "FilterType", Filter.FilterType.type, "filter_type", "type_infantry", "type_cavalry", "type_ranged"),
            MakeFilter(filterPanel, "FilterNew", Filter.FilterType.isNew, "filter_new", "filter_new"),
            MakeFilter(filterPanel, "FilterCategory", Filter.FilterType.category, "filter_category", "category_humanoid", "category_nonHumanoid"),
        };
        // the buttons as the scene wires them: each filter and the reset are buttons on their script
        Button resetButton = Button("FilterReset", canvas, "");
        FilterReset reset = resetButton.gameObject.AddComponent<FilterReset>();
        reset.filters = filters;
        reset.text = resetButton.GetComponentInChildren<TextMeshProUGUI>();
        resetButton.onClick.AddListener(reset.Click);
        Button toggleButton = Button("ToggleFilters", canvas, "Filters");
        ToggleFiltersButton toggle = toggleButton.gameObject.AddComponent<ToggleFiltersButton>();
        toggle.filterPanel = filterPanel.gameObject;
        toggleButton.onClick.AddListener(toggle.toggle);

        DeckBuilderHudHandler deckHud = Add<DeckBuilderHudHandler>("DeckBuilderHud", canvas);
        // The deck HUD and the upgrade HUD share the one reset filter.
        deckHud.reset = reset;

        EditorSelectedInfo selected = Add<EditorSelectedInfo>("SelectedInfo");
        selected.slot = Add<Slot>("SelectedSlot", selected.transform);
        // The selected-info panel holds a slot and its own tile instance.
        selected.tile = UnityEngine.Object.Instantiate(tilePrefab, selected.transform).GetComponent<Tile>();
        selected.special_icons = Sprites("Icons/special_", 3);
        selected.rarity_icons = Sprites("Icons/rarity_", 4);
        selected.type_icons = Sprites("Icons/type_", 3);

        DeckbuiderHandler builder = Add<DeckbuiderHandler>("DeckBuilder");
        builder.selectedInfo = selected;
        builder.deck_container = deck;
        builder.collection_container = collection;
        builder.unit3D_container = unit3D;
        builder.hudHandler = deckHud;
        builder.slotPrefab = EditorSlotPrefab();
        builder.tilePrefab = tilePrefab;
        // Practice calls builder.startLocalMatch.
        Button("ButtonPractice", canvas, "Practice", builder.startLocalMatch);

        // the details and the training start off screen, where their setShow(false) puts them
        TileDetailHandler detail = Add<TileDetailHandler>("TileDetail", canvas);
        detail.transform.localPosition = new Vector3(2000f, 0f, 0f);
        detail.special_icons = Sprites("Icons/special_", 3);
        detail.rarity_icons = Sprites("Icons/rarity_", 4);
        detail.type_icons = Sprites("Icons/type_", 3);
        detail.titleHeader = Add<TextMeshProUGUI>("Title", detail.transform);
        // The back button is parented to the canvas, not to the detail, so it is not moved off
        // screen with the detail.
        detail.backButton = Button("ButtonBack", canvas, "Back", builder.back);
        // The Training button is a child of the detail and moves with it. It calls
        // builder.showTraining.
        Button("ButtonTraining", detail.transform, "Training", builder.showTraining);
        builder.tileDetail = detail;

        UpgradehudHandler upgradeHud = Add<UpgradehudHandler>("UpgradeHud", canvas);
        upgradeHud.transform.localPosition = new Vector3(2000f, 0f, 0f);
        upgradeHud.title = Add<TextMeshProUGUI>("Title", upgradeHud.transform);
        UpgradeHandler upgrade = Add<UpgradeHandler>("Upgrade");
        builder.upgradeHandler = upgrade;
        // Train calls upgrade.DoUpgrade. The handler and its HUD then hold references to each
        // other.
        upgradeHud.upgButton = Button("upgButton", upgradeHud.transform, "Train", upgrade.DoUpgrade);
        upgrade.hudHandler = upgradeHud;
        upgrade.collection_container = collection;
        upgrade.unit3Dcontainer = unit3D;
        upgradeHud.upgHandler = upgrade;
        upgradeHud.reset = reset;
        // MakePrefabs has finished before any scene is built, so uiTilePrefab is set here.
        upgradeHud.selectedPrefab = uiTilePrefab;
        upgradeHud.directions = Add<UpgradeDirectionsHelper>("Directions", upgradeHud.transform);
    }

    /// <summary>
    /// A deck editor slot (DeckbuiderHandler lays one per tile): its background, its icon and the
    /// unit's movement and class icons.
    /// </summary>
    static GameObject EditorSlotPrefab()
    {
        GameObject p = Prefab("EditorSlot");
        GameObject background = Go("Background", p.transform);
        GameObject icon = Go("Icon", p.transform);
        background.AddComponent<SpriteRenderer>();
        icon.AddComponent<SpriteRenderer>();
        // Program's editor drag finds tiles by whether their slot is an EditorSlot, so this script
        // marks the deck editor's tiles.
        EditorSlot slot = p.AddComponent<EditorSlot>();
        slot.background = background;
        slot.icon = icon;
        slot.icon_special = Add<SpriteRenderer>("IconSpecial", p.transform);
        slot.icon_type = Add<SpriteRenderer>("IconType", p.transform);
        // Three special, four rarity and three type icons, the same counts as the selected info
        // and the detail.
        slot.special_icons = Sprites("Icons/special_", 3);
        slot.rarity_icons = Sprites("Icons/rarity_", 4);
        slot.type_icons = Sprites("Icons/type_", 3);
        return p;
    }

    static Filter MakeFilter(Transform parent, string name, Filter.FilterType type, string disabledText, params string[] values)
    {
        // For example, FilterRarity gets "filter_rarity" as its off text and four rarity values.
        // Its tap calls f.Click.
        Button b = Button(name, parent, "");
        Filter f = b.gameObject.AddComponent<Filter>();
        f.type = type;
        f.disabledText = disabledText;
        f.textValues = values;
        f.text = b.GetComponentInChildren<TextMeshProUGUI>();
        b.onClick.AddListener(f.Click);
        return f;
    }

    static void Shop()
    {
        Transform canvas = Common();
        Currencies(canvas);
        ShopSceneManager shop = Add<ShopSceneManager>("ShopScene", canvas);
        shop.itemContainer = Go("Items", canvas);
        // One prefab per shop type, in the order of shoptypes: booster, abilities, qual.
        shop.boosterItemPrefabs = new[] { boosterItemPrefab };
        shop.abilityItemPrefabs = new[] { abilityItemPrefab };
        shop.qualItemPrefabs = new[] { qualItemPrefab };
        shop.shoptypes = new[] { "booster", "abilities", "qual" };
        Button next = Button("ButtonNext", canvas, "", shop.nextShoptype);
        Button prev = Button("ButtonPrev", canvas, "", shop.prevShoptype);
        shop.btnNextText = next.GetComponentInChildren<TextMeshProUGUI>();
        shop.btnPrevText = prev.GetComponentInChildren<TextMeshProUGUI>();
        // The previous button starts hidden.
        prev.gameObject.SetActive(false);
        // These fields are private, so they are set by name through SetField.
        SetField(shop, "button_Next", next.gameObject);
        SetField(shop, "button_Prev", prev.gameObject);
        Button("ButtonBack", canvas, "Back", shop.backButton);
    }

    /// <summary>
    /// Tasks and quests, keys (chests and the daily key claims) and achievements, three pages
    /// side by side that ViewSnapHandler snaps between.
    /// </summary>
    static void TaskScene()
    {
        Transform canvas = Common();
        Currencies(canvas);
        Add<SwipeHelper>("SwipeHelper");

        GameObject scroller = Go("Views", canvas);
        scroller.AddComponent<ScrollRect>();
        ViewSnapHandler snap = scroller.AddComponent<ViewSnapHandler>();
        GameObject content = Go("Content", scroller.transform);
        snap.content = content.GetComponent<RectTransform>();
        string[] pages = { "Tasks", "Keys", "Achievements" };
        // The pages are 1080 apart on x: Tasks at 0, Keys at 1080, Achievements at 2160.
        snap.views = pages.Select((p, i) => Go(p + "View", content.transform, 1080f * i, 0f, 0f).GetComponent<RectTransform>()).ToArray();

        TaskSceneController tasks = Add<TaskSceneController>("TaskScene", canvas);
        GameObject[] scrollers = new GameObject[3];
        RectTransform[] contents = new RectTransform[3];
        // Each page gets a scroller with an Animator and a ScrollRectNested, and a content child.
        // Index 0 to 2 follows pages.
        for (int i = 0; i < 3; i++)
        {
            scrollers[i] = Go(pages[i] + "Scroller", snap.views[i]);
            scrollers[i].AddComponent<Animator>();
            scrollers[i].AddComponent<ScrollRectNested>();
            contents[i] = Go(pages[i] + "Content", scrollers[i].transform).GetComponent<RectTransform>();
        }
        tasks.taskScroller = scrollers[0];
        tasks.keysScroller = scrollers[1];
        tasks.achievementsScroller = scrollers[2];
        tasks.taskContent = contents[0];
        tasks.keysContent = contents[1];
        tasks.achievementsContent = contents[2];
        tasks.taskPrefab = taskPrefab;
        tasks.achievementsPrefab = achievementPrefab;
        tasks.chestPrefab = chestPrefab;
        tasks.nextQuestPrefab = nextQuestPrefab;
        // The back button gets no listener here.
        tasks.backButton = Button("ButtonBack", canvas, "Back");
        // each tab: the button and, as its parent's child 1, the mark of the open tab
        tasks.tasksButton = Tab("Tasks", canvas);
        tasks.keysButton = Tab("Keys", canvas);
        tasks.achievementsButton = Tab("Achievements", canvas);

        // the daily keys: the slow and the fast claim, each the other's pair
        Transform keys = Go("KeysPanel", snap.views[1]).transform;
        keys.gameObject.AddComponent<keysPanelScript>();
        KeyClaimHelper slow = KeyClaim("KeyClaimRare", keys, KeyClaimMode.slow);
        KeyClaimHelper fast = KeyClaim("KeyClaimExotic", keys, KeyClaimMode.fast);
        // Each claim's other is the opposite mode.
        slow.other = fast;
        fast.other = slow;
    }

    static Button Tab(string name, Transform parent)
    {
        Transform tab = Go("Tab" + name, parent).transform;
        // The button is made first and so is the tab's child 0. "Selected" is made second and so
        // is child 1.
        Button b = Button("Button" + name, tab, name);
        Go("Selected", tab).AddComponent<Image>();
        return b;
    }

    static KeyClaimHelper KeyClaim(string name, Transform parent, KeyClaimMode mode)
    {
        Button b = Button(name, parent, "");
        b.gameObject.AddComponent<Animator>();
        KeyClaimHelper k = b.gameObject.AddComponent<KeyClaimHelper>();
        k.currentMode = mode;
        // The claim's timer text is the button's own label.
        k.timerText = b.GetComponentInChildren<TextMeshProUGUI>();
        return k;
    }

    /// <summary>
    /// The inbox, the feedback chat, a new feedback message and a reply: MailSceneController's
    /// views 0 to 3.
    /// </summary>
    static void MailScene()
    {
        Transform canvas = Common();
        Currencies(canvas);
        MailSceneController mail = Add<MailSceneController>("MailScene", canvas);
        string[] views = { "Inbox", "Chat", "NewFeedback", "Reply" };
        // The view order is the index switchView takes: Inbox 0, Chat 1, NewFeedback 2, Reply 3.
        mail.views = views.Select(v => Go(v, canvas)).ToArray();
        mail.inboxContent = Go("InboxContent", mail.views[0].transform).transform;
        mail.mailItemPrefab = mailItemPrefab;
        GameObject chat = mail.views[1];
        chat.AddComponent<VerticalLayoutGroupReverse>();
        mail.chatWindow = chat.AddComponent<FeedbackWIndowHelper>();
        mail.chatWindow.chatScrollRect = Go("ChatScroll", chat.transform).AddComponent<ScrollRect>();
        // The chat content is a child of the chat's ScrollRect object.
        mail.chatContent = Go("ChatContent", mail.chatWindow.chatScrollRect.transform).transform;
        mail.chatItemPrefab = chatItemPrefab;
        mail.replyTitle = Add<TextMeshProUGUI>("ReplyTitle", mail.views[3].transform);
        mail.replyText = Add<TextMeshProUGUI>("ReplyText", mail.views[3].transform);
        FeedbackHelper feedback = Add<FeedbackHelper>("Feedback", mail.views[2].transform);
        feedback.chatRect = mail.chatWindow.chatScrollRect.GetComponent<RectTransform>();
        // the typed feedback and its Send button
        feedback.text = Add<TextMeshProUGUI>("FeedbackText", feedback.transform);
        // Send calls mail.sendFeedback.
        feedback.send = Button("ButtonSend", feedback.transform, "Send", mail.sendFeedback);
        mail.feedback = feedback;
        // Buttons switch to views 0, 1 and 2. No button here opens view 3, the reply.
        Button("ButtonInbox", canvas, "Inbox", () => mail.switchView(0));
        Button("ButtonChat", canvas, "Feedback", () => mail.switchView(1));
        Button("ButtonWrite", canvas, "Write", () => mail.switchView(2));
        Button("ButtonBack", canvas, "Back", mail.backButton);
    }

    static void EventScene()
    {
        Transform canvas = Common();
        Currencies(canvas);
        EventSceneController events = Add<EventSceneController>("EventScene", canvas);
        events.eventWindow = Add<EventWindow>("EventWindow", canvas);
        events.infoView = Go("InfoView", canvas);
        Add<TextMeshProUGUI>("Text", events.infoView.transform).text = "Event info";
        // The info view starts inactive.
        events.infoView.SetActive(false);
        events.boostedUnitPrefab = boostedUnitPrefab;
        events.boostedUnitsHolder = Go("BoostedUnits", canvas).transform;

        // rows that the battle log and the rankings fill (BattlelogHelper.setupItem, RankRowHelper.updateInfo)
        Transform log = Go("Battlelog", canvas).transform;
        // Three battle log rows, Row0 to Row2, each with the star and skull prefabs.
        events.battlelogRows = new BattlelogHelper[3];
        for (int i = 0; i < 3; i++)
        {
            BattlelogHelper row = events.battlelogRows[i] = Add<BattlelogHelper>("Row" + i, log);
            row.starPrefab = starPrefab;
            row.skullPrefab = skullPrefab;
        }
        Transform rankings = Go("Rankings", canvas).transform;
        // Ten rank rows, RankRow0 to RankRow9.
        events.rankRows = Enumerable.Range(0, 10).Select(i => Add<RankRowHelper>("RankRow" + i, rankings)).ToArray();
    }

    static void CampaignMap()
    {
        Transform canvas = Common();
        Currencies(canvas);
        Add<TextMeshProUGUI>("Title", canvas).text = "Campaign map";
        CampaignMapController map = Add<CampaignMapController>("CampaignMap", canvas);
        map.campaignButtonPrefab = campaignButtonPrefab;
        map.campaignHolder = Go("Campaigns", canvas).transform;
        // Back loads MainMenu through sceneHelper.
        Button("ButtonBack", canvas, "Back", () => Engine.Instance.sceneHelper.LoadScene("MainMenu"));
    }

    static void DemoScene()
    {
        Transform canvas = Common();
        DemoPlayButton play = Add<DemoPlayButton>("DemoPlay", canvas);
        // Play calls the demo script's StartLocalMatch.
        Button("ButtonPlay", canvas, "Play", play.StartLocalMatch);
    }
}
