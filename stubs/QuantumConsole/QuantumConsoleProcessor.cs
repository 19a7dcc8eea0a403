// Stand-in for the developer console's processor: finds the commands by their attributes, reads a typed line, converts its arguments, invokes the command and returns what it printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using QFSW.QC.Utilities;
using UnityEngine;

namespace QFSW.QC
{
    public class CommandData
    {
        internal CommandData(string commandName, MethodInfo method, string description)
        {
            CommandName = commandName;
            MethodData = method;
            CommandDescription = description;
            Parameters = method.GetParameters();
            MinParamCount = Parameters.Count(p => !p.IsOptional);
        }

        public string CommandName { get; }

        public string CommandDescription { get; }

        public MethodInfo MethodData { get; }

        internal ParameterInfo[] Parameters { get; }

        internal int MinParamCount { get; }

        // "name <int teamId> [int amountToAdd = 20]: description", then one line per described parameter.
        public override string ToString()
        {
            StringBuilder text = new StringBuilder(CommandName);
            foreach (ParameterInfo parameter in Parameters)
            {
                string shown = parameter.ParameterType.Name + " " + parameter.Name;
                text.Append(parameter.IsOptional ? " [" + shown + " = " + (parameter.DefaultValue ?? "null") + "]" : " <" + shown + ">");
            }
            if (!string.IsNullOrEmpty(CommandDescription))
            {
                text.Append(": ").Append(CommandDescription);
            }
            foreach (ParameterInfo parameter in Parameters)
            {
                CommandParameterDescriptionAttribute description = parameter.GetCustomAttribute<CommandParameterDescriptionAttribute>();
                if (description != null)
                {
                    text.Append("\n    ").Append(parameter.Name).Append(": ").Append(description.Description);
                }
            }
            return text.ToString();
        }
    }

    // Commands are the methods (static or instance, any visibility) that carry [Command] or
    // [CommandDescription]. A command's name is
    //     class prefix + alias
    // where the class prefix is the [CommandPrefix] of the declaring class (or ""), and the alias is the
    // [Command] alias when one is given, else the method name in kebab case: words split at each
    // capital (a run of capitals is one word), lower-cased and joined by '-'. So in a class with
    // [CommandPrefix("adv-")], AddGold is "adv-add-gold" and HideHUD is "adv-hide-hud"; in
    // [CommandPrefix("battle-")], KillTroop is "battle-kill-troop"; [Command("set-timescale")] is
    // "set-timescale"; [Command(Prefix = PrefixType.Actions)] LoadScene is "load-scene" (the prefix type only groups it).
    // Names are matched ignoring case. Overloads share a name and are told apart by the argument
    // count, then by which one the arguments convert to. Instance commands run on the first live
    // instance of their class: instances given to Register first, then live MonoBehaviours.
    public static class QuantumConsoleProcessor
    {
        private static readonly List<object> Registered = new List<object>();
        private static Dictionary<string, List<CommandData>> _commands;
        private static int _scannedAssemblyCount;

        public static void Register(object instance)
        {
            if (instance != null && !Registered.Contains(instance))
            {
                Registered.Add(instance);
            }
        }

        public static void Unregister(object instance)
        {
            Registered.Remove(instance);
        }

        public static IEnumerable<CommandData> GetAllCommands()
        {
            return Commands.Values.SelectMany(overloads => overloads).ToList();
        }

        public static string InvokeCommand(string line)
        {
            List<string> tokens;
            try
            {
                tokens = CommandLineParser.Tokenize(line ?? "");
            }
            catch (FormatException e)
            {
                return "Invalid command line: " + e.Message;
            }
            if (tokens.Count == 0)
            {
                return "";
            }

            string name = tokens[0];
            string[] arguments = tokens.Skip(1).ToArray();
            if (!Commands.TryGetValue(name, out List<CommandData> overloads))
            {
                return "Unknown command: " + name;
            }

            List<CommandData> candidates = overloads
                .Where(c => c.MinParamCount <= arguments.Length && arguments.Length <= c.Parameters.Length)
                .OrderBy(c => c.Parameters.Length == arguments.Length ? 0 : 1)
                .ThenBy(c => c.Parameters.Length)
                .ToList();
            if (candidates.Count == 0)
            {
                return "Invalid argument count for " + name + ": got " + arguments.Length + ", expected "
                    + string.Join(" or ", overloads.Select(DescribeCount).Distinct()) + ".";
            }

            string firstError = null;
            foreach (CommandData candidate in candidates)
            {
                if (TryBind(candidate, arguments, out object[] values, out string error))
                {
                    return Invoke(candidate, values);
                }
                firstError = firstError ?? error;
            }
            return firstError;
        }

        private static string DescribeCount(CommandData command)
        {
            int max = command.Parameters.Length;
            return command.MinParamCount == max ? max.ToString() : command.MinParamCount + " to " + max;
        }

