using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Renrimex.Utilities
{
    /// <summary> Helpers for property expressions and property reflection </summary>
    public static class ExpressionUtilities
    {
        /// <summary> Every instance property of a type, public or not, with those of its base types (or, for an interface, of the interfaces it extends) </summary>
        public static IEnumerable<PropertyInfo> GetAllProperties(Type type)
        {
            // DeclaredOnly makes each type give only its own properties; the loop below adds every
            // base type in turn.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var types = new List<Type>();
            for (var t = type; t != null; t = t.BaseType)
            {
                types.Add(t);
            }
            // An interface has no BaseType, so the properties of the interfaces it extends come
            // only from GetInterfaces.
            if (type.IsInterface)
            {
                types.AddRange(type.GetInterfaces());
            }
            var names = new HashSet<string>();
            // The first property seen for a name wins, so one hidden with "new" is reported once,
            // from the most derived type. ToList runs the query now; a lazy query would reuse the
            // filled HashSet and come back empty when enumerated a second time.
            return types.SelectMany(t => t.GetProperties(flags)).Where(p => p.GetIndexParameters().Length == 0 && names.Add(p.Name)).ToList();
        }

        /// <summary> The public instance properties of a type; for an interface, those of the interfaces it extends too </summary>
        public static IEnumerable<PropertyInfo> GetPublicProperties(Type type)
        {
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).AsEnumerable();
            if (type.IsInterface)
            {
                // GetProperties on an interface leaves out the interfaces it extends. Names are
                // not deduplicated here.
                properties = properties.Concat(type.GetInterfaces().SelectMany(i => i.GetProperties()));
            }
            return properties.Where(p => p.GetIndexParameters().Length == 0);
        }

        /// <summary> The dotted member path of a lambda such as <c>x => x.A.B</c> or <c>() => A</c> </summary>
        public static string ToPropertyPath(this LambdaExpression expression)
        {
            var body = expression.Body;
            // Strips conversions, such as the boxing of a value-type property in a lambda
            // returning object.
            while (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            var names = new List<string>();
            // Walks from the last member outward. It stops at the lambda parameter, at a static
            // member (null Expression), or at a field of a compiler-generated closure class, so
            // captured locals stay out of the path. x => x.A.B gives "A.B".
            for (var member = body as MemberExpression; member != null && !IsClosureField(member); member = member.Expression as MemberExpression)
            {
                names.Insert(0, member.Member.Name);
            }
            if (names.Count == 0)
            {
                throw new ArgumentException("Not a property expression: " + expression, "expression");
            }
            return string.Join(".", names);
        }

        private static bool IsClosureField(MemberExpression member)
        {
            return member.Member.DeclaringType != null && member.Member.DeclaringType.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        /// <summary> The name of the property in <c>() => Property</c> </summary>
        public static string ToPropertyName<T>(this Expression<Func<T>> expression)
        {
            return expression.ToPropertyPath();
        }
    }
}
