// Stand-in for the engine's player: builds the project context, loads scenes from the scenes table, runs frames and answers input lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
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
                throw new ArgumentException("No scene named '" + scene + "' in the scenes table.");
            }
            SceneManager.LoadScene(scene);
            Frames(1);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        // Clicks (or submits) the selectable of the active object with that name or path; false when none is found.
        public bool Click(string nameOrPath)
        {
            GameObject target = Find(nameOrPath);
            if (target == null)
            {
                return false;
            }
            bool handled = ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler)
                || ExecuteEvents.Execute(target, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            Frames(1);
            return handled;
        }

        public GameObject Find(string nameOrPath)
        {
            foreach (GameObject root in AllRoots())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                if (root.name == nameOrPath)
                {
                    return root;
                }
                string path = nameOrPath.StartsWith(root.name + "/") ? nameOrPath.Substring(root.name.Length + 1) : nameOrPath;
                Transform found = FindActive(root.transform, path.Split('/'), 0);
                if (found != null)
                {
                    return found.gameObject;
                }
                found = FindByName(root.transform, nameOrPath);
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        // A path through active objects only, so that a pooled inactive copy of the same name does not hide the active one.
        private static Transform FindActive(Transform parent, string[] names, int index)
        {
            if (index == names.Length)
            {
                return parent;
            }
            foreach (Transform child in parent)
            {
                Transform found = child.name == names[index] && child.gameObject.activeSelf ? FindActive(child, names, index + 1) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static Transform FindByName(Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                if (child.name == name)
                {
                    return child;
                }
                Transform byPath = name.Contains("/") ? child.Find(name) : null;
                if (byPath != null && byPath.gameObject.activeInHierarchy)
                {
                    return byPath;
                }
                Transform found = FindByName(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static IEnumerable<GameObject> AllRoots()
        {
            var roots = new List<GameObject>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                roots.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());
            }
            roots.AddRange(UnityEngine.Object.FindObjectsOfType<ProjectContext>().Select(x => x.gameObject));
            return roots.Distinct();
        }

        // The active hierarchy, one object a line, with its texts and the state of its selectables.
        public string Dump()
        {
            var text = new StringBuilder();
            foreach (GameObject root in AllRoots())
            {
                Dump(root.transform, 0, text);
            }
            return text.ToString();
        }

        private static void Dump(Transform transform, int depth, StringBuilder text)
        {
            if (!transform.gameObject.activeSelf)
            {
                return;
            }
            text.Append(' ', depth * 2).Append(transform.name);
            foreach (Component component in transform.GetComponents<Component>())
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
                    case UnityEngine.UI.Slider slider:
                        text.Append(" [slider ").Append(slider.value).Append(slider.interactable ? "]" : ", disabled]");
                        break;
                    case UnityEngine.UI.Selectable selectable:
                        text.Append(selectable.interactable ? " [button]" : " [button, disabled]");
                        break;
                }
            }
            text.Append('\n');
            foreach (Transform child in transform)
            {
                Dump(child, depth + 1, text);
            }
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
                    return Click(argument) ? "" : "Nothing to click at '" + argument + "'.";
                case "frames":
                    Frames(int.TryParse(argument, out int count) ? count : 1);
                    return "";
                case "load":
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
                    installers.Add((IInstaller)ScriptableObject.CreateInstance(type));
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
                    roots.ForEach(root => root.SetActive(true));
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
