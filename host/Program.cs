// The start program: does the engine's part of starting the game. It fills the scene table,
// loads the first scene, runs the main loop in real time and reads typed commands (the player's
// taps and drags) from standard input. The game's log goes to standard output.
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

static class Program
{
    static volatile bool quitting;

    static int Main()
    {
        Scenes.Register();
        SceneManager.LoadScene(Scenes.First);

        var reader = new Thread(() => { ReadCommands(Console.In); EngineLoop.Post(() => Execute("quit")); }) { IsBackground = true, Name = "commands" };
        reader.Start();

        EngineLoop.RunUntil(() => quitting, float.MaxValue);
        Console.Out.Flush();
        // sockets and timers of the game may still hold threads
        Environment.Exit(0);
        return 0;
    }

    /// <summary>
    /// Runs on its own thread; each command is posted into the main loop, so commands run between
    /// frames in the order they came, the next one after the frame of the last is over. `wait S`
    /// holds the next command back while the loop runs S seconds. Returns at `quit` or the end of
    /// the input, which quits as `quit` does.
    /// </summary>
    static void ReadCommands(TextReader input)
    {
        string line;
        while (!quitting && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] words = Split(line);
            if (words[0] == "wait")
            {
                float seconds;
                if (words.Length != 2 || !float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                {
                    string bad = line;
                    RunInLoop(() => { Echo(bad); Console.WriteLine("error: wait needs the number of seconds"); });
                    continue;
                }
                string echo = line;
                RunInLoop(() => Echo(echo), seconds);
                continue;
            }
            if (words[0] == "quit")
            {
                return;
            }
            string cmd = line;
            RunInLoop(() => Execute(cmd));
        }
    }

    /// <summary>
    /// Runs the action in the main loop and returns once the frame it ran in is over (what it
    /// destroyed is gone), as a frame ends between two taps, and the loop has run the seconds after it.
    /// </summary>
    static void RunInLoop(Action action, float seconds = 0f)
    {
        var done = new ManualResetEventSlim();
        float until = 0f;
        // a post made while the loop runs the posted actions runs in the next frame
        void check()
        {
            if (Time.time >= until) done.Set();
            else EngineLoop.Post(check);
        }
        EngineLoop.Post(() => { action(); until = Time.time + seconds; EngineLoop.Post(check); });
        done.Wait();
    }

    static void Echo(string line)
    {
        Console.WriteLine("> " + line);
    }

    static void Execute(string line)
    {
        if (quitting)
        {
            return;
        }
        Echo(line);
        string[] w = Split(line);
        try
        {
            switch (w[0])
            {
                case "call":
                    Call(w);
                    break;
                case "drag":
                    if (w.Length != 3) throw new HostError("usage: drag TILE SLOT");
                    Drag(w[1], w[2]);
                    break;
                case "click":
                    if (w.Length != 2) throw new HostError("usage: click OBJECTNAME");
                    Click(w[1]);
                    break;
                case "key":
                    if (w.Length != 2) throw new HostError("usage: key NAME");
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    quitting = true;
                    EngineLoop.Quit();
                    break;
                default:
                    throw new HostError("unknown command (call, drag, click, key, show, wait, quit)");
            }
        }
        catch (Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            string at = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            Console.WriteLine(e is HostError ? "error: " + e.Message : "error: " + e.GetType().Name + ": " + e.Message + " (" + at + ")");
        }
    }

    class HostError : Exception
    {
        public HostError(string message) : base(message) { }
    }

