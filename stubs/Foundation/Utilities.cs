// Stand-in for the framework's small helpers (Fensanix.Foundation.Data, .Collections, .Utilities,
// .Reflection, .Resources): archive settings, the dictionary type, flag and date conversions, type
// names and embedded resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Fensanix.Foundation.Data
{
    /// <summary>
    /// Which data may be read: the current tables, the archive tables, or both.
    /// </summary>
    [Flags]
    public enum ArchiveUse
    {
        None = 0,
        Standard = 1,
        Archive = 2
    }

    /// <summary>
    /// The archive setting; archived rows live in tables of the same layout whose names end in _ARCH.
    /// </summary>
    public class ArchivingInfo
    {
        public static ArchivingInfo GI { get; } = new ArchivingInfo(ArchiveUse.Standard | ArchiveUse.Archive);

        private ArchivingInfo(ArchiveUse use)
        {
            Use = use;
        }

        public ArchiveUse Use { get; }

        /// <summary>
        /// The setting narrowed to the given use, such as where a record was loaded from.
        /// </summary>
        public ArchivingInfo Derive(ArchiveUse use)
        {
            return new ArchivingInfo(Use & use);
        }

        /// <summary>
        /// The table to read: the archive table when only the archive is used, else the current one.
        /// </summary>
        public string GetTableName(string table)
        {
            return Use == ArchiveUse.Archive ? table + "_ARCH" : table;
        }
    }
}

namespace Fensanix.Foundation.Collections
{
    /// <summary>
    /// The framework's dictionary type.
    /// </summary>
    public class PmxDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}

namespace Fensanix.Foundation.Utilities
{
    public static class ConversionExtensions
    {
        public static bool Has<T>(this T value, T flag) where T : struct, Enum
        {
            return value.HasFlag(flag);
        }

        /// <summary>
        /// A bound date edit text holds its value as yyyyMMdd.
        /// </summary>
        public static DateTime ConvertBoundEditTextValueToDate(this string value)
        {
            return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string ConvertDateToBoundEditTextValue(this DateTime value)
        {
            return value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// SBO keeps dates without a time of day.
        /// </summary>
        public static DateTime ConvertDateToSboDate(this DateTime value)
        {
            return value.Date;
        }
    }
}

namespace Fensanix.Foundation.Reflection
{
    public static class TypeExtensions
    {
        /// <summary>
        /// "Full.Type.Name, AssemblyName", as Type.GetType reads it back.
        /// </summary>
        public static string GetTypeAndAssemblyName(this Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }
    }
}

namespace Fensanix.Foundation.Resources
{
    public static class ResourceHelper
    {
        public static string ReadResourceContentAsString(Assembly assembly, string resourceName)
        {
            Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null) throw new FileNotFoundException("Resource not found: " + resourceName);
            using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
        }
    }
}
