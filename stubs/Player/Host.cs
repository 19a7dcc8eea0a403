// Stand-in for the engine's player: builds the project context, loads scenes from the scenes table, runs frames and answers input lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Zenject;

namespace EnginePlayer
{
    public class Host
    {
        // The debug console: gets every line that is not a player command; set where a console exists.
        public static Func<string, string> Console = QFSW.QC.QuantumConsoleProcessor.InvokeCommand;

        public Host(string firstScene = Scenes.First)
        {
            EngineLoop.Reset();
            Input.mousePosition = Vector3.zero;
            SceneManager.SceneSetup = SetUpScene;
            GameObject eventSystem = new GameObject("EventSystem");
            UnityEngine.Object.DontDestroyOnLoad(eventSystem);
            eventSystem.AddComponent<EventSystem>();
            var installers = new List<IInstaller> { new StandInInstaller() };
            Type projectInstaller = FindType("the project context", "SongsOfConquest.Client.ProjectInstaller");
            if (projectInstaller != null)
            {
                installers.Insert(0, (IInstaller)Activator.CreateInstance(projectInstaller));
            }
            ProjectContext.Create(installers);
            Load(firstScene);
        }

        public bool QuitRequested => Application.QuitRequested;

        public void Load(string scene)
        {
            if (!Scenes.Table.ContainsKey(scene))
            {
                throw new ArgumentException(UnknownScene(scene));
            }
            SceneManager.LoadScene(scene);
            Frames(1);
        }

        public static string UnknownScene(string scene) => "No scene named '" + scene + "' in the scenes table.";

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        // Presses the pointer on the active object with that name or path (pointer down on the nearest object from it up that takes it),
        // lets go (pointer up there) and clicks (or submits) its selectable; false when none is found or nothing takes the press or click.
        public bool Click(string nameOrPath, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            GameObject target = Find(nameOrPath);
            if (target == null)
            {
                return false;
            }
            var pointer = new PointerEventData(EventSystem.current) { button = button };
            pointer.pointerPress = ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
            bool handled = ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler)
                || button == PointerEventData.InputButton.Left && ExecuteEvents.Execute(target, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler)
                || pointer.pointerPress != null;
            Frames(1);
            return handled;
        }

        // The active object with that name, or whose path ends with that path; "<name>#<n>" picks the n-th of them (from 1), in dump order.
        public GameObject Find(string nameOrPath)
        {
            int hash = nameOrPath.LastIndexOf('#');
            int index = 1;
            if (hash > 0 && int.TryParse(nameOrPath.Substring(hash + 1), out int n) && n > 0)
            {
                index = n;
                nameOrPath = nameOrPath.Substring(0, hash);
            }
            return AllRoots().Where(root => root.activeSelf).SelectMany(root => Matches(root.transform, root.name, nameOrPath))
                .Skip(index - 1).FirstOrDefault();
        }