    /// <summary>
    /// Words split at blanks; "double quotes" keep blanks inside one word.
    /// </summary>
    static string[] Split(string line)
    {
        var words = new List<string>();
        var sb = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in line)
        {
            if (c == '"') { quoted = !quoted; any = true; continue; }
            if (char.IsWhiteSpace(c) && !quoted)
            {
                if (any) { words.Add(sb.ToString()); sb.Clear(); any = false; }
                continue;
            }
            sb.Append(c);
            any = true;
        }
        if (any) words.Add(sb.ToString());
        return words.ToArray();
    }

    // ---- call -------------------------------------------------------------------------------

    /// <summary>
    /// call Type.method [args] | call Type@ObjectName.method [args] | call Type.field.method [args]:
    /// the live object of that type (the one on the named object), then fields or properties, then
    /// the public method (static ones too).
    /// </summary>
    static void Call(string[] w)
    {
        if (w.Length < 2) throw new HostError("usage: call Type.method [args]");
        string[] path = w[1].Split('.');
        if (path.Length < 2) throw new HostError("usage: call Type.method [args]");
        string typeName = path[0], objectName = null;
        int at = typeName.IndexOf('@');
        if (at >= 0)
        {
            objectName = typeName.Substring(at + 1);
            typeName = typeName.Substring(0, at);
        }
        Type type = FindType(typeName);
        string[] args = w.Skip(2).ToArray();
        string methodName = path[path.Length - 1];

        object target = null;
        Type targetType = type;
        bool needInstance = path.Length > 2 || !HasStatic(type, methodName, args.Length);
        if (needInstance)
        {
            target = FindLive(type, objectName);
            for (int i = 1; i < path.Length - 1; i++)
            {
                target = GetMember(target, path[i]);
                if (target == null) throw new HostError(path[i] + " is null");
            }
            targetType = target.GetType();
        }

        var flags = BindingFlags.Public | BindingFlags.FlattenHierarchy | (target == null ? BindingFlags.Static : BindingFlags.Instance | BindingFlags.Static);
        object[] converted = null;
        MethodInfo method = null;
        foreach (MethodInfo m in targetType.GetMethods(flags).Where(m => m.Name == methodName).OrderBy(m => m.GetParameters().Any(p => p.ParameterType == typeof(string)) ? 1 : 0))
        {
            converted = Convert(m.GetParameters(), args);
            if (converted != null) { method = m; break; }
        }
        if (method == null)
        {
            throw new HostError("no public method " + targetType.Name + "." + methodName + " taking " + args.Length + " argument(s) like those");
        }
        object result = method.Invoke(method.IsStatic ? null : target, converted);
        if (result is IEnumerator routine && target is MonoBehaviour mb)
        {
            mb.StartCoroutine(routine);
        }
        else if (method.ReturnType != typeof(void))
        {
            Console.WriteLine("= " + Describe(result));
        }
    }

    static bool HasStatic(Type type, string name, int argCount)
    {
        return type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Any(m => m.Name == name && m.GetParameters().Length >= argCount);
    }

    static Type FindType(string name)
    {
        Type found = null;
        foreach (Assembly a in new[] { typeof(Engine).Assembly, typeof(GameObject).Assembly })
        {
            found = a.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);
            if (found != null) return found;
        }
        throw new HostError("no type " + name);
    }

    static object FindLive(Type type, string objectName)
    {
        if (!typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            throw new HostError(type.Name + " is not an engine object; only its static methods can be called");
        }
        if (objectName != null)
        {
            GameObject go = Resolve(objectName);
            if (go == null) throw new HostError("no active object " + objectName);
            if (type == typeof(GameObject)) return go;
            Component c = Own(go, type);
            if (c == null) throw new HostError(objectName + " has no " + type.Name);
            return c;
        }
        UnityEngine.Object live = UnityEngine.Object.FindObjectOfType(type);
        if (live == null) throw new HostError("no live " + type.Name);
        return live;
    }

    static object GetMember(object target, string name)
    {
        Type t = target.GetType();
        var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        for (Type k = t; k != null; k = k.BaseType)
        {
            FieldInfo f = k.GetField(name, flags | BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
            PropertyInfo p = k.GetProperty(name, flags | BindingFlags.DeclaredOnly);
            if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(target);
        }
        throw new HostError(t.Name + " has no member " + name);
    }

    /// <summary>
    /// Converts the typed words to the parameters; null when they do not fit. Missing trailing
    /// words take the parameters' defaults.
    /// </summary>
    static object[] Convert(ParameterInfo[] ps, string[] args)
    {
        if (args.Length > ps.Length) return null;
        var result = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            if (i >= args.Length)
            {
                if (!ps[i].HasDefaultValue) return null;
                result[i] = ps[i].DefaultValue;
                continue;
            }
            object v;
            if (!TryConvert(args[i], ps[i].ParameterType, out v)) return null;
            result[i] = v;
        }
        return result;
    }

    static bool TryConvert(string s, Type t, out object value)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        value = null;
        Type u = Nullable.GetUnderlyingType(t) ?? t;
        if (s == "null" && (!u.IsValueType || u != t)) return true;
        try
        {
            if (u == typeof(string)) { value = s; return true; }
            if (u.IsEnum)
            {
                object e;
                if (!Enum.TryParse(u, s, true, out e) || !Enum.IsDefined(u, e) && !char.IsDigit(s[0]) && s[0] != '-') return false;
                value = e;
                return true;
            }
            if (u == typeof(bool)) { bool b; if (!bool.TryParse(s, out b)) return false; value = b; return true; }
            if (u.IsPrimitive || u == typeof(decimal)) { value = System.Convert.ChangeType(s, u, inv); return true; }
            if (typeof(UnityEngine.Object).IsAssignableFrom(u))
            {
                GameObject go = Resolve(s);
                if (go == null) return false;
                value = u == typeof(GameObject) ? go : (object)Own(go, u);
                return value != null;
            }
            if (u == typeof(UnitTile))
            {
                // a unit of the player's collection by its tile id
                DeckEditorController editor = UnityEngine.Object.FindObjectOfType<DeckEditorController>();
                value = editor != null ? editor.GetTileById(s) : null;
                return value != null;
            }
            if (u == typeof(LogItem))
            {
                // a game of the saved battle log by its index, 0 the newest
                List<LogItem> games = OfflineDataController.loadBattleLog().games;
                int i;
                value = int.TryParse(s, out i) && i >= 0 && i < games.Count ? games[games.Count - 1 - i] : null;
                return value != null;
            }
            if (u == typeof(Color))
            {
                // a named color: white, clear, red...
                PropertyInfo named = typeof(Color).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                value = named != null && named.PropertyType == typeof(Color) ? named.GetValue(null) : null;
                return value != null;
            }
        }
        catch (FormatException) { return false; }
        catch (OverflowException) { return false; }
        return false;
    }

    static string Describe(object o)
    {
        if (o == null) return "null";
        if (o is string s) return s;
        if (o is IEnumerable e && !(o is UnityEngine.Object))
        {
            return "[" + string.Join(", ", e.Cast<object>().Select(Describe)) + "]";
        }
        if (o is UnityEngine.Object uo) return uo.name + " (" + o.GetType().Name + ")";
        return o.ToString();
    }

    // ---- drag -------------------------------------------------------------------------------

    /// <summary>
    /// Plays the hand tile with that game tile id to a board slot (its index 0-16, its board id
    /// "x,y,z" or its object name) through the game's own drag handlers: the drag start on the
    /// tile (Dragable.OnMouseDown -> PlayerHandHandler.TileDragStart), the tile moved onto the slot
    /// (PlayerHandHandler.TileDrag), and the hand's release (PlayerHandHandler.OnMouseUp ->
    /// Dragable.OnMouseUp -> TileDragEnd, which plays to the closest terrain slot).
    /// </summary>
    static void Drag(string tileId, string slotName)
    {
        if (UnityEngine.Object.FindObjectOfType<DeckbuiderHandler>() != null)
        {
            DragEditorTile(tileId, slotName);
            return;
        }
        var hand = UnityEngine.Object.FindObjectOfType<PlayerHandHandler>();
        var scene = UnityEngine.Object.FindObjectOfType<MatchSceneController>();
        if (hand == null || scene == null) throw new HostError("no match on screen");
        Tile tile = hand.handTiles.Find(t => t != null && t.tileId == tileId && t.Status == TileStatus.hand);
        if (tile == null)
        {
            throw new HostError("no tile " + tileId + " in the hand (hand: " + string.Join(" ", hand.handTiles.Where(t => t != null && t.Status == TileStatus.hand).Select(t => t.tileId + "=" + t.unitName)) + ")");
        }
        TerrainSlot slot = FindSlot(scene, slotName);
        if (!tile.drag.dragEnabled) throw new HostError("the hand is not enabled (not your turn?)");

        Type h = typeof(PlayerHandHandler);
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        // The hand's own drag state as OnMouseDrag leaves it when a vertical move picks a tile.
        h.GetField("mDragTile", flags).SetValue(hand, tile);
        FieldInfo state = h.GetField("mCurState", flags);
        state.SetValue(hand, Enum.Parse(state.FieldType, "drag"));
        h.GetField("mDoFireFocus", flags).SetValue(hand, false);
        h.GetField("mStartTime", flags).SetValue(hand, Time.time);

        tile.drag.OnMouseDown();
        if (!tile.drag.isDragging) throw new HostError("the tile does not start dragging (a dialog open?)");
        hand.FireOnTileDragStarted(tile.tileId);
        hand.FireOnTileFocus(tile.tileId);

        tile.transform.position = slot.transform.position;
        h.GetMethod("TileDrag", flags).Invoke(hand, new object[] { tile.drag });
        h.GetMethod("OnMouseUp", flags).Invoke(hand, null);
    }

    /// <summary>
    /// Drops a deck editor tile onto another one through Dragable's own mouse handlers, which hand
    /// it to DeckbuiderHandler (or to UpgradeHandler while training): the press, the tile where a
    /// drag leaves it over the target (lifted by its drag offset), the release. A tile dropped on
    /// itself is a tap.
    /// </summary>
    static void DragEditorTile(string tileId, string targetId)
    {
        Tile tile = EditorTile(tileId), target = EditorTile(targetId);
        tile.drag.OnMouseDown();
        if (!tile.drag.isDragging) throw new HostError("the tile does not start dragging (a dialog open?)");
        if (target != tile) tile.transform.position = target.transform.position + tile.drag.offset;
        tile.drag.OnMouseUp();
    }

    static Tile EditorTile(string tileId)
    {
        Tile tile = UnityEngine.Object.FindObjectsOfType<Tile>().FirstOrDefault(t => t.tileId == tileId && t.slot is EditorSlot);
        if (tile == null) throw new HostError("no tile " + tileId + " in the deck or the collection");
        return tile;
    }

    static TerrainSlot FindSlot(MatchSceneController scene, string name)
    {
        int index;
        TerrainSlot[] slots = scene.mBoardSlots;
        if (int.TryParse(name, out index))
        {
            if (index < 0 || index >= slots.Length) throw new HostError("slot index 0-" + (slots.Length - 1));
            return slots[index];
        }
        TerrainSlot found = slots.FirstOrDefault(s => s != null && (s.boardId == name || s.name == name));
        if (found == null) throw new HostError("no board slot " + name);
        return found;
    }

    /// <summary>
    /// The component of that type the object holds, without making one on a blank object as
    /// GetComponent does.
    /// </summary>
    static Component Own(GameObject go, Type type)
    {
        return go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
    }

    // ---- click ------------------------------------------------------------------------------

    /// <summary>
    /// Taps the active button (or toggle) on the object of that name.
    /// </summary>
    static void Click(string name)
    {
        GameObject go = Resolve(name);
        if (go == null) throw new HostError("no active object " + name);
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(go);
        }
        // the tap's release, which the game's click sounds listen for (AudioManager)
        Input.ReleaseMouseButton();
        Button b = (Button)Own(go, typeof(Button));
        if (b != null)
        {
            if (!b.interactable) throw new HostError(name + " is not interactable");
            b.onClick.Invoke();
            return;
        }
        Toggle t = (Toggle)Own(go, typeof(Toggle));
        if (t != null)
        {
            t.isOn = !t.isOn;
            return;
        }
        throw new HostError(name + " has no Button or Toggle");
    }

    // ---- show -------------------------------------------------------------------------------

    /// <summary>
    /// The texts that active text components show, grouped by their root object (each with its
    /// path under the root, which `click` takes for buttons), the tiles and board of a match, and
    /// the open dialogs.
    /// </summary>
    static void Show()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        var groups = new Dictionary<Transform, List<string>>();
        var order = new List<Transform>();
        void add(Component c, string text)
        {
            if (c == null || !c.gameObject.activeInHierarchy || string.IsNullOrEmpty(text)) return;
            for (Transform p = c.transform; p != null; p = p.parent)
            {
                // a tile's numbers are listed with the tiles; a button's label on the button
                if (Own(p.gameObject, typeof(Tile)) != null || !(c is Button) && Own(p.gameObject, typeof(Button)) != null) return;
            }
            Transform root = c.transform.root;
            if (!groups.ContainsKey(root)) { groups[root] = new List<string>(); order.Add(root); }
            groups[root].Add("  " + PathUnder(c.transform) + ": " + text.Replace("\n", " / "));
        }
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>()) add(t, t.text);
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>()) add(t, t.text);
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMeshPro>()) add(t, t.text);
        foreach (var b in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            string label = string.Join(" ", b.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)
                .Concat(b.GetComponentsInChildren<Text>().Select(t => t.text)).Where(t => !string.IsNullOrEmpty(t)));
            add(b, (b.interactable ? "[button] " : "[button, off] ") + label);
        }
        foreach (Transform root in order)
        {
            Console.WriteLine(root.name + ":");
            foreach (string l in groups[root]) Console.WriteLine(l);
        }

        var scene = UnityEngine.Object.FindObjectOfType<MatchSceneController>();
        if (scene != null)
        {
            var board = new List<string>();
            foreach (TerrainSlot s in scene.mBoardSlots)
            {
                if (s == null || string.IsNullOrEmpty(s.boardId)) continue;
                Tile t = s.GetComponentInChildren<Tile>();
                board.Add(s.hexId + "(" + s.boardId + (s.special != TerrainType.Normal ? " " + s.special : "")
                    + (s.tag != "Slot" && s.tag != "Untagged" ? " " + s.tag : "") + (t != null ? " tile " + t.tileId : "") + ")");
            }
            Console.WriteLine("board: " + string.Join(" ", board));
            foreach (Tile t in UnityEngine.Object.FindObjectsOfType<Tile>())
            {
                if (t.gameObject.isBlank || string.IsNullOrEmpty(t.tileId) && t.Status == TileStatus.opponent) continue;
                Console.WriteLine("  tile " + t.tileId + " " + t.unitName + " " + t.Status + " owner " + t.ownerId
                    + " power " + string.Join("/", new[] { t.powerN, t.powerNE, t.powerSE, t.powerS, t.powerSW, t.powerNW }.Select(p => p != null ? p.text : "-"))
                    + " in " + (t.transform.parent != null ? t.transform.parent.name : "-"));
            }
        }

        DeckEditorController deckEditor = UnityEngine.Object.FindObjectOfType<DeckEditorController>();
        DeckbuiderHandler builder = UnityEngine.Object.FindObjectOfType<DeckbuiderHandler>();
        if (deckEditor != null && builder != null)
        {
            // the tiles laid in the deck's and the (filtered) collection's slots, in slot order,
            // with the sacrifices picked for a training marked
            List<string> sacrifices = UnityEngine.Object.FindObjectOfType<UpgradeHandler>()?.sacrificeTileIds ?? new List<string>();
            string tiles(GameObject row) => string.Join(", ", row.GetComponentsInChildren<Tile>().Select(t =>
            {
                UnitTile u = deckEditor.GetTileById(t.tileId);
                return (u == null ? t.tileId : t.tileId + " " + u.name + " r" + u.rarity + " L" + u.level) + (sacrifices.Contains(t.tileId) ? " (sacrifice)" : "");
            }));
            Console.WriteLine("deck: " + tiles(builder.deck_container));
            Console.WriteLine("collection (" + deckEditor.filteredCollectionUnitCount + " of " + deckEditor.collectionUnitCount + "): " + tiles(builder.collection_container));
        }

        DialogSystem ds = DialogSystem.instance;
        if (ds != null)
        {
            var stack = (IList)typeof(DialogSystem).GetField("dialogStack", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ds);
            var open = stack.Cast<DialogBase>().Where(d => d != null).Select(d => d.name + (d.baseDetails != null ? " (" + d.baseDetails.type + ")" : "")).ToList();
            Console.WriteLine("dialogs: " + (open.Count == 0 ? "none" : string.Join(", ", open)));
        }
    }

    /// <summary>
    /// The object's path under its root; among active siblings of the same name the k-th is
    /// "Name#k", as Resolve reads it.
    /// </summary>
    static string PathUnder(Transform t)
    {
        if (t.parent == null) return t.name;
        string path = null;
        for (; t.parent != null; t = t.parent)
        {
            string n = t.name;
            var same = t.parent.Cast<Transform>().Where(c => c.name == n && c.gameObject.activeInHierarchy).ToList();
            if (same.Count > 1) n += "#" + (same.IndexOf(t) + 1);
            path = path == null ? n : n + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// The active object at a path as show prints it: the first part names any active object (the
    /// k-th of that name with "#k"), the next parts its children.
    /// </summary>
    static GameObject Resolve(string path)
    {
        string[] parts = path.Trim('/').Split('/');
        int k;
        string first = Part(parts[0], out k);
        var starts = EngineLoop.LiveObjects().Where(g => g.activeInHierarchy && g.name == first).ToList();
        if (k > 0) starts = starts.Skip(k - 1).Take(1).ToList();
        foreach (GameObject start in starts)
        {
            Transform t = start.transform;
            for (int i = 1; i < parts.Length && t != null; i++)
            {
                string n = Part(parts[i], out k);
                var same = t.Cast<Transform>().Where(c => c.name == n && c.gameObject.activeInHierarchy).ToList();
                t = same.Count >= Math.Max(k, 1) ? same[Math.Max(k, 1) - 1] : null;
            }
            if (t != null) return t.gameObject;
        }
        return null;
    }

    static string Part(string part, out int k)
    {
        int hash = part.LastIndexOf('#');
        k = 0;
        if (hash > 0 && int.TryParse(part.Substring(hash + 1), out k)) return part.Substring(0, hash);
        k = 0;
        return part;
    }
}
