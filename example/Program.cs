// The start: does the Unity editor's part for a user, and no more. Starts the editor stand-in on a Unity project folder
// (argument, else UNITY_PROJECT_PATH, else example/Project) with CyriMex loaded, then runs the commands read from
// standard input, one a line (see Help), printing what a person would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using VCI;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// The Help text also supplies usage messages. Arg splits it on " | " and keeps the entries
    /// that begin with the command name and a space, so a bare "mesh" reports both mesh forms. A
    /// command with its own usage line should therefore keep the "name " prefix here.
    /// </summary>
    const string Help = "menu <path> | close <window title> | show | click <name> | type <name> <text> | toggle <name> on|off | enum <name> <member> | clear <name>"
        + " | pick <name> <object> | clipboard [text] | create <name> [parent] | mesh <object> <n,n,...> [mesh] | mesh <object> <mesh>"
        + " | shader <name> <tex,...|-> [prop:type,...] | texture <name> WxH | material <name> <shader> [prop=WxH|prop=@texture ...]"
        + " | renderer <object> mesh|skinned <material|-,...> [--mesh <mesh>] | collider <object> box|sphere | vci <object> <title> <version>"
        + " | script <object> text|asset <content> | descriptor <object> prop|environment | inspect <object> | select <object>|none | wait [seconds] | quit";
    /// <summary>
    /// This is the longest wait for async editor work: once after startup, after each command whose
    /// Run returns true, and for a bare "wait".
    /// </summary>
    static readonly TimeSpan AsyncWait = TimeSpan.FromSeconds(5);

    // What the user made, found by name (the newest wins): game objects, meshes, shaders, textures, materials.
    static readonly List<Object> made = new List<Object>();

    /// <summary>
    /// Main returns 2 when the chosen folder has no Assets folder. It returns 0 after "quit" or at
    /// the end of standard input.
    /// </summary>
    static int Main(string[] args)
    {
        // Passing false writes no byte-order mark, so piped output starts with the first printed
        // character.
        Console.OutputEncoding = new UTF8Encoding(false);
        var env = Environment.GetEnvironmentVariable("UNITY_PROJECT_PATH");
        var project = Path.GetFullPath(args.Length > 0 ? args[0] : !string.IsNullOrEmpty(env) ? env : Path.Combine(SourceFolder(), "Project"));
        if (!Directory.Exists(Path.Combine(project, "Assets")))
        {
            Console.Error.WriteLine($"No Unity project (an Assets folder) at {project}");
            return 2;
        }
        Console.WriteLine($"Unity project: {project}\ncommands: {Help}");
        EditorHost.Start(project, typeof(CyriMex.Runtime.Modules.TSO.AuthenticationFailureException).Assembly, typeof(VCIObject).Assembly);
        // Editor startup work gets up to AsyncWait to settle before the first command is read. The
        // result is not checked here.
        EditorHost.WaitIdle(AsyncWait);
        string line;
        // ReadLine gives null at the end of input, which ends the loop just as "quit" does.
        // Trimming lets the word split and the '#' test ignore leading spaces.
        while ((line = Console.ReadLine()?.Trim()) != null)
        {
            if (line.Length == 0) continue;
            // Each input line is echoed, so the output reads as a transcript. Comment lines appear
            // unchanged, and commands get a "> " prefix.
            Console.WriteLine(line.StartsWith('#') ? line : "> " + line);
            // The trimmed line is non-empty here, so the split always yields at least one word and
            // w[0] is safe to read.
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w[0] == "quit") break;
            // A line whose first word starts with '#' is a comment: it is echoed above but never
            // run.
            if (w[0].StartsWith('#')) continue;
            try
            {
                // A wait command waits up to the given seconds, parsed with double.Parse, or
                // AsyncWait when no number is given. Any other command runs through Run inside
                // EditorHost.Invoke, and the program waits afterwards only when Run returns true.
                // For example, "wait 2" prints "idle" or "still busy". A typo such as "wait x" is
                // reported as a FormatException error, and the loop goes on.
                if (w[0] == "wait") Console.WriteLine(EditorHost.WaitIdle(w.Length > 1 ? TimeSpan.FromSeconds(double.Parse(w[1])) : AsyncWait) ? "idle" : "still busy");
                else if (EditorHost.Invoke(() => Run(w, line)) && !EditorHost.WaitIdle(AsyncWait)) Console.WriteLine($"(still busy after {AsyncWait.TotalSeconds} s)");
            }
            catch (Exception e)
            {
                // Errors raised inside an invoked delegate arrive wrapped in
                // TargetInvocationException. Unwrapping shows the command's own error instead.
                if (e is TargetInvocationException { InnerException: not null }) e = e.InnerException;
                // ArgumentException and FormatException are treated as usage mistakes and print
                // only their message. Any other exception also shows its type name.
                Console.WriteLine(e is ArgumentException || e is FormatException ? "error: " + e.Message : $"error: {e.GetType().Name}: {e.Message}");
            }
        }
        // The editor host is stopped after "quit" and at the end of input alike.
        EditorHost.Stop();
        return 0;
    }

    /// <summary>
    /// CallerFilePath fills in this source file's path at compile time. The default project is
    /// therefore the Project folder next to Program.cs, whatever the current directory is.
    /// </summary>
    static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

    // Runs one command on the editor main thread; true when it may have started async work worth waiting for.
    static bool Run(string[] w, string line)
    {
        // Arg throws instead of returning null, so a short command stops before it changes
        // anything that needs that word. Calling Arg(i) first also guards the later plain reads of
        // w[i].
        string Arg(int i) => i < w.Length ? w[i] : throw new ArgumentException("missing argument; usage: " + string.Join(" | ", Help.Split(" | ").Where(c => c.StartsWith(w[0] + " "))));
        switch (w[0])
        {
            case "menu":
                // The whole rest of the line is the menu path, so paths with spaces work. The
                // command returns true because a menu item may open windows or start async work.
                Console.WriteLine(EditorApplication.ExecuteMenuItem(Rest(line, 1)) ? "ran " + Rest(line, 1) : $"no menu item {Rest(line, 1)} (false)");
                return true;
            case "show": Show(); return false;
            case "close":
                // Windows are matched by exact title text, taken from the rest of the line so that
                // titles may contain spaces.
                var window = EditorWindow.openWindows.FirstOrDefault(x => x.titleContent.text == Rest(line, 1)) ?? throw new ArgumentException("no open window " + Rest(line, 1));
                window.Close();
                Console.WriteLine("closed " + Rest(line, 1));
                return false;
            case "click":
                var button = Element<Button>(Arg(1));
                // Element prints its own message when nothing is found and returns null. A false
                // result from Click is reported as disabled. Only a found button makes Main wait.
                if (button != null) Console.WriteLine(button.Click() ? "clicked " + w[1] : w[1] + " is disabled");
                return button != null;
            // The text is everything after the element name, with inner spaces kept as typed.
            case "type": return Set<TextField>(Arg(1), f => f.value = Rest(line, 2));
            // Arg(2) is read before the on/off test, so a missing word gives the missing-argument
            // usage rather than this one.
            case "toggle": return Arg(2) is "on" or "off" ? Set<Toggle>(w[1], f => f.value = w[2] == "on") : Bad("toggle <name> on|off");
            case "enum":
                return Set<EnumField>(Arg(1), f =>
                {
                    // An EnumField whose value is null has no enum type to parse against.
                    var type = f.value?.GetType() ?? throw new InvalidOperationException(w[1] + " has no enum type");
                    // Enum.TryParse ignores case here and also accepts numeric text. "ON" matches
                    // a member named On, and "1" is taken as that underlying value.
                    f.value = Enum.TryParse(type, Arg(2), true, out var v) ? (Enum)v : throw new ArgumentException($"{type.Name} is {string.Join("|", Enum.GetNames(type))}");
                });
            case "clear": return Set<ObjectField>(Arg(1), f => f.value = null);
            // Fitting resolves the name against the field's objectType, so the same name can pick
            // a game object, one of its components, or an asset.
            case "pick": return Set<ObjectField>(Arg(1), f => f.value = Fitting(Arg(2), f.objectType));
            case "clipboard":
                // Only when text follows is the clipboard replaced; a bare "clipboard" just prints
                // the current contents.
                if (w.Length > 1) GUIUtility.systemCopyBuffer = Rest(line, 1);
                Console.WriteLine("clipboard: " + Quote(GUIUtility.systemCopyBuffer));
                return false;
            case "create":
                var go = new GameObject(Arg(1));
                // The object is added to made so later commands can find it by name. Duplicate
                // names are allowed, and lookups take the newest.
                made.Add(go);
                // The object is already created and listed before the parent lookup, so an unknown
                // parent name throws and leaves it without a parent.
                if (w.Length > 2) go.transform.SetParent(Need<GameObject>(w[2]).transform);
                Console.WriteLine($"created {w[1]}" + (w.Length > 2 ? " under " + w[2] : ""));
                return false;
            case "mesh": MeshCommand(Need<GameObject>(Arg(1)), Arg(2), w.Length > 3 ? w[3] : null); return false;
            case "shader": ShaderCommand(Arg(1), Arg(2), w.Length > 3 ? w[3] : "-"); return false;
            case "texture": made.Add(NewTexture(Arg(1), Arg(2))); Console.WriteLine($"texture {w[1]} {w[2]}"); return false;
            case "material": MaterialCommand(Arg(1), Arg(2), w.Skip(3).ToArray()); return false;
            case "renderer":
                var holder = Need<GameObject>(Arg(1));
                // Arg(2) is checked before w[2] is compared. An existing renderer of that kind is
                // reused, so repeating the command only replaces its materials.
                Renderer renderer = Arg(2) == "skinned" ? GetOrAdd<SkinnedMeshRenderer>(holder) : w[2] == "mesh" ? GetOrAdd<MeshRenderer>(holder) : null;
                if (renderer == null) return Bad("renderer <object> mesh|skinned <material|-,...> [--mesh <mesh>]");
                // The list becomes one material slot per entry, and "-" leaves that slot empty.
                // For example, "Red,-,Blue" gives three slots with the middle one null.
                renderer.sharedMaterials = Arg(3).Split(',').Select(m => m == "-" ? null : Need<Material>(m)).ToArray();
                // The --mesh option is honoured only for skinned renderers. A MeshRenderer gets
                // its mesh through the mesh command's MeshFilter.
                if (renderer is SkinnedMeshRenderer skinned && w.Length > 5 && w[4] == "--mesh") skinned.sharedMesh = Need<Mesh>(w[5]);
                Console.WriteLine($"{w[1]}: {Describe(renderer)}");
                return false;
            case "collider":
                // Each call adds a new collider rather than reusing one. An unknown shape adds
                // nothing and reports the usage.
                var collider = Arg(2) == "box" ? Need<GameObject>(w[1]).AddComponent<BoxCollider>()
                    : w[2] == "sphere" ? Need<GameObject>(w[1]).AddComponent<SphereCollider>() : (Collider)null;
                if (collider == null) return Bad("collider <object> box|sphere");
                Console.WriteLine($"{w[1]}: {collider.GetType().Name}");
                return false;
            case "vci":
                var vci = GetOrAdd<VCIObject>(Need<GameObject>(Arg(1)));
                Arg(3); // a title may have spaces; the version is the last word
                // Every word between the object name and the last word forms the title. "vci Box
                // My Item 1.0" sets the title "My Item" and the version "1.0".
                vci.Meta.title = string.Join(" ", w[2..^1]);
                vci.Meta.version = w[^1];
                Console.WriteLine($"{w[1]}: VCIObject \"{vci.Meta.title}\" {vci.Meta.version}");
                return false;
            // A typed backslash-n becomes a real newline, so a script of several lines fits on one
            // input line.
            case "script": ScriptCommand(Need<GameObject>(Arg(1)), Arg(2), Rest(line, 3).Replace("\\n", "\n")); return false;
            case "descriptor": DescriptorCommand(Need<GameObject>(Arg(1)), Arg(2)); return false;
            case "inspect": Inspect(Need<GameObject>(Arg(1))); return false;
            case "select":
                // The word "none" clears the selection. Any other name must be a game object made
                // earlier.
                Selection.activeGameObject = Arg(1) == "none" ? null : Need<GameObject>(w[1]);
                Console.WriteLine(Selection.activeGameObject == null ? "selected nothing" : $"selected {w[1]}: {Selection.inspectors.Count} inspector(s)");
                // This returns true so that inspectors opened by the selection can finish building
                // before the next command.
                return true;
            case "help": Console.WriteLine("commands: " + Help); return false;
            default: Console.WriteLine($"unknown command {w[0]}; type help"); return false;
        }
    }

    /// <summary>
    /// Bad is typed bool only so it can sit in return expressions and ternaries; it never returns.
    /// </summary>
    static bool Bad(string usage) => throw new ArgumentException("usage: " + usage);

    // The text after the first n words, as typed.
    static string Rest(string line, int n) => Regex.Replace(line, $@"^(\S+(\s+|$)){{{n}}}", "");

    /// <summary>
    /// Newlines are shown as \n so each printed value stays on one line. A null string prints as
    /// null, without quotes.
    /// </summary>
    static string Quote(string text) => text == null ? "null" : "\"" + text.Replace("\n", "\\n") + "\"";

    // ---- windows and inspectors ----

    static IEnumerable<(string title, VisualElement root)> Views() =>
        EditorWindow.openWindows.ToArray().Select(v => ($"window \"{v.titleContent?.text}\" ({v.GetType().Name})", v.rootVisualElement))
            .Concat(Selection.inspectors.ToArray().Select(i => ($"inspector {i.editor.GetType().Name} of {Describe(i.editor.target)}", i.root)));

    /// <summary>
    /// This reads only the element's inline style, so an element hidden by a style sheet still
    /// counts as visible.
    /// </summary>
    static bool Visible(VisualElement e) => e.style.display.value != DisplayStyle.None;

    /// <summary>
    /// The walk is depth-first and parent before children. A hidden element hides its whole
    /// subtree, and a null root yields nothing.
    /// </summary>
    static IEnumerable<VisualElement> Walk(VisualElement e)
    {
        if (e == null || !Visible(e)) yield break;
        yield return e;
        foreach (var child in e.Children())
            foreach (var found in Walk(child)) yield return found;
    }

    // The first visible element of that type and name (or the T a PropertyField of that name shows) across windows, then inspectors.
    static T Element<T>(string name) where T : VisualElement
    {
        // Windows are searched before inspectors, in Views order. A PropertyField with the name
        // stands for the first T inside it, which lets a command reach the field it generates.
        var found = Views().SelectMany(v => Walk(v.root)).Where(e => e.name == name)
            .Select(e => e as T ?? (e is PropertyField ? Walk(e).OfType<T>().FirstOrDefault() : null)).FirstOrDefault(e => e != null);
        // A missing element is printed rather than thrown, so the command ends quietly and returns
        // false.
        if (found == null) Console.WriteLine($"no visible {typeof(T).Name} named {name}");
        return found;
    }

    /// <summary>
    /// Set returns true only after the value is written, which makes Main wait for work the change
    /// may trigger. A disabled field is left unchanged.
    /// </summary>
    static bool Set<T>(string name, Action<T> set) where T : VisualElement
    {
        var field = Element<T>(name);
        if (field == null) return false;
        if (!field.enabledInHierarchy) { Console.WriteLine(name + " is disabled"); return false; }
        set(field);
        // The value is read back through Text, so the output shows what the field now holds.
        Console.WriteLine($"{name} {Text(field)}");
        return true;
    }

    static void Show()
    {
        foreach (var (title, root) in Views())
        {
            Console.WriteLine(title + (root == null ? ": no GUI" : ""));
            // The root itself is not printed; its children start at depth 1, indented two spaces.
            if (root != null && Visible(root)) foreach (var child in root.Children()) Print(child, 1);
        }
        // Views() is enumerated a second time only to detect that nothing at all is open.
        if (!Views().Any()) Console.WriteLine("(no window or inspector is open)");
    }

    // Visible elements, indented by depth; an unnamed element without text is left out, its children are not.
    static void Print(VisualElement e, int depth)
    {
        if (!Visible(e)) return;
        var text = Text(e);
        // An element is shown when it has a name or some text. A skipped element passes its own
        // depth to its children, so they line up under the nearest shown ancestor.
        var shown = !string.IsNullOrEmpty(e.name) || text != null;
        if (shown)
            Console.WriteLine(new string(' ', 2 * depth) + e.GetType().Name + (string.IsNullOrEmpty(e.name) ? "" : "#" + e.name)
                + (text == null ? "" : " " + text) + (e.enabledInHierarchy ? "" : " (disabled)"));
        // These fields already print their label and value through Text, so walking into them
        // would repeat the label.
        if (e is Toggle or TextField or EnumField or ObjectField) return; // their children are their labels
        foreach (var child in e.Children()) Print(child, shown ? depth + 1 : depth);
    }

    // The element's text or value as a person sees it; null when it has none.
    static string Text(VisualElement e)
    {
        // An empty label adds nothing. A Toggle labelled Enabled that is on prints "Enabled" = on,
        // with the label in quotes.
        string Label(string label) => string.IsNullOrEmpty(label) ? "" : Quote(label) + " ";
        // Buttons and labels reach the TextElement case, and empty text there gives null. Print
        // then leaves them out unless they have a name.
        return e switch
        {
            Toggle t => Label(t.label) + "= " + (t.value ? "on" : "off") + (string.IsNullOrEmpty(t.text) ? "" : " " + Quote(t.text)),
            TextField t => Label(t.label) + "= " + Quote(t.value),
            EnumField f => Label(f.label) + "= " + (f.value?.ToString() ?? "(no type)"),
            ObjectField f => Label(f.label) + "= " + (f.value == null ? $"None ({f.objectType?.Name})" : Describe(f.value)),
            Image i => "= " + (i.image == null ? "no image" : $"{i.image.name} {i.image.width}x{i.image.height}"),
            TextElement t => string.IsNullOrEmpty(t.text) ? null : Quote(t.text),
            _ => null,
        };
    }

    // ---- objects ----

    static T Find<T>(string name) where T : Object => made.OfType<T>().LastOrDefault(o => o != null && o.name == name);

    /// <summary>
    /// Need is the throwing form of Find. Commands use it so an unknown name becomes a usage error
    /// naming the expected type.
    /// </summary>
    static T Need<T>(string name) where T : Object => Find<T>(name) ?? throw new ArgumentException($"no {typeof(T).Name} named {name}");

    static T GetOrAdd<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

    // For an object field: the named game object, else its component of the field's type, else a named asset of that type.
    static Object Fitting(string name, Type type)
    {
        // The lookup runs in a fixed order. First comes a made game object, if the field accepts
        // GameObject itself. Next is that object's component of the field's type. Last is any made
        // object with the name and type, newest first.
        var go = Find<GameObject>(name);
        if (go != null && type.IsInstanceOfType(go)) return go;
        return (go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null)
            ?? made.LastOrDefault(o => o != null && o.name == name && type.IsInstanceOfType(o)) ?? throw new ArgumentException($"no {name} fitting {type.Name}");
    }

    static Texture2D NewTexture(string name, string size)
    {
        var wh = size.Split('x');
        // Only a lowercase x separates the numbers. "64x32" gives width 64 and height 32, while
        // "64X32" is rejected.
        if (wh.Length != 2 || !int.TryParse(wh[0], out var width) || !int.TryParse(wh[1], out var height)) throw new ArgumentException(size + " is not a size WxH");
        return new Texture2D(width, height) { name = name };
    }

    static void MeshCommand(GameObject go, string countsOrMesh, string meshName)
    {
        // A piece that is not an integer becomes -1. Any negative entry, including one typed as a
        // negative number, makes the whole word a mesh name: "Cube" looks up a mesh, "3,6" builds
        // one.
        var counts = countsOrMesh.Split(',').Select(c => int.TryParse(c, out var n) ? n : -1).ToArray();
        // A new mesh gets one sub-mesh per count and takes the game object's name when no mesh
        // name was given.
        var mesh = counts.Any(n => n < 0) ? Need<Mesh>(countsOrMesh) : new Mesh { name = meshName ?? go.name, subMeshCount = counts.Length };
        // A mesh taken from made is only assigned, never changed. A newly built one is filled and
        // then listed.
        if (!made.Contains(mesh))
        {
            for (var i = 0; i < counts.Length; i++)
                mesh.SetIndices(new int[counts[i]], counts[i] % 3 == 0 ? MeshTopology.Triangles : counts[i] % 4 == 0 ? MeshTopology.Quads : counts[i] % 2 == 0 ? MeshTopology.Lines : MeshTopology.Points, i);
            made.Add(mesh);
        }
        // An existing MeshFilter is reused, so a second mesh command swaps the mesh on the same
        // filter.
        GetOrAdd<MeshFilter>(go).sharedMesh = mesh;
        Console.WriteLine($"{go.name}: MeshFilter {Describe(mesh)}");
    }

    // Made from ShaderLab source, as the editor imports a .shader file.
    static void ShaderCommand(string name, string textures, string others)
    {
        // The doubled braces are literal ShaderLab braces. The source starts as: Shader "name" {
        // Properties {
        var source = new StringBuilder($"Shader \"{name}\" {{ Properties {{");
        // Each texture name becomes a 2D property defaulting to white. The entries "-" and "" are
        // skipped, so "-" means no textures.
        foreach (var p in textures.Split(',').Where(p => p is not ("-" or ""))) source.Append($" {p} (\"{p}\", 2D) = \"white\" {{}}");
        foreach (var p in others.Split(',').Where(p => p is not ("-" or "")).Select(p => p.Split(':')))
            source.Append($" {p[0]} (\"{p[0]}\", {(p.Length < 2 ? "Float" : p[1].ToLowerInvariant() == "range" ? "Range(0,1)" : p[1])}) = 0");
        // The source gets an empty SubShader and Pass, which closes the braces left open above.
        var shader = ShaderUtil.CreateShaderAsset(source + " } SubShader { Pass { } } }");
        made.Add(shader);
        // The property list comes from the compiled shader, not from the command words, so it
        // shows what ShaderLab actually accepted.
        Console.WriteLine($"shader {name}: " + string.Join(", ", Enumerable.Range(0, shader.GetPropertyCount())
            .Select(i => $"{shader.GetPropertyName(i)}:{shader.GetPropertyType(i)}")));
    }

    static void MaterialCommand(string name, string shaderName, string[] textures)
    {
        // Shaders made with the shader command win over project or built-in shaders of the same
        // name found by Shader.Find.
        var material = new Material(Find<Shader>(shaderName) ?? Shader.Find(shaderName) ?? throw new ArgumentException("no Shader named " + shaderName)) { name = name };
        foreach (var t in textures.Select(t => t.Split('=')))
        {
            // Each extra word must hold exactly one '='.
            if (t.Length != 2) throw new ArgumentException("usage: material <name> <shader> [prop=WxH|prop=@texture ...]");
            // "@Name" reuses a made texture. A size makes a new texture named after the material
            // and property, so material Red with _MainTex=4x4 creates a texture called
            // Red_MainTex.
            var texture = t[1].StartsWith('@') ? Need<Texture2D>(t[1].Substring(1)) : NewTexture(name + t[0], t[1]);
            // A reused texture is already in made, so it is not listed twice.
            if (!made.Contains(texture)) made.Add(texture);
            material.SetTexture(t[0], texture);
        }
        made.Add(material);
        Console.WriteLine($"material {name} ({shaderName}) {string.Join(" ", textures)}");
    }

    static void ScriptCommand(GameObject go, string kind, string content)
    {
        var vci = go.GetComponent<VCIObject>() ?? throw new ArgumentException($"{go.name} has no VCIObject (use vci first)");
        // Names come from the count before adding: the first script is main, then script1, then
        // script2.
        var script = new VCIScript { name = vci.Scripts.Count == 0 ? "main" : "script" + vci.Scripts.Count };
        if (kind == "text") script.source = content;
        else if (kind == "asset") script.textAsset = new TextAsset(content) { name = script.name };
        else Bad("script <object> text|asset <content>");
        vci.Scripts.Add(script);
        // The character count is taken after \n sequences were turned into newlines.
        Console.WriteLine($"{go.name}: script {script.name} ({kind}, {content.Length} chars)");
    }

    // TsoItemDescriptor is internal to CyriMex: added by type, its item type set through its [SerializeField] field.
    static void DescriptorCommand(GameObject go, string itemType)
    {
        // The assembly-qualified name lets Type.GetType load the internal type from the CyriMex
        // assembly, since it cannot be named in code here.
        const string name = "CyriMex.Runtime.Components.TsoItemDescriptor, CyriMex";
        var type = Type.GetType(name) ?? throw new InvalidOperationException($"type {name} not found");
        // An existing descriptor is reused, so repeating the command only changes its item type.
        var descriptor = go.GetComponent(type) ?? go.AddComponent(type);
        // The first field whose type is named VciItemType and that is either public or marked
        // SerializeField is used. First throws InvalidOperationException when there is none.
        var field = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .First(f => f.FieldType.Name == "VciItemType" && (f.IsPublic || f.IsDefined(typeof(SerializeField))));
        // Parsing ignores case. A bad item type throws after the component was already added, so
        // the component stays with its previous value.
        field.SetValue(descriptor, Enum.TryParse(field.FieldType, itemType, true, out var value) ? value
            : throw new ArgumentException("item type is " + string.Join("|", Enum.GetNames(field.FieldType))));
        Console.WriteLine($"{go.name}: {type.Name} ({value}); components: {string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name))}");
    }

    static void Inspect(GameObject go)
    {
        // Enumerating a Transform yields only its direct children, so grandchildren are not
        // listed.
        var children = go.transform.Cast<Transform>().Select(t => t.name).ToArray();
        Console.WriteLine(go.name + (go.transform.parent == null ? "" : " under " + go.transform.parent.name) + (children.Length == 0 ? "" : ", children: " + string.Join(", ", children)));
        foreach (var c in go.GetComponents<Component>().Where(c => c is not Transform))
            Console.WriteLine("  " + (c is MeshFilter or Renderer ? Describe(c) : (c.GetType().Name + " " + JsonUtility.ToJson(c)).Replace(" {}", "")));
    }

    // One line for an object: meshes with their sub-mesh index counts, renderers with their materials.
    static string Describe(Object o) => o switch
    {
        null => "nothing",
        Mesh m => $"mesh {m.name} [{string.Join(",", Enumerable.Range(0, m.subMeshCount).Select(i => m.GetIndexCount(i)))}]",
        MeshFilter f => "MeshFilter " + (f.sharedMesh == null ? "no mesh" : Describe(f.sharedMesh)),
        Renderer r => $"{r.GetType().Name} [{string.Join(",", r.sharedMaterials.Select(m => m == null ? "-" : m.name))}]"
            + (r is SkinnedMeshRenderer { sharedMesh: not null } s ? " " + Describe(s.sharedMesh) : ""),
        _ => $"{o.name} ({o.GetType().Name})",
    };
}
