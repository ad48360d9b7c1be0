/*
 * Writes an object graph as indented text by reflection. The public Write starts at level 0, and
 * the private Write recurses one level deeper per nested object or item, indenting two spaces per
 * level. IsValue decides whether a value is printed inline as "name=value", with its text from
 * Format, or opened as "name:" with its contents on the lines below. Once the level reaches depth,
 * nested objects are printed inline as placeholders instead of being opened, so depth 0 lists only
 * the top object's own members.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace PRIBELIO
{
    /// <summary>
    /// Writes an object's public fields and properties, and the items of its collections, as
    /// indented "name=value" lines, following members down to the given depth.
    /// </summary>
    internal static class ObjectDumper
    {
        public static void Write(object element, int depth, TextWriter log)
        {
            Write(element, depth, log, 0);
        }

        private static void Write(object element, int depth, TextWriter log, int level)
        {
            string indent = new string(' ', level * 2);
            // Strings are tested before IEnumerable so that a string is printed whole rather than
            // as its characters.
            if (element == null || element is string || element.GetType().IsPrimitive || element is Enum || element is DateTime || element is decimal)
            {
                log.WriteLine(indent + Format(element));
                return;
            }

            if (element is IEnumerable items)
            {
                int index = 0;
                foreach (object item in items)
                {
                    // An item prints inline when it is a value or the depth limit is reached;
                    // Format then shows "..." for a collection and "{ }" for any other object.
                    if (IsValue(item) || level >= depth)
                    {
                        log.WriteLine(indent + "[" + index + "]=" + Format(item));
                    }
                    else
                    {
                        log.WriteLine(indent + "[" + index + "]:");
                        Write(item, depth, log, level + 1);
                    }
                    index++;
                }
                return;
            }

            foreach (MemberInfo member in element.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                object value;
                if (member is FieldInfo field)
                {
                    value = field.GetValue(element);
                }
                else if (member is PropertyInfo property && property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    try
                    {
                        value = property.GetValue(element, null);
                    }
                    catch (Exception ex)
                    {
                        // A getter that throws is shown as its exception type name; being a
                        // string, it prints inline and the other members are still written.
                        value = "<" + ex.GetType().Name + ">";
                    }
                }
                else
                {
                    continue;
                }

                if (IsValue(value) || level >= depth)
                {
                    log.WriteLine(indent + member.Name + "=" + Format(value));
                }
                else
                {
                    log.WriteLine(indent + member.Name + ":");
                    Write(value, depth, log, level + 1);
                }
            }
        }

        private static bool IsValue(object o)
        {
            // Any struct counts as a value, so it is printed through its ToString instead of
            // having its members listed.
            return o == null || o is string || o is ValueType;
        }

        private static string Format(object o)
        {
            if (o == null)
            {
                return "null";
            }
            if (IsValue(o))
            {
                return o.ToString();
            }
            return o is IEnumerable ? "..." : "{ }";
        }
    }
}