        private static bool TryBind(CommandData command, string[] arguments, out object[] values, out string error)
        {
            ParameterInfo[] parameters = command.Parameters;
            values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i >= arguments.Length)
                {
                    values[i] = parameters[i].DefaultValue;
                    continue;
                }
                if (!ArgumentConverter.TryConvert(arguments[i], parameters[i].ParameterType, out values[i]))
                {
                    error = "Invalid argument '" + arguments[i] + "' for parameter '" + parameters[i].Name + "' of "
                        + command.CommandName + ": expected " + DescribeType(parameters[i].ParameterType) + ".";
                    return false;
                }
            }
            error = null;
            return true;
        }

        private static string DescribeType(Type type)
        {
            return type.IsEnum ? type.Name + " (" + string.Join(", ", Enum.GetNames(type)) + ")" : type.Name;
        }

        private static string Invoke(CommandData command, object[] values)
        {
            MethodInfo method = command.MethodData;
            object target = null;
            if (!method.IsStatic)
            {
                target = FindInstance(method.DeclaringType);
                if (target == null)
                {
                    return "No live " + method.DeclaringType.Name + " to run " + command.CommandName + " on.";
                }
            }

            object result;
            try
            {
                result = method.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                return Failure(command, e.InnerException ?? e);
            }
            return Format(command, result);
        }

        private static object FindInstance(Type type)
        {
            object registered = Registered.FirstOrDefault(type.IsInstanceOfType);
            if (registered != null)
            {
                return registered;
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault();
            }
            return null;
        }

        private static string Failure(CommandData command, Exception exception)
        {
            return "Command " + command.CommandName + " failed: " + exception.GetType().Name + ": " + exception.Message;
        }

        // The text the console prints for a command's return value: nothing for void, the value's
        // text, one line per element of a collection, and for a task its result once it has one
        // (a task still running goes on, and logs its failure if it fails).
        private static string Format(CommandData command, object result)
        {
            Type returnType = command.MethodData.ReturnType;
            if (returnType == typeof(void))
            {
                return "";
            }
            if (result is Task task)
            {
                if (!task.IsCompleted)
                {
                    task.ContinueWith(t => Debug.LogError(Failure(command, t.Exception.GetBaseException())), TaskContinuationOptions.OnlyOnFaulted);
                    return "";
                }
                if (task.IsFaulted)
                {
                    return Failure(command, task.Exception.GetBaseException());
                }
                if (task.IsCanceled)
                {
                    return "Command " + command.CommandName + " was cancelled.";
                }
                return returnType.IsGenericType
                    ? FormatValue(returnType.GetProperty("Result").GetValue(task))
                    : "";
            }
            return FormatValue(result);
        }

        private static string FormatValue(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string text)
            {
                return text;
            }
            if (value is IEnumerable sequence)
            {
                return string.Join("\n", sequence.Cast<object>().Select(FormatValue));
            }
            return value.ToString();
        }

        private static Dictionary<string, List<CommandData>> Commands
        {
            get
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                if (_commands == null || assemblies.Length != _scannedAssemblyCount)
                {
                    _scannedAssemblyCount = assemblies.Length;
                    _commands = Scan(assemblies);
                }
                return _commands;
            }
        }

        // Looks through this assembly and the assemblies built against it.
        private static Dictionary<string, List<CommandData>> Scan(Assembly[] assemblies)
        {
            Assembly own = typeof(QuantumConsoleProcessor).Assembly;
            string ownName = own.GetName().Name;
            Dictionary<string, List<CommandData>> commands = new Dictionary<string, List<CommandData>>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly assembly in assemblies)
            {
                if (assembly != own && assembly.GetReferencedAssemblies().All(reference => reference.Name != ownName))
                {
                    continue;
                }
                foreach (Type type in LoadableTypes(assembly))
                {
                    if (!type.ContainsGenericParameters)
                    {
                        AddCommands(type, commands);
                    }
                }
            }
            return commands;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static void AddCommands(Type type, Dictionary<string, List<CommandData>> commands)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            string classPrefix = type.GetCustomAttribute<CommandPrefixAttribute>(true)?.Prefix ?? "";
            foreach (MethodInfo method in type.GetMethods(flags))
            {
                if (method.IsGenericMethodDefinition || method.IsSpecialName)
                {
                    continue;
                }
                CommandAttribute[] attributes = method.GetCustomAttributes<CommandAttribute>(false).ToArray();
                CommandDescriptionAttribute description = method.GetCustomAttribute<CommandDescriptionAttribute>(false);
                if (attributes.Length == 0 && description == null)
                {
                    continue;
                }
                if (attributes.Length == 0)
                {
                    attributes = new[] { new CommandAttribute() };
                }
                foreach (CommandAttribute attribute in attributes)
                {
                    // With no alias given, the name falls back to the method name in kebab case;
                    // Quantum Console uses the method name unchanged.
                    string alias = string.IsNullOrEmpty(attribute.Alias) ? CommandNaming.ToKebabCase(method.Name) : attribute.Alias;
                    string name = classPrefix + alias;
                    if (!commands.TryGetValue(name, out List<CommandData> overloads))
                    {
                        overloads = new List<CommandData>();
                        commands.Add(name, overloads);
                    }
                    overloads.Add(new CommandData(name, method, description?.Description));
                }
            }
        }
    }
}
