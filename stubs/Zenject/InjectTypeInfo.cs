// Stand-in for Zenject's type analyzer: finds the constructor and the [Inject] fields, properties and methods of a type (any visibility, base classes too).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    /// <summary>
    /// Holds no injection source, unlike Zenject's InjectableInfo, so only an attribute's Id and
    /// Optional settings reach resolution from this analyzer.
    /// </summary>
    internal sealed class InjectableInfo
    {
        public Type MemberType;
        public object Identifier;
        public bool Optional;
        public bool HasDefault;
        public object DefaultValue;
        public string Name;
        public Action<object, object> Setter;
    }

    internal sealed class InjectMethod
    {
        public MethodInfo Method;
        public InjectableInfo[] Parameters;
    }

    internal sealed class InjectTypeInfo
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, InjectTypeInfo> cache = new Dictionary<Type, InjectTypeInfo>();

        public ConstructorInfo Constructor;
        public InjectableInfo[] ConstructorParameters = new InjectableInfo[0];
        public readonly List<InjectableInfo> Members = new List<InjectableInfo>();
        public readonly List<InjectMethod> Methods = new List<InjectMethod>();

        public static InjectTypeInfo Get(Type type)
        {
            if (!cache.TryGetValue(type, out InjectTypeInfo info))
            {
                info = Analyze(type);
                cache[type] = info;
            }
            return info;
        }

        private static InjectTypeInfo Analyze(Type type)
        {
            InjectTypeInfo info = new InjectTypeInfo();
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            {
                info.Constructor = ChooseConstructor(type);
                if (info.Constructor != null)
                {
                    info.ConstructorParameters = info.Constructor.GetParameters().Select(FromParameter).ToArray();
                }
            }
            List<Type> hierarchy = new List<Type>();
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                hierarchy.Insert(0, current);
            }
            HashSet<MethodInfo> seenMethods = new HashSet<MethodInfo>();
            List<InjectMethod>[] methodsPerLevel = hierarchy.Select(_ => new List<InjectMethod>()).ToArray();
            for (int level = hierarchy.Count - 1; level >= 0; level--)
            {
                foreach (MethodInfo method in hierarchy[level].GetMethods(Declared))
                {
                    if (method.IsDefined(typeof(InjectAttributeBase), true) && seenMethods.Add(method.GetBaseDefinition()))
                    {
                        methodsPerLevel[level].Add(new InjectMethod { Method = method, Parameters = method.GetParameters().Select(FromParameter).ToArray() });
                    }
                }
            }
            foreach (List<InjectMethod> level in methodsPerLevel)
            {
                info.Methods.AddRange(level);
            }
            foreach (Type current in hierarchy)
            {
                foreach (FieldInfo field in current.GetFields(Declared))
                {
                    InjectAttributeBase attribute = field.GetCustomAttribute<InjectAttributeBase>(true);
                    if (attribute != null)
                    {
                        info.Members.Add(new InjectableInfo
                        {
                            MemberType = field.FieldType, Identifier = attribute.Id, Optional = attribute.Optional, Name = field.Name, Setter = field.SetValue
                        });
                    }
                }
                foreach (PropertyInfo property in current.GetProperties(Declared))
                {
                    InjectAttributeBase attribute = property.GetCustomAttribute<InjectAttributeBase>(true);
                    if (attribute != null)
                    {
                        info.Members.Add(new InjectableInfo
                        {
                            MemberType = property.PropertyType, Identifier = attribute.Id, Optional = attribute.Optional, Name = property.Name, Setter = PropertySetter(current, property)
                        });
                    }
                }
            }
            return info;
        }

        // The [Inject] constructor, else the only one, else the only public one, else the one with the fewest parameters.
        private static ConstructorInfo ChooseConstructor(Type type)
        {
            ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (constructors.Length <= 1)
            {
                return constructors.FirstOrDefault();
            }
            ConstructorInfo[] marked = constructors.Where(c => c.IsDefined(typeof(InjectAttributeBase), false)).ToArray();
            if (marked.Length > 1)
            {
                throw new ZenjectException("Type '" + TypeNames.Pretty(type) + "' has more than one constructor marked with [Inject].");
            }
            if (marked.Length == 1)
            {
                return marked[0];
            }
            ConstructorInfo[] publicOnes = constructors.Where(c => c.IsPublic).ToArray();
            if (publicOnes.Length == 1)
            {
                return publicOnes[0];
            }
            return constructors.OrderBy(c => c.GetParameters().Length).First();
        }

        private static InjectableInfo FromParameter(ParameterInfo parameter)
        {
            InjectAttributeBase attribute = parameter.GetCustomAttribute<InjectAttributeBase>(true);
            object defaultValue = null;
            if (parameter.HasDefaultValue)
            {
                defaultValue = parameter.DefaultValue;
                if (defaultValue == null && parameter.ParameterType.IsValueType)
                {
                    defaultValue = Activator.CreateInstance(parameter.ParameterType);
                }
            }
            return new InjectableInfo
            {
                MemberType = parameter.ParameterType,
                Identifier = attribute?.Id,
                Optional = (attribute != null && attribute.Optional) || parameter.HasDefaultValue,
                HasDefault = parameter.HasDefaultValue,
                DefaultValue = defaultValue,
                Name = parameter.Name
            };
        }

        private static Action<object, object> PropertySetter(Type declaringType, PropertyInfo property)
        {
            MethodInfo setter = property.GetSetMethod(true);
            if (setter != null)
            {
                return (target, value) => setter.Invoke(target, new[] { value });
            }
            FieldInfo backingField = declaringType.GetField("<" + property.Name + ">k__BackingField", Declared);
            if (backingField == null)
            {
                throw new ZenjectException("Property '" + property.Name + "' of type '" + TypeNames.Pretty(declaringType) + "' is marked for injection but has no setter.");
            }
            return backingField.SetValue;
        }
    }
}
