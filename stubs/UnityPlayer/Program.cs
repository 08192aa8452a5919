// Stand-in for the Unity player. No scene files exist, so a scene is the set of root objects its
// scripts look up, built here by name: the scene named first on the command line, then whatever
// SceneManager.LoadScene asks for. Each frame the live scripts get Awake, Start and Update (private
// methods, by reflection). Each line of standard input is passed on: a key name (KeyCode) presses
// that key for one frame; any other line is a message "Method [argument]" (or "Type.Method
// [argument]") to the scene's scripts, as a button wired in a scene calls a script's public method;
// "type NAME TEXT", "toggle NAME on|off" and "click NAME" fill a named input field, set a named
// toggle and click a named button (or the button showing that text; with no button there, the
// mouse click on the object's collider, as on a tile), as a user does; "look NAME" prints what a
// named object and its active children show. Continuations after an await run on the main thread
// between frames (MainThread). It stops when the game is over, when a script quits, or when
// the input has ended and no AI player is still playing and no hub connection is open.
//
// Settings: --azure=CONNECTION (or $AZURE_STORAGE_CONNECTION_STRING; default the local storage
// emulator) is the AzureTableObject's connection string; --frame-ms=N is the pause between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.MainScene.ColliderScripts;
using Microsoft.AspNetCore.SignalR.Client;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal static partial class Program
{
    static readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
    static volatile bool _inputEnded;
    static readonly HashSet<MonoBehaviour> Awoken = new HashSet<MonoBehaviour>(ReferenceEqualityComparer.Instance);
    static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>(ReferenceEqualityComparer.Instance);
    static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
    static string _azureConnection = Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING") ?? "UseDevelopmentStorage=true";

    static int Main(string[] args)
    {
        var scene = args.FirstOrDefault(x => !x.StartsWith("--")) ?? "multiplayer";
        _azureConnection = Option(args, "--azure") ?? _azureConnection;
        var frameMs = int.TryParse(Option(args, "--frame-ms"), out var ms) ? ms : 16;

        new Thread(ReadInput) { IsBackground = true }.Start();
        LoadScene(scene);

        var gameOverFrames = 0;
        var framesInScene = 0;
        while (!Application.QuitRequested)
        {
            // Input reaches a scene once its scripts have started; lines after a scene change wait
            // for the new scene.
            while (framesInScene > 0 && SceneManager.PendingScene == null && Lines.TryDequeue(out var line)) Handle(line);
            RunFrame();
            Input.EndFrame();
            framesInScene++;
            if (SceneManager.PendingScene != null)
            {
                LoadScene(SceneManager.PendingScene);
                framesInScene = 0;
            }

            // One more frame after the game ends lets the board scene show its end.
            if (GameOver() && ++gameOverFrames > 1) break;
            if (_inputEnded && Lines.IsEmpty && SceneManager.PendingScene == null && !AiPlaying() && !Connected()) break;
            Thread.Sleep(frameMs);
        }

        foreach (var script in Object.FindObjectsOfType<MonoBehaviour>()) Call(script, "OnApplicationQuit");
        return 0;
    }

    static string Option(string[] args, string name) =>
        args.Where(x => x.StartsWith(name + "=")).Select(x => x.Substring(name.Length + 1)).FirstOrDefault();

    static void ReadInput()
    {
        string line;
        while ((line = Console.In.ReadLine()) != null) Lines.Enqueue(line);
        _inputEnded = true;
    }

    static bool GameOver() =>
        SceneManager.ActiveSceneName == "maingame" && GameManager.Info?.Manager?.GameState != null && GameManager.Info.Manager.GameOver;

    static bool AiPlaying() =>
        SceneManager.ActiveSceneName == "maingame" && GameManager.Info?.Manager?.GameState != null && GameManager.Info.Manager.AiTurn;

    static bool Connected() =>
        (SetupLogic.Connection?.State ?? HubConnectionState.Disconnected) != HubConnectionState.Disconnected ||
        (Object.FindObjectOfType<GameHub>()?.Connection?.State ?? HubConnectionState.Disconnected) != HubConnectionState.Disconnected;

    #region Frames and messages

    /// <summary>
    /// Awake once for every active script, Start before its first Update, then Update; scripts
    /// created during the frame join the next one.
    /// </summary>
    internal static void RunFrame()
    {
        MainThread.Context.Run();
        var scripts = Object.FindObjectsOfType<MonoBehaviour>();
        foreach (var script in scripts) if (script != null && Awoken.Add(script)) Call(script, "Awake");
        foreach (var script in scripts) if (Runs(script) && Started.Add(script)) Call(script, "Start");
        foreach (var script in scripts) if (Runs(script) && Started.Contains(script)) Call(script, "Update");
    }

    static bool Runs(MonoBehaviour script) => script != null && script.enabled && script.gameObject.activeInHierarchy;

    /// <summary>
    /// Calls a parameterless lifecycle method, private or public; as in Unity, the most derived
    /// declaration is the one called, and an exception is reported without stopping the frame.
    /// </summary>
    static void Call(MonoBehaviour script, string name)
    {
        var type = script.GetType();
        if (!Messages.TryGetValue((type, name), out var method))
        {
            for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            Messages[(type, name)] = method;
        }
        if (method == null) return;
        try { method.Invoke(script, null); }
        catch (TargetInvocationException e) { Report(e.InnerException); }
    }

    static void Report(Exception e) => Console.Error.WriteLine($"[player] {e}");

    internal static void Handle(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return;

        if (!char.IsDigit(line[0]) && Enum.TryParse<KeyCode>(line, true, out var key))
        {
            Input.SetKeyDown(key);
            Input.SetKeyUp(key);
            return;
        }

        var parts = line.Split(' ', 2);
        if (parts.Length > 1 && UserAction(parts[0], parts[1].Trim())) return;
        var argument = parts.Length > 1 ? parts[1].Trim() : null;
        var dot = parts[0].LastIndexOf('.');
        var typeName = dot > 0 ? parts[0].Substring(0, dot) : null;
        var methodName = parts[0].Substring(dot + 1);

        var sent = 0;
        foreach (var script in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (script == null || (typeName != null && script.GetType().Name != typeName)) continue;
            foreach (var method in script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name != methodName || method.IsGenericMethodDefinition) continue;
                var parameters = method.GetParameters();
                object[] values;
                if (argument == null && parameters.All(x => x.IsOptional)) values = parameters.Select(x => x.DefaultValue).ToArray();
                else if (parameters.Length == 1 && argument != null && TryConvert(argument, parameters[0].ParameterType, out var value)) values = new[] { value };
                else continue;

                try { method.Invoke(script, values); }
                catch (TargetInvocationException e) { Report(e.InnerException); }
                sent++;
                break;
            }
        }
        if (sent == 0) Console.Error.WriteLine($"[player] no script in scene '{SceneManager.ActiveSceneName}' takes '{line}'");
    }

    /// <summary>
    /// What a user does to a named object: types into an input field, sets a toggle, clicks a
    /// button or, with no button there, the object's collider (a tile), reads the texts shown on
    /// it and its active children. False when the line is not one of these.
    /// </summary>
    static bool UserAction(string verb, string rest)
    {
        if (verb != "type" && verb != "toggle" && verb != "click" && verb != "look") return false;
        var words = verb == "click" || verb == "look" ? new[] { rest } : rest.Split(' ', 2);
        // A button is found by its name or, as a user sees it, by the text it shows.
        var target = GameObject.Find(words[0]) ?? Object.FindObjectsOfType<Button>()
            .FirstOrDefault(x => x.gameObject.activeInHierarchy && (x.GetComponentInChildren<TMP_Text>()?.text ?? x.GetComponentInChildren<Text>()?.text) == words[0])?.gameObject;
        var value = words.Length > 1 ? words[1] : "";
        try
        {
            if (target == null) Console.Error.WriteLine($"[player] no active object named '{words[0]}'");
            else if (verb == "look") Console.WriteLine($"[player] {words[0]}: {Shown(target)}");
            else if (verb == "type" && target.GetComponent<TMP_InputField>() is TMP_InputField tmp) tmp.text = value;
            else if (verb == "type" && target.GetComponent<InputField>() is InputField field) field.text = value;
            else if (verb == "toggle" && target.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = value == "on";
            else if (verb == "click" && target.GetComponent<Button>() is Button button && button.interactable) button.onClick.Invoke();
            else if (verb == "click" && target.GetComponent<Button>() == null && target.GetComponent<Collider2D>() != null) MouseClick(target);
            else Console.Error.WriteLine($"[player] '{words[0]}' does not take '{verb}'");
        }
        catch (Exception e) { Report(e); }
        return true;
    }

    /// <summary>The texts an object and its active children show, as a user reads them.</summary>
    static string Shown(GameObject target) => string.Join(" | ", target.GetComponentsInChildren<Component>()
        .Where(x => x.gameObject.activeInHierarchy)
        .Select(x => x switch { TMP_Text t => t.text, Text t => t.text, TMP_InputField f => f.text, InputField f => f.text, Toggle t => t.isOn ? "[x]" : "[ ]", _ => null })
        .Where(x => !string.IsNullOrEmpty(x)));

    /// <summary>
    /// The engine's mouse click on an object's collider: its scripts get OnMouseDown, then
    /// OnMouseUpAsButton, as the button goes down and comes up over it.
    /// </summary>
    internal static void MouseClick(GameObject target)
    {
        foreach (var message in new[] { "OnMouseDown", "OnMouseUpAsButton" })
            foreach (var script in Object.FindObjectsOfType<MonoBehaviour>()) if (script.gameObject == target) Call(script, message);
    }

    static bool TryConvert(string text, Type type, out object value)
    {
        value = null;
        try
        {
            if (type == typeof(string)) value = text;
            else if (type.IsEnum) value = Enum.Parse(type, text, true);
            else value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception) { return false; }
    }

    #endregion

    #region Scenes

    /// <summary>
    /// Unloads the current scene's objects and builds the named scene's root objects.
    /// </summary>
    internal static void LoadScene(string name)
    {
        SceneManager.PendingScene = null;
        foreach (var go in GameObject.AllLive.ToArray())
            if (go != null && go.transform.parent == null) Object.Destroy(go);
        Awoken.Clear();
        Started.Clear();
        SceneManager.ActiveSceneName = name;

        switch (name)
        {
            case "multiplayer": BuildMultiplayer(); break;
            case "setup2": BuildSetup(); break;
            case "maingame": BuildMainGame(); break;
            default: Console.Error.WriteLine($"[player] scene '{name}' has no objects in this stand-in"); break;
        }
        Console.WriteLine($"[player] scene {name}");
    }

    /// <summary>
    /// The local setup scene: SetupGame and the controls it finds by name, the storage settings
    /// StartGame reads, and the load dialog.
    /// </summary>
    static void BuildSetup()
    {
        new GameObject("SetupGame").AddComponent<SetupGame>();
        new GameObject("PlayerCountSlider").AddComponent<Slider>();
        new GameObject("LoadedGameName").AddComponent<TextMeshProUGUI>();
        new GameObject("SeedInput").AddComponent<TMP_InputField>();
        new GameObject("UseSeedToggle").AddComponent<Toggle>();

        AzureTableObject();
        // The load dialog, and the controls SetupGame.UpdateDetails sets for a loaded game.
        LoadDialog(new GameObject("LoadButton"));
        new GameObject("Canvas").AddComponent<CanvasScript>();
        new GameObject("NamePlayer1").AddComponent<TMP_InputField>();
    }

    static void AzureTableObject()
    {
        var azure = new GameObject("AzureTableObject").AddComponent<AzureTableObject>();
        azure.ConnectionString = _azureConnection;
        azure.Table = "savegames";
        azure.Blob = "savegames";
    }

    /// <summary>
    /// The load dialog SaveLoadManager finds by name (it hides it once started), the scene's button
    /// that shows it and lists the saves, and the blank row prefab the list clones.
    /// </summary>
    static void LoadDialog(GameObject openButton)
    {
        var modal = new GameObject("LoadModal");
        foreach (var name in new[] { "LoadDialog", "ClosePanelButton", "LoadGameButton", "SaveGameButton" }) Child(modal, name).AddComponent<Button>();
        Child(modal, "LoadTitle").AddComponent<TextMeshProUGUI>();
        Child(modal, "LoadInput").AddComponent<TMP_InputField>();
        Child(modal, "LoadGameListContent").AddComponent<RectTransform>();
        var saveLoad = new GameObject("SaveLoadManager").AddComponent<SaveLoadManager>();
        openButton.AddComponent<Button>().onClick.AddListener(() => { modal.SetActive(true); saveLoad.InitializeLoad(); });
        var row = new GameObject("SaveLoadEntry");
        row.AddComponent<Button>();
        row.AddComponent<RectTransform>();
        Child(row, "Text").AddComponent<TextMeshProUGUI>();
        Resources.Register("Prefabs/SaveLoadEntry", row);
    }

    /// <summary>
    /// The board scene without its overlay: the GameManager (with the game hub connection a
    /// networked game uses), the game board holding the one template tile that the board
    /// factory clones, the purchase panel phase 0 looks up by name, the influence exchange (sell
    /// or buy influence for ducats) and the in-game console (the key BackQuote shows it; its rows
    /// are the blank ConsoleEntry prefab).
    /// </summary>
    static void BuildMainGame()
    {
        var instance = new GameObject("GameInstance");
        instance.AddComponent<GameHub>();
        instance.AddComponent<GameManager>();

        var board = new GameObject("Gameboard");
        board.AddComponent<GameBoardColliderDetector>();
        TemplateTile().transform.SetParent(board.transform);

        var buyInfo = new GameObject("BuyTileInfo");
        var buy = Child(buyInfo, "BuyTileButton");
        buy.AddComponent<Button>().onClick.AddListener(buy.AddComponent<BuyButtonLogic>().ClickBuyTile);
        foreach (var holder in new[] { buy, Child(buyInfo, "BuyTileOwnerStatus"), Child(buyInfo, "BuyTilePriceStatus") })
            Child(holder, "Text").AddComponent<TextMeshProUGUI>();

        var influence = new GameObject("InfluenceModal").AddComponent<InfluenceModalLogic>();
        foreach (var name in new[] { "Count", "DucatAmount", "BuySellLabel" })
            Child(influence.gameObject, name).AddComponent<TextMeshProUGUI>();
        Child(influence.gameObject, "AcceptExchange").AddComponent<Button>().onClick.AddListener(influence.Exchange);

        BuildConsole();
    }

    /// <summary>The in-game console (its key opens it), with a blank row prefab.</summary>
    static void BuildConsole()
    {
        var console = new GameObject("DevConsole");
        console.AddComponent<InGameConsole>();
        console.AddComponent<ConsoleKeyboardBinding>();
        var dialog = Child(console, "ConsoleDialog");
        dialog.AddComponent<ConsoleProcessor>();
        Child(Child(Child(dialog, "ConsoleList"), "Viewport"), "ConsoleContent").AddComponent<RectTransform>();
        Child(dialog, "ConsoleInput").AddComponent<InputField>();
        var entry = new GameObject("ConsoleEntry");
        entry.AddComponent<Text>();
        Resources.Register("Prefabs/ConsoleEntry", entry);
    }

    /// <summary>
    /// A tile with the named children Tile and the board factory look up; art is left blank.
    /// Counters carry their TextMesh themselves, since Tile reads them while they are hidden.
    /// </summary>
    static GameObject TemplateTile()
    {
        var tile = new GameObject("Tile");
        tile.AddComponent<SpriteRenderer>();
        tile.AddComponent<Tile>();
        tile.AddComponent<Collider2D>();
        tile.AddComponent<OnTileClick>();

        Child(tile, "TileLabel").AddComponent<TextMeshProUGUI>();
        Child(tile, "border", false);
        Child(tile, "pwBorder", false);

        var resource = Child(tile, "Resource", false);
        resource.AddComponent<SpriteRenderer>();
        resource.AddComponent<Resource>();

        var building = Child(tile, "Building", false);
        building.AddComponent<SpriteRenderer>();
        building.AddComponent<Building>();
        Child(building, "borderB", false);

        var house = Child(tile, "House", false);
        house.AddComponent<SpriteRenderer>();
        Child(house, "borderH", false);

        var publicWork = Child(tile, "PublicWork", false);
        publicWork.AddComponent<SpriteRenderer>();
        publicWork.AddComponent<TilePublicWork>();

        foreach (var name in new[] { "PublicWorkStage", "PublicWorkCounter" })
        {
            var counter = Child(tile, name, false);
            counter.AddComponent<SpriteRenderer>();
            counter.AddComponent<TextMesh>();
            Child(counter, "StageLabel").AddComponent<MeshRenderer>();
        }
        foreach (var name in new[] { "Weapons", "UsedWeapons", "CampaignWeapons" })
            Child(tile, name).AddComponent<TextMesh>();
        Child(tile, "Pillage", false);

        var riverSlots = Child(tile, "River Slots");
        var roads = Child(tile, "Roads");
        for (var i = 1; i <= 6; i++)
        {
            var slot = Child(riverSlots, $"Building ({i})", false);
            slot.AddComponent<SpriteRenderer>();
            slot.AddComponent<Building>();
            Child(roads, $"Road _{i}", false).AddComponent<SpriteRenderer>();
        }
        return tile;
    }

    static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.SetActive(active);
        return child;
    }

    #endregion
}
