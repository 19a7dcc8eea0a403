// Stand-in for Zenject's InjectContext: describes one dependency request (type, id, requester) and prints the object graph for errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenject
{
    public class InjectContext
    {
        private const int MaxDepth = 200;

        /// <summary>
        /// This constructor is internal in this stub, so only code inside the Zenject namespace
        /// assembly can build a context, whereas Zenject's InjectContext has public constructors.
        /// </summary>
        internal InjectContext(DiContainer container, Type memberType, object identifier, bool optional, Type objectType,
            object objectInstance, string memberName, InjectContext parentContext, bool localOnly)
        {
            Container = container;
            MemberType = memberType;
            Identifier = identifier;
            Optional = optional;
            ObjectType = objectType;
            ObjectInstance = objectInstance;
            MemberName = memberName;
            ParentContext = parentContext;
            LocalOnly = localOnly;
            Depth = parentContext == null ? 0 : parentContext.Depth + 1;
            // Cycles are caught here only by nesting depth, so the 201st nested context throws
            // whether or not any type repeats; Zenject detects them by tracking the resolves in
            // progress in its container.
            if (Depth > MaxDepth)
            {
                throw new ZenjectException("Circular dependency detected while resolving '" + TypeNames.Pretty(memberType) + "'. Object graph:\n" + ObjectGraph());
            }
        }

        public DiContainer Container { get; }

        public Type MemberType { get; }

        public object Identifier { get; }

        public bool Optional { get; }

        // The type of the object that receives the dependency (null for a direct Resolve call).
        public Type ObjectType { get; }

        public object ObjectInstance { get; }

        public string MemberName { get; }

        public InjectContext ParentContext { get; }

        internal bool LocalOnly { get; }

        private int Depth { get; }

        internal InjectContext WithMemberType(Type memberType)
        {
            return new InjectContext(Container, memberType, Identifier, Optional, ObjectType, ObjectInstance, MemberName, ParentContext, LocalOnly);
        }

        internal string Describe()
        {
            string id = Identifier == null ? "" : " with id '" + Identifier + "'";
            string building = ObjectType == null ? "" : " while building object with type '" + TypeNames.Pretty(ObjectType) + "'";
            return "'" + TypeNames.Pretty(MemberType) + "'" + id + building;
        }

        // The chain of objects being built, outermost first.
        internal string ObjectGraph()
        {
            List<Type> chain = new List<Type>();
            for (InjectContext current = this; current != null; current = current.ParentContext)
            {
                if (current.ObjectType != null && (chain.Count == 0 || chain[chain.Count - 1] != current.ObjectType))
                {
                    chain.Add(current.ObjectType);
                }
            }
            chain.Reverse();
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < chain.Count; i++)
            {
                builder.Append(new string(' ', i * 4)).Append(TypeNames.Pretty(chain[i])).Append('\n');
            }
            return builder.Length == 0 ? "(direct request)\n" : builder.ToString();
        }
    }

    internal static class TypeNames
    {
        public static string Pretty(Type type)
        {
            if (type == null)
            {
                return "null";
            }
            string name = type.Name;
            if (type.IsGenericType)
            {
                int tick = name.IndexOf('`');
                name = (tick >= 0 ? name.Substring(0, tick) : name) + "<" + string.Join(", ", type.GetGenericArguments().Select(Pretty)) + ">";
            }
            return type.IsNested && !type.IsGenericParameter ? Pretty(type.DeclaringType) + "." + name : name;
        }
    }
}