        private static IEnumerable<GameObject> Matches(Transform transform, string path, string nameOrPath)
        {
            if (transform.name == nameOrPath || path == nameOrPath || path.EndsWith("/" + nameOrPath))
            {
                yield return transform.gameObject;
            }
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    foreach (GameObject found in Matches(child, path + "/" + child.name, nameOrPath))
                    {
                        yield return found;
                    }
                }
            }
        }

        // The loaded scenes' roots, then the objects kept across loads (DontDestroyOnLoad).
        private static IEnumerable<GameObject> AllRoots()
        {
            return SceneManager.AllRootObjects();
        }

        // The active hierarchy, one object a line, with its texts and the state of its selectables.
        public string Dump()
        {
            var text = new StringBuilder();
            foreach (GameObject root in AllRoots())
            {
                Dump(root.transform, 0, false, text);
            }
            if (Cursor.Texture != null)
            {
                text.Append("Cursor ").Append(Cursor.Texture.name).Append('\n');
            }
            // Meshes drawn straight to the screen (no object holds them): each by its material, where it stood in the last frame.
            if (Graphics.Drawn.Count > 0)
            {
                text.Append("Drawn meshes\n");
                foreach ((Mesh _, Matrix4x4 matrix, Material material) in Graphics.Drawn)
                {
                    text.Append("  ").Append(material != null ? material.name : "Mesh").Append(" at ").Append(new Vector3(matrix.m03, matrix.m13, matrix.m23).ToString("F2")).Append('\n');
                }
            }
            return text.ToString();
        }

        // Marks the object with gamepad focus, each object under a hidden or non-interactable canvas group, and a renderer that is turned off.
        private static void Dump(Transform transform, int depth, bool hidden, StringBuilder text)
        {
            if (!transform.gameObject.activeSelf)
            {
                return;
            }
            // GetComponents, as GetComponent would give a blank placeholder the component asked for.
            Component[] components = transform.GetComponents<Component>();
            hidden |= components.OfType<CanvasGroup>().Any(group => group.alpha <= 0f || !group.interactable);
            text.Append(' ', depth * 2).Append(transform.name);
            foreach (Component component in components)
            {
                switch (component)
                {
                    case TMPro.TMP_InputField input:
                        text.Append(" [input \"").Append(input.text).Append("\"]");
                        break;
                    case TMPro.TMP_Text tmp when !string.IsNullOrEmpty(tmp.text):
                        text.Append(" \"").Append(tmp.text).Append('"');
                        break;
                    case UnityEngine.UI.Text uiText when !string.IsNullOrEmpty(uiText.text):
                        text.Append(" \"").Append(uiText.text).Append('"');
                        break;
                    case UnityEngine.UI.Toggle toggle:
                        text.Append(toggle.isOn ? " [toggle on" : " [toggle off").Append(toggle.interactable ? "]" : ", disabled]");
                        break;
                    case Renderer renderer when !renderer.enabled:
                        text.Append(" [not drawn]");
                        break;
                    case UnityEngine.UI.Slider slider:
                        text.Append(" [slider ").Append(slider.value).Append(slider.interactable ? "]" : ", disabled]");
                        break;
                    case UnityEngine.UI.Selectable selectable:
                        text.Append(selectable.interactable ? " [button]" : " [button, disabled]");
                        break;
                    // The clip an animator plays, and the frame drawn when its sprite has a name.
                    case SongsOfConquest.Client.Animation.IAnimator animator when animator.CurrentClip != null:
                        text.Append(" [clip ").Append(animator.CurrentClip.Name).Append(Frame(components)).Append(']');
                        break;
                    case SongsOfConquest.Client.View.Animation.AbstractFrameSpriteAnimator animator when animator.CurrentClipName != null:
                        text.Append(" [clip ").Append(animator.CurrentClipName).Append(Frame(components)).Append(']');
                        break;
                    case Light light:
                        text.Append(" [light ").Append(light.intensity.ToString("F2")).Append(']');
                        break;
                    case LineRenderer line when line.positionCount > 0:
                        text.Append(" [line to ").Append(line.GetPosition(line.positionCount - 1).ToString("F2")).Append(']');
                        break;
                    case ParticleSystem particles when particles.isPlaying:
                        text.Append(" [emitting ").Append(particles.emission.rateOverTime.constant.ToString("F0")).Append(']');
                        break;
                }
            }
            // A commander's figure on the map: where it stands; a notification or a minimap marker: where it shows on the screen; a camera that follows the pointer: where it stands.
            if (components.OfType<SongsOfConquest.Client.Adventure.Commander.CommanderViewMonoContainer>().Any() || components.OfType<SongsOfConquest.Client.Adventure.SimpleNotification>().Any()
                || components.OfType<SongsOfConquest.Client.Adventure.Minimap.MinimapObjectBehavior>().Any() || components.OfType<CameraMouseFollow>().Any())
            {
                text.Append(" [at ").Append(transform.position.ToString("F2")).Append(']');
            }
            // The team colour of a commander's figure or of a claimed object's flag; -1 for none.
            if ((components.OfType<SongsOfConquest.Client.Adventure.Commander.CommanderViewMonoContainer>().Any() || components.OfType<SongsOfConquest.Client.MapEntities.ClaimedTeamColor>().Any())
                && components.OfType<SongsOfConquest.Client.MapEntities.TeamColorController>().FirstOrDefault() is { } teamColor)
            {
                text.Append(" [team colour ").Append(teamColor.Color).Append(']');
            }
            // The gamepad crosshair's colour, which tells what lies under the gamepad cursor.
            if (components.OfType<SongsOfConquest.Client.Adventure.GamepadCrosshair>().Any())
            {
                text.Append(" [colour ").Append(transform.GetComponentInChildren<UnityEngine.UI.Image>().color).Append(']');
            }
            // An object turned on its own: its local rotation, in whole degrees.
            Vector3 angles = transform.localEulerAngles;
            int[] degrees = new[] { angles.x, angles.y, angles.z }.Select(angle => Mathf.RoundToInt(angle) % 360).ToArray();
            if (degrees.Any(angle => angle != 0))
            {
                text.Append(" [turned ").Append(string.Join(", ", degrees)).Append(']');
            }
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == transform.gameObject)
            {
                text.Append(" [focus]");
            }
            text.Append(hidden ? " [hidden]\n" : "\n");
            foreach (Transform child in transform)
            {
                Dump(child, depth + 1, hidden, text);
            }
        }

        // The name of the sprite that an animated object's renderer, image or sprite mesh draws.
        private static string Frame(Component[] components)
        {
            Sprite sprite = components.OfType<SpriteRenderer>().Select(x => x.sprite).Concat(components.OfType<UnityEngine.UI.Image>().Select(x => x.sprite))
                .Concat(components.OfType<SongsOfConquest.Client.Animation.Internal.SpriteMesh>().Select(x => x.Sprite)).FirstOrDefault(x => x != null);
            return string.IsNullOrEmpty(sprite?.name) ? "" : ", frame " + sprite.name;
        }

        // Runs one input line; returns what it prints.
        public string Execute(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "":
                    return "";
                case "click":
                    // Ctrl is held for the click only.
                    bool ctrl = argument.EndsWith(" ctrl") && Find(argument) == null;
                    string clicked = ctrl ? argument.Substring(0, argument.Length - 5) : argument;
                    bool right = clicked.EndsWith(" right") && Find(clicked) == null;
                    Keyboard.current.ctrlKey.isPressed = ctrl;
                    try
                    {
                        return Click(right ? clicked.Substring(0, clicked.Length - 6) : clicked, right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left)
                            ? "" : "Nothing to click at '" + argument + "'.";
                    }
                    finally
                    {
                        Keyboard.current.ctrlKey.isPressed = false;
                    }
                case "type":
                    return Type(argument);
                case "key":
                    if (!InputSystem.PressButton(argument))
                    {
                        return "No connected device has '" + argument + "'.";
                    }
                    Frames(1);
                    return "";
                case "gamepad":
                    return Gamepad(argument);
                case "stick":
                    string[] push = argument.Split(' ');
                    if (push.Length < 3 || !float.TryParse(push[^2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float pushX)
                        || !float.TryParse(push[^1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float pushY)
                        || !InputSystem.PushStick(string.Join(" ", push.Take(push.Length - 2)), new Vector2(pushX, pushY)))
                    {
                        return "Usage: stick <Left Stick|Right Stick> <x> <y> (with a gamepad connected)";
                    }
                    Frames(1);
                    return "";
                case "tile":
                case "hover":
                    string[] words = argument.Split(' ');
                    if (words.Length >= 2 && int.TryParse(words[0], out int x) && int.TryParse(words[1], out int y))
                    {
                        return PointAtTile(x, y, command == "hover" ? null : words.Length > 2 && words[2] == "right" ? "Right Button" : "Left Button");
                    }
                    return command == "hover" ? Hover(argument) : "Usage: tile <x> <y> [right]";
                case "drag":
                    return Drag(argument);
                case "slide":
                    return Slide(argument);
                case "frames":
                    Frames(int.TryParse(argument, out int count) ? count : 1);
                    return "";
                case "load":
                    if (!Scenes.Table.ContainsKey(argument))
                    {
                        return UnknownScene(argument);
                    }
                    Load(argument);
                    return "";
                case "dump":
                    return Dump();
                default:
                    if (Console == null)
                    {
                        return "Unknown command: " + line;
                    }
                    string result = Console(line);
                    Frames(1);
                    return result;
            }
        }

        // Types the text into the input field at or under the object named first (the longest name that is found), then ends the edit.
        private string Type(string argument)
        {
            string[] words = argument.Split(' ');
            for (int count = words.Length - 1; count >= 1; count--)
            {
                GameObject target = Find(string.Join(" ", words.Take(count)));
                if (target == null)
                {
                    continue;
                }
                string text = string.Join(" ", words.Skip(count));
                TMPro.TMP_InputField field = target.GetComponentInChildren<TMPro.TMP_InputField>();
                UnityEngine.UI.InputField plainField = field == null ? target.GetComponentInChildren<UnityEngine.UI.InputField>() : null;
                if (field == null && plainField == null)
                {
                    return "No input field at '" + target.name + "'.";
                }
                // Selecting the field starts the edit, the text arrives, leaving the field ends the edit.
                EventSystem.current.SetSelectedGameObject(field != null ? field.gameObject : plainField.gameObject);
                if (field != null)
                {
                    field.text = text;
                    field.DeactivateInputField();
                }
                else
                {
                    plainField.text = text;
                    plainField.DeactivateInputField();
                }
                Frames(1);
                return "";
            }
            return "Nothing to type into at '" + argument + "'.";
        }

        private string Gamepad(string argument)
        {
            if (argument == "connect")
            {
                InputSystem.AddDevice<UnityEngine.InputSystem.XInput.XInputController>();
            }
            else if (argument == "disconnect" && UnityEngine.InputSystem.Gamepad.all.Count > 0)
            {
                InputSystem.RemoveDevice(UnityEngine.InputSystem.Gamepad.all.Last());
            }
            else
            {
                return "Usage: gamepad connect|disconnect (with a gamepad connected)";
            }
            Frames(1);
            return "";
        }

        // Presses the pointer on the first object (button down, pointer down), carries it to the second (pointer enter) and lets go
        // there (button up): begin drag, drag and end drag on the object that takes drags, drop on the one let go over.
        private string Drag(string argument)
        {
            string[] words = argument.Split(' ');
            GameObject start = words.Length == 2 ? Find(words[0]) : null;
            GameObject from = ExecuteEvents.GetEventHandler<IDragHandler>(start);
            GameObject to = words.Length == 2 ? Find(words[1]) : null;
            if (start == null || to == null)
            {
                return "Usage: drag <object> <object>";
            }
            var pointer = new PointerEventData(EventSystem.current) { pointerDrag = from, dragging = true, position = to.transform.position };
            Input.Press("Mouse0");
            ExecuteEvents.ExecuteHierarchy(start, pointer, ExecuteEvents.pointerDownHandler);
            Frames(1);
            ExecuteEvents.Execute(from, pointer, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(from, pointer, ExecuteEvents.dragHandler);
            LeaveHovered();
            _hovered = EventSystem.PointedAt = to;
            ExecuteEvents.Execute(to, pointer, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.ExecuteHierarchy(to, pointer, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(from, pointer, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(start, pointer, ExecuteEvents.pointerUpHandler);
            Input.Release("Mouse0");
            Frames(1);
            return "";
        }

        // Moves the slider at or under the object to the value, as its handle dragged there does.
        private string Slide(string argument)
        {
            int space = argument.LastIndexOf(' ');
            UnityEngine.UI.Slider slider = space > 0 ? Find(argument.Substring(0, space))?.GetComponentInChildren<UnityEngine.UI.Slider>() : null;
            if (slider == null || !slider.IsInteractable() || !float.TryParse(argument.Substring(space + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
            {
                return "Usage: slide <object with an interactable slider> <value>";
            }
            slider.value = value;
            Frames(1);
            return "";
        }

        private GameObject _hovered;

        // Pointer enter on the object, and pointer exit on the one pointed at before.
        private string Hover(string nameOrPath)
        {
            GameObject target = Find(nameOrPath);
            if (target == null)
            {
                return "Nothing to hover at '" + nameOrPath + "'.";
            }
            LeaveHovered();
            _hovered = EventSystem.PointedAt = target;
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Frames(1);
            return "";
        }

        private void LeaveHovered()
        {
            if (_hovered != null)
            {
                ExecuteEvents.Execute(_hovered, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            }
            _hovered = EventSystem.PointedAt = null;
        }

        // Puts the pointer on the map tile as the scene's camera shows it, and presses the button if one is given.
        private string PointAtTile(int x, int y, string button)
        {
            Fennelia.Cartography.ICartographyConverter converter = UnityEngine.Object.FindObjectsOfType<SceneContext>()
                .Select(context => context.Container.TryResolve<Fennelia.Cartography.ICartographyConverter>()).LastOrDefault(found => found != null);
            if (converter == null || Camera.main == null)
            {
                return "No map in this scene.";
            }
            LeaveHovered();
            Input.mousePosition = Camera.main.WorldToScreenPoint(converter.PointToWorld(new Unity.Mathematics.int2(x, y)));
            if (button != null)
            {
                InputSystem.PressButton(button);
            }
            Frames(1);
            return "";
        }

        private static void SetUpScene(Scene scene, LoadSceneMode mode)
        {
            if (!Scenes.Table.TryGetValue(scene.name, out SceneDefinition definition))
            {
                Debug.LogWarning("Scene '" + scene.name + "' is not in the scenes table: it loads empty.");
                definition = new SceneDefinition();
            }
            // The scene's objects wake (Awake, OnEnable) after the context has injected them, as in a loaded scene.
            var roots = new List<GameObject>();
            GameObject NewRoot(string name)
            {
                // The installers and components of these scenes sit on canvases: their objects are UI objects.
                GameObject root = new GameObject(name, typeof(RectTransform));
                root.SetActive(false);
                roots.Add(root);
                return root;
            }

            // Scene-data arrays that the scenes table gives a length, filled as their owners are made (in the scene and its prefabs).
            Placeholders.ArraySizes = definition.ArraySizes;
            Placeholders.Prefabs = Scenes.Prefabs;

            var installers = new List<IInstaller>();
            // An installer listed as "Installer+Component" shares its object with those components.
            foreach (string entry in definition.Installers)
            {
                Type[] parts = entry.Split('+').Select(typeName => FindType(scene.name, typeName)).ToArray();
                Type type = parts[0];
                if (parts.Contains(null))
                {
                    continue;
                }
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    var asset = ScriptableObject.CreateInstance(type);
                    // A scene's own asset data, by "Scene/Installer".
                    if (Scenes.Assets.TryGetValue(scene.name + "/" + type.Name, out Action<object> fill))
                    {
                        fill(asset);
                    }
                    installers.Add((IInstaller)asset);
                }
                else if (typeof(MonoBehaviour).IsAssignableFrom(type))
                {
                    GameObject root = NewRoot(type.Name);
                    installers.Add((IInstaller)root.AddComponent(type));
                    parts.Skip(1).ToList().ForEach(part => root.AddComponent(part));
                }
                else
                {
                    installers.Add((IInstaller)Activator.CreateInstance(type));
                }
            }

            // The scene's own objects stand below its installers' objects, so those are injected first.
            foreach (string entry in definition.Components)
            {
                Type[] types = entry.Split('+').Select(typeName => FindType(scene.name, typeName)).ToArray();
                if (types.Contains(null))
                {
                    continue;
                }
                GameObject root = NewRoot(types[0].Name);
                Component[] parts = types.Select(type => root.AddComponent(type)).ToArray();
                // Components listed together ("A+B") share one object; a field of one that holds another's type (or a base of it) points at it, not at a blank placeholder.
                foreach (Component part in parts)
                {
                    foreach (System.Reflection.FieldInfo field in SerializedFields.Of(part.GetType()))
                    {
                        if (field.FieldType == typeof(Component[]))
                        {
                            // A list of components (a ZenjectBinding's) holds the object's other scripts.
                            field.SetValue(part, parts.Where(x => x != part && x is MonoBehaviour).ToArray());
                        }
                        Component other = parts.FirstOrDefault(x => x != part && field.FieldType.IsInstanceOfType(x));
                        if (other != null)
                        {
                            if (field.GetValue(part) is Component blank && blank.gameObject != root)
                            {
                                UnityEngine.Object.DestroyImmediate(blank.gameObject);
                            }
                            field.SetValue(part, other);
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, string[]> entry in definition.Contexts)
            {
                string[] path = entry.Key.Split('/');
                var subContext = (GameObjectContext)roots.First(x => x.name == path[0]).GetComponents<Component>()
                    .Select(x => SerializedFields.Of(x.GetType()).FirstOrDefault(f => f.Name == path[1])?.GetValue(x)).First(x => x != null);
                foreach (Type type in entry.Value.Select(typeName => FindType(scene.name, typeName)).Where(type => type != null))
                {
                    subContext.gameObject.AddComponent(type);
                }
            }

            // The game's data that the scene objects' fields hold.
            foreach (Component part in roots.SelectMany(x => x.GetComponents<Component>()))
            {
                foreach (System.Reflection.FieldInfo field in SerializedFields.Of(part.GetType()))
                {
                    if (field.GetValue(part) != null && Scenes.Assets.TryGetValue(part.GetType().FullName + "/" + field.Name, out Action<object> fill))
                    {
                        fill(field.GetValue(part));
                    }
                }
            }

            SceneContext context = new GameObject("SceneContext").AddComponent<SceneContext>();
            context.Installers = installers.OfType<MonoInstaller>();
            context.ScriptableObjectInstallers = installers.OfType<ScriptableObjectInstaller>();
            context.NormalInstallers = installers.OfType<InstallerBase>();
            if (definition.Parent != null)
            {
                context.ParentContainer = SceneManager.GetSceneByName(definition.Parent).GetRootGameObjects()
                    .Select(x => x.GetComponent<SceneContext>()).FirstOrDefault(x => x != null)?.Container;
            }
            MonoBehaviour.SceneObjectsAwaitingWake = true;
            try
            {
                context.Run(() =>
                {
                    MonoBehaviour.SceneObjectsAwaitingWake = false;
                    roots.ForEach(root => root.SetActive(!Scenes.HiddenAtStart.Remove(root)));
                });
            }
            finally
            {
                MonoBehaviour.SceneObjectsAwaitingWake = false;
            }
        }

        // Scene files name classes that are not built yet while the build grows; those are skipped with a warning.
        private static Type FindType(string scene, string typeName)
        {
            Type type = typeof(Host).Assembly.GetType(typeName);
            if (type == null)
            {
                Debug.LogWarning("Scene '" + scene + "': " + typeName + " is not built yet.");
            }
            return type;
        }
    }
}
