/*
 * Logs a C-like layout of four types, as a debug aid. Reflection supplies each type's instance
 * fields, and Marshal.OffsetOf and Marshal.SizeOf give each field's offset and size. The gap
 * between one field's end and the next field's offset is printed as a padding array. Trailing
 * padding up to the full marshalled size is added at the end, and everything is written as one
 * Debug.Log message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;


public static class InspectPaddingMain
{
    public static void inspectPaddingMain()
    {
        // Every listed type must be marshallable and have at least one instance field, since
        // offsets, the Max over lines and the last-field lookup all assume so.
        Type[] types = new Type[] { typeof(Prop), typeof(PlatformExtraData), typeof(Node), typeof(ConnectionPoint) };

        var sb = new StringBuilder();
        foreach(var type in types)
        {
            sb.AppendLine($"struct {type.Name} // {sizeOf(type)}");
            sb.AppendLine("{");

            // Field order comes from GetFields. Padding is only meaningful when that order follows
            // increasing offsets, which the assert below checks.
            var fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

            var lines = new List<Line>();
            for (var index = 0; index < fields.Length; index++)
            {
                var field = fields[index];
                var text = $"  {field.FieldType.Name} {field.Name};";
                var line = new Line { text = text, field = field };

                // The gap is stored on the previous field's line. For example, a one-byte field at
                // offset 0 followed by a field at offset 4 gives a padding of 3, printed after the
                // first field.
                if (index != 0)
                {
                    var offset = (int)System.Runtime.InteropServices.Marshal.OffsetOf(type, fields[index].Name);
                    var prevOffset = (int)System.Runtime.InteropServices.Marshal.OffsetOf(type, fields[index - 1].Name) + sizeOf(fields[index - 1].FieldType);
                    lines[index - 1].padding = offset - prevOffset;

                    // A negative gap would mean overlapping or out-of-order fields, so it is
                    // treated as a hard failure.
                    SUtil.ReleaseAssert(lines[index - 1].padding >= 0);
                }
                lines.Add(line);
            }

            // Each declaration is padded to one space past the longest, so the offset comments
            // line up in one column.
            var maxLength = lines.Max(l => l.text.Length);
            for (var index = 0; index < fields.Length; index++)
                lines[index].text += new string(' ', maxLength + 1 - lines[index].text.Length);

            for (var index = 0; index < lines.Count; index++)
            {
                var offset = (int)System.Runtime.InteropServices.Marshal.OffsetOf(type, lines[index].field.Name);
                var length = sizeOf(lines[index].field.FieldType);
                var end = offset + length;
                // The offset, size and end are printed right-aligned to three characters, for
                // example "//   4 +   4 =   8".
                sb.AppendLine(lines[index].text + $"// {offset,3} + {length,3} = {end,3}");

                if (lines[index].padding > 0)
                    sb.AppendLine($"  byte pad[{lines[index].padding}];");
            }

            // For example, a 12-byte type whose last field ends at 9 gets a trailing padding of 3.
            var finalPadding = sizeOf(type) - ((int)System.Runtime.InteropServices.Marshal.OffsetOf(type, fields[fields.Length - 1].Name) + sizeOf(fields[fields.Length - 1].FieldType));
            if (finalPadding > 0)
                sb.AppendLine($"  byte pad[{finalPadding}];");

            // The doubled braces give a single closing brace in the interpolated string.
            sb.AppendLine($"}}\n\n");
        }

        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Marshal.SizeOf rejects enum types, so an enum is measured by its underlying integer type.
    /// </summary>
    static int sizeOf(Type type)
    {
        if (type.IsEnum)
            return sizeOf(Enum.GetUnderlyingType(type));
        return System.Runtime.InteropServices.Marshal.SizeOf(type);
    }

    /// <summary>
    /// One printed field: its declaration text, its FieldInfo, and the padding bytes that follow
    /// it.
    /// </summary>
    class Line
    {
        public string text;
        public System.Reflection.FieldInfo field;
        public int padding;
    }
}
