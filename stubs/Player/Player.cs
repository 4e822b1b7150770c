// Stand-in for the Unity player: does the first scene's part and no more. It builds the scene's objects (the canvas
// object with Canvas, CanvasScaler, GraphicRaycaster and MyCanvasScaler, an EventSystem, the splash with
// UIControllerPreloader and its serialized fields; BrazeController once the UIController is up, as the scene's objects
// after the bootstrapper), writes config.ini with the stand-ins' loopback URLs, runs frames, and carries out the typed
// commands: screen, click, type, key, file, page, ble (the Bluetooth stand-in), ant (the ANT+ stand-in), wait, quit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Sydenor.UI;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Sydenor.Player
{
    public sealed class Player
    {
        public const float FrameTime = 1f / 30f;

        readonly Stopwatch clock = Stopwatch.StartNew();
        double lastFrame;

        public GameObject Canvas { get; private set; }

        // Builds the scene; serverUrl is where the API server stand-in listens.
        public void Start(string dataRoot, string serverUrl)
        {
            Application.HostDataRoot = dataRoot;
            authorizeUrl = serverUrl.TrimEnd('/') + "/oauth2/authorize";
            WriteConfig(serverUrl);
            PlayerLoop.Initialize();
            Sydenor.Devices.BlePlugin.Register(); // the OSXBLEPlugin stand-in's handlers
            Sydenor.Devices.AntStick.Register(); // the ANT_DLL stand-in's handler

            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();

            Canvas = new GameObject("Canvas", typeof(RectTransform));
            Canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            Canvas.AddComponent<MyCanvasScaler>();
            Canvas.AddComponent<GraphicRaycaster>();

            var splash = new GameObject("Preloader", typeof(RectTransform));
            splash.SetActive(false);
            splash.transform.SetParent(Canvas.transform, false);
            var preloader = splash.AddComponent<UIControllerPreloader>();
            Set(preloader, "gameObjectToPlaceUIController", Canvas);
            Set(preloader, "background", Child<Image>(splash, "Background"));
            Set(preloader, "logo", Child<Image>(splash, "Logo"));
            Set(preloader, "text", Child<Text>(splash, "Text"));
            Set(preloader, "fadeDuration", 0.3f);
            Set(preloader, "delay", 0.2f);
            Set(preloader, "minimumLogoDelay", 0.5f);
            splash.SetActive(true);
        }

        // The override file that AppConfig reads after the build's settings: every URL points at this machine, the NTP
        // server at the time server stand-in, which listens on UDP 127.0.0.1 at the API server's port. Other settings
        // already in the file (e.g. ShowDebugBar = true) are kept.
        static void WriteConfig(string serverUrl)
        {
            string file = Path.Combine(Application.persistentDataPath, "config.ini");
            string server = serverUrl.TrimEnd('/');
            var lines = new List<string>
            {
                "; written by the player stand-in: the API server stand-in on this machine",
                $"ApiUrl = {server}/",
                $"ApiGatewayUrl = {server}/gateway",
                $"CdnUrl = {server}/cdn",
                $"GaUrl = {server}/ga",
                $"MyWeb = {server}/web",
                $"FeatureFlagUrl = {server}/feature-flag",
                $"TranslationDataUrl = {server}/ar-translations",
                $"UpdaterUrl = {server}/update/ar_mac_update.txt",
                $"NtpServer = 127.0.0.1:{new Uri(serverUrl).Port}",
            };
            string Key(string line) => line.Split('=')[0].Trim();
            if (File.Exists(file))
                lines.AddRange(File.ReadAllLines(file).Where(l => l.Contains('=') && !l.TrimStart().StartsWith(";") && lines.All(w => Key(w) != Key(l))));
            File.WriteAllText(file, string.Join("\n", lines) + "\n");
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        // Runs frames for the given time, at the player's frame rate and in real time.
        public void Run(float seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            do
            {
                Frame();
                double wait = lastFrame + FrameTime - clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            while (clock.Elapsed.TotalSeconds < end && !PlayerLoop.IsQuitting);
        }

        void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float dt = lastFrame == 0 ? FrameTime : (float)Math.Min(now - lastFrame, 0.25);
            lastFrame = now;
            PlayerLoop.RunFrame(dt);
            Input.EndFrame();
            Browse();
            if (braze == null && UnityEngine.Object.FindObjectOfType<UIController>() != null)
                braze = new GameObject("Braze").AddComponent<Sydenor.UI.WebBrowser.BrazeController>();
        }

        Sydenor.UI.WebBrowser.BrazeController braze;

        string authorizeUrl;
        int urlsSeen;

        // The browser's part: a URL that the app asked to open on the API server stand-in's oauth2/authorize is fetched
        // in the background, following its redirect (to the app's local listener) as a browser would.
        void Browse()
        {
            for (; urlsSeen < Application.OpenedUrls.Count; urlsSeen++)
            {
                string url = Application.OpenedUrls[urlsSeen];
                if (!url.StartsWith(authorizeUrl, StringComparison.OrdinalIgnoreCase)) continue;
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        using var http = new System.Net.Http.HttpClient();
                        using var response = await http.GetAsync(url);
                        Console.Error.WriteLine($"[Browser] {response.RequestMessage.RequestUri} -> {(int)response.StatusCode}");
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"[Browser] {url} failed: {e.Message}");
                    }
                });
            }
        }

        // Carries out one typed command and returns what it prints.
        public string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "screen":
                    return Screen();
                case "wait":
                    Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                    return "";
                case "click":
                    return Settle(Click(arg));
                case "type":
                    return Settle(Type(arg));
                case "key":
                    if (!Enum.TryParse(arg, true, out KeyCode key)) return $"no key {arg}\n";
                    Input.PressKey(key);
                    return Settle("");
                case "page":
                    return Settle(Page(arg));
                case "file":
                    SimpleFileBrowser.FileBrowser.HostSelection = arg.Length == 0 ? null : arg; // the file the user picks in the next file dialog
                    return "";
                case "ble":
                    return Settle(Sydenor.Devices.BlePlugin.Command(arg));
                case "ant":
                    return Settle(Sydenor.Devices.AntStick.Command(arg));
                case "quit":
                    Quit();
                    return "";
                default:
                    return $"unknown command: {parts[0]} (screen, click, type, key, file, page, ble, ant, wait, quit)\n";
            }
        }

        string Settle(string output)
        {
            Run(0.3f);
            return output;
        }

        public void Quit()
        {
            Application.Quit();
            Frame();
        }

        static IEnumerable<GameObject> Active()
        {
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                foreach (var go in Walk(root))
                    yield return go;
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (!go.activeInHierarchy) yield break;
            // an object put away off the screen (as a recycled list item at UIRect.InactivePosition) is not seen, unless a
            // layout group places it (the stand-in's layout groups are plain data)
            if (go.transform is RectTransform rt && (Math.Abs(rt.anchoredPosition.x) > 1e9f || Math.Abs(rt.anchoredPosition.y) > 1e9f)
                && go.transform.parent?.GetComponent<LayoutGroup>() == null) yield break;
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in Walk(child.gameObject))
                    yield return g;
        }

        static string PathOf(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        // The active objects with their paths and marks: the second and later objects of one path are marked #2, #3.
        static List<(GameObject Go, string Path, string Mark)> ActivePaths()
        {
            var seen = new Dictionary<string, int>();
            return Active().Select(go =>
            {
                string path = PathOf(go);
                int n = seen[path] = seen.GetValueOrDefault(path) + 1;
                return (go, path, n > 1 ? "#" + n : "");
            }).ToList();
        }

        // Each active object that shows a text or takes input, with its path and state.
        public string Screen()
        {
            var sb = new StringBuilder();
            foreach (var (go, path, mark) in ActivePaths())
            {
                var states = new List<string>();
                var input = go.GetComponent<InputField>();
                if (input != null)
                    states.Add($"InputField \"{input.text}\"" + (input.placeholder is Text p && p.text.Length > 0 ? $" placeholder \"{p.text}\"" : "") + (input.interactable ? "" : " (disabled)"));
                var button = go.GetComponent<Button>();
                if (button != null) states.Add("Button" + (button.interactable ? "" : " (disabled)"));
                var toggle = go.GetComponent<Toggle>();
                if (toggle != null) states.Add($"Toggle {(toggle.isOn ? "on" : "off")}");
                if (go.GetComponent<PeldaRia.UI.ToggleBar.UIToggleBarItem>() is { Selected: true }) states.Add("on"); // a toggle bar's highlighted item
                var text = go.GetComponent<Text>();
                if (text != null && !string.IsNullOrEmpty(text.text) && !IsInputPart(go)) states.Add($"Text \"{text.text}\"");
                var image = go.GetComponent<Image>();
                if (image != null && !string.IsNullOrEmpty(image.sprite?.name)) states.Add($"Image \"{image.sprite.name}\"");
                if (states.Count > 0 && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == go) states.Add("selected");
                if (states.Count > 0) sb.Append(path).Append(": ").Append(string.Join(", ", states)).AppendLine(mark.Length > 0 ? " " + mark : "");
            }
            return sb.ToString();
        }

        static bool IsInputPart(GameObject go)
        {
            var field = go.GetComponentInParent<InputField>();
            return field != null && (field.textComponent?.gameObject == go || field.placeholder?.gameObject == go);
        }

        static string Label(GameObject go) => string.Join(" ", go.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));

        // By its name, the end of its path (e.g. UIView/UIColorPickerItem, an item of an open palette) with the mark that
        // screen shows (UIView/UIColorPickerItem#2: the second object of that path; without a mark, the first) or the text it shows.
        static bool Matches((GameObject Go, string Path, string Mark) a, string what) =>
            string.Equals(a.Go.name, what, StringComparison.OrdinalIgnoreCase)
            || (what.Contains('/') || what.Contains('#')) && ("/" + a.Path + a.Mark).EndsWith("/" + what, StringComparison.OrdinalIgnoreCase)
            || string.Equals(Label(a.Go).Trim(), what, StringComparison.OrdinalIgnoreCase);

        // Clicks the active button or toggle (else another click handler, e.g. a list item) whose name or text is the given one;
        // else a text shown inside a click handler (a list item's line), the click going up to the handler as in Unity.
        public string Click(string what)
        {
            var active = ActivePaths();
            var target = active.Where(a => (a.Go.GetComponent<Button>() != null || a.Go.GetComponent<Toggle>() != null) && Matches(a, what)).LastOrDefault().Go
                         ?? active.Where(a => a.Go.GetComponent<IPointerClickHandler>() != null && Matches(a, what)).LastOrDefault().Go // e.g. list view items
                         ?? active.Where(a => Matches(a, what)).Select(a => a.Go.GetComponentInChildren<Button>()?.gameObject).LastOrDefault(b => b != null) // e.g. a menu item: its button beside its label
                         ?? active.Select(a => a.Go).Where(go => string.Equals(go.GetComponent<Text>()?.text, what, StringComparison.OrdinalIgnoreCase) && ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) != null).LastOrDefault();
            if (target == null) return $"nothing to click: {what}\n";
            ExecuteEvents.ExecuteHierarchy(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            return "";
        }

        // The embedded browsers' pages: without an argument, each browser's URL and the page functions that the app called;
        // "NAME ARG": the page calls NAME, a function that the app registered, with the text ARG (as the Braze SDK's page
        // calls SendMessageToUnity with a message).
        public string Page(string arg)
        {
            var browsers = UnityEngine.Object.FindObjectsOfType<ZenFulcrum.EmbeddedBrowser.Browser>();
            if (arg.Length == 0)
                return string.Concat(browsers.Select(b => $"{PathOf(b.gameObject)}: {b.Url}\n" + string.Concat(b.CalledFunctions.Select(f =>
                    $"  {f.name}({string.Join(", ", f.args.Select(a => a.Value == null ? "null" : $"\"{a}\""))})\n"))));
            var parts = arg.Split(new[] { ' ' }, 2);
            return browsers.Count(b => b.HostCallRegisteredFunction(parts[0], parts.Length > 1 ? parts[1] : "")) > 0 ? "" : $"no page function: {parts[0]}\n";
        }

        // Types into the active input field whose name or placeholder is the given one (no text empties it), then ends the edit.
        public string Type(string arg)
        {
            var fields = Active().Select(go => go.GetComponent<InputField>()).Where(f => f != null).ToList();
            arg += " ";
            var field = fields.Where(f => arg.StartsWith(f.gameObject.name + " ", StringComparison.OrdinalIgnoreCase)
                                          || f.placeholder is Text p && p.text.Length > 0 && arg.StartsWith(p.text + " ", StringComparison.OrdinalIgnoreCase))
                              .OrderByDescending(f => Math.Max(f.gameObject.name.Length, (f.placeholder as Text)?.text.Length ?? 0))
                              .ThenByDescending(f => EventSystem.current.currentSelectedGameObject == f.gameObject).FirstOrDefault(); // the focused one of same-named fields
            if (field == null) return $"no input field for: {arg.TrimEnd()}\n";
            string name = arg.StartsWith(field.gameObject.name + " ", StringComparison.OrdinalIgnoreCase) ? field.gameObject.name : ((Text)field.placeholder).text;
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            field.text = arg.Length > name.Length + 1 ? arg.Substring(name.Length + 1, arg.Length - name.Length - 2) : "";
            EventSystem.current.SetSelectedGameObject(null);
            return "";
        }
    }

    public static class Program
    {
        // Usage: Player [--server URL] [--data DIR]; commands are read from standard input, one a line.
        // Without --server, the API server stand-in is started on 127.0.0.1:5080, keeping its state in the data folder,
        // the time server stand-in on UDP 127.0.0.1:5080 and the multiplayer server stand-in on UDP 127.0.0.1:5081.
        public static int Main(string[] args)
        {
            string server = null;
            string data = Environment.CurrentDirectory;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--server") server = args[++i];
                else if (args[i] == "--data") data = Path.GetFullPath(args[++i]);
            }
            Directory.CreateDirectory(data);
            Sydenor.Server.ApiServer apiServer = null;
            Sydenor.Server.TimeServer timeServer = null;
            Sydenor.Server.MultiplayerServer multiplayer = null;
            if (server == null)
            {
                apiServer = Sydenor.Server.ApiServer.Start(Sydenor.Server.ApiServer.DefaultUrl, null, Path.Combine(data, "server-state.json"));
                timeServer = Sydenor.Server.TimeServer.Start(new Uri(apiServer.Url).Port);
                apiServer.Multiplayer = multiplayer = Sydenor.Server.MultiplayerServer.Start(new Uri(apiServer.Url).Port + 1);
                apiServer.Store.IsIssuedStoreReceipt = UnityEngine.Purchasing.StandardPurchasingModule.IsIssuedReceipt;
                server = apiServer.Url;
            }
            var player = new Player();
            player.Start(data, server);
            player.Run(3f);
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            new System.Threading.Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!PlayerLoop.IsQuitting)
            {
                if (lines.TryTake(out var line, (int)(Player.FrameTime * 1000)))
                {
                    Console.Write(player.Execute(line));
                    Console.Out.Flush();
                }
                else if (lines.IsCompleted) player.Quit();
                else player.Run(0f);
            }
            apiServer?.Stop();
            timeServer?.Stop();
            multiplayer?.Stop();
            return PlayerLoop.ExitCode ?? 0;
        }
    }
}
