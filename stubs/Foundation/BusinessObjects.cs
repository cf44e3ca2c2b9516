// Stand-in for the framework's business objects and providers (Fensanix.Foundation.Data.Sbo
// .BusinessObjects, .Providers): objects mapped to table rows through their attributes, and the DI
// API's creation of user tables, fields and objects, kept in the stand-in's metadata tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions.Tables;
using Fensanix.Foundation.Data.Sbo.Providers.Generics;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects
{
    public enum PmxDocumentStatus
    {
        Open,
        Closed
    }

    /// <summary>
    /// A business object loaded from a table row; the row's raw values stay readable by column name
    /// until the object is disposed.
    /// </summary>
    public abstract class PmxBusinessObject : IDisposable
    {
        internal Dictionary<string, object> Values { get; private set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string fieldName]
        {
            get { object value; return Values.TryGetValue(fieldName, out value) ? value : null; }
        }

        public void Dispose()
        {
            Values = null;
        }
    }

    /// <summary>
    /// A business object keyed by an auto-numbered InternalKey.
    /// </summary>
    public class PmxDataInternalKey : PmxBusinessObject
    {
        [SboColumnDefinition("InternalKey", IsUserField = false, IsPrimaryKey = true)]
        public int? InternalKey { get; set; }
    }
}

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects.Convertors
{
    /// <summary>
    /// Maps a document status to its column code and back: Open is "O", Closed is "C".
    /// </summary>
    public class PmxDocumentStatusConvertor
    {
        public object ConvertBOPropertyToColumn(object value)
        {
            return (PmxDocumentStatus)value == PmxDocumentStatus.Closed ? "C" : "O";
        }

        public object ConvertColumnToBOProperty(object value)
        {
            return (string)value == "C" ? PmxDocumentStatus.Closed : PmxDocumentStatus.Open;
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.Providers.Generics
{
    /// <summary>
    /// Loads and stores business objects through the [SboTableDefinition] of their class and the
    /// [SboColumnDefinition] of their properties; a key property left null is numbered by the database.
    /// </summary>
    public static class PmxInternalBusinessObjectHelper
    {
        /// <summary>
        /// Appends to result up to maxRows objects of the type's table that match the where clause, in
        /// the given order; forUpdate locks their rows until the transaction ends.
        /// </summary>
        public static void GetBOsByWhereClause<T>(ILog log, PmxDbConnection conn, Type boType, string whereClause, string orderByClause, int maxRows, bool forUpdate, List<T> result)
        {
            string sql = "SELECT * FROM " + SqlCommandHelper.EscapeName(TableName(boType))
                + (string.IsNullOrWhiteSpace(whereClause) ? "" : " WHERE " + whereClause)
                + (string.IsNullOrWhiteSpace(orderByClause) ? "" : " ORDER BY " + orderByClause)
                + (maxRows > 0 ? " LIMIT " + maxRows : "")
                + (forUpdate ? " FOR UPDATE" : "");
            log.Debug(sql);
            result.AddRange(Load(conn, boType, sql).Cast<T>());
        }

        internal static string TableName(Type boType)
        {
            return boType.GetCustomAttribute<SboTableDefinitionAttribute>().TableName;
        }

        internal static List<PmxBusinessObject> Load(PmxDbConnection conn, Type boType, string sql, params object[] args)
        {
            var result = new List<PmxBusinessObject>();
            using (var reader = conn.Command(sql, args).ExecuteReader())
            {
                while (reader.Read())
                {
                    var bo = (PmxBusinessObject)Activator.CreateInstance(boType);
                    for (int i = 0; i < reader.FieldCount; i++) bo.Values[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    foreach (var column in Columns(boType))
                    {
                        object value = bo[column.Key.Name];
                        Type type = Nullable.GetUnderlyingType(column.Value.PropertyType) ?? column.Value.PropertyType;
                        column.Value.SetValue(bo, value == null ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                    }
                    result.Add(bo);
                }
            }
            return result;
        }

        internal static void Insert(PmxDbConnection conn, string table, PmxBusinessObject bo)
        {
            var columns = Columns(bo.GetType()).Where(c => c.Value.GetValue(bo) != null).ToList();
            conn.Execute("INSERT INTO " + SqlCommandHelper.EscapeName(table)
                + " (" + string.Join(", ", columns.Select(c => SqlCommandHelper.EscapeName(c.Key.Name))) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")",
                columns.Select(c => c.Value.GetValue(bo)).ToArray());
            var autoKey = Columns(bo.GetType()).FirstOrDefault(c => c.Key.IsPrimaryKey && c.Value.GetValue(bo) == null);
            if (autoKey.Value != null) autoKey.Value.SetValue(bo, Convert.ToInt32(conn.Scalar("SELECT LAST_INSERT_ID()")));
        }

        internal static void Update(PmxDbConnection conn, string table, PmxBusinessObject bo)
        {
            var values = Columns(bo.GetType()).Where(c => !c.Key.IsPrimaryKey).ToList();
            var keys = Columns(bo.GetType()).Where(c => c.Key.IsPrimaryKey).ToList();
            conn.Execute("UPDATE " + SqlCommandHelper.EscapeName(table)
                + " SET " + string.Join(", ", values.Select((c, i) => SqlCommandHelper.EscapeName(c.Key.Name) + " = @p" + i))
                + " WHERE " + string.Join(" AND ", keys.Select((c, i) => SqlCommandHelper.EscapeName(c.Key.Name) + " = @p" + (values.Count + i))),
                values.Concat(keys).Select(c => c.Value.GetValue(bo)).ToArray());
        }

        internal static string KeyColumn(Type boType)
        {
            return Columns(boType).First(c => c.Key.IsPrimaryKey).Key.Name;
        }

        private static IEnumerable<KeyValuePair<SboColumnDefinitionAttribute, PropertyInfo>> Columns(Type boType)
        {
            return boType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.IsDefined(typeof(SboColumnDefinitionAttribute)))
                .Select(p => new KeyValuePair<SboColumnDefinitionAttribute, PropertyInfo>(p.GetCustomAttribute<SboColumnDefinitionAttribute>(), p));
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.Providers
{
    /// <summary>
    /// Gets, adds and updates the business objects of one class by key.
    /// </summary>
    public abstract class PmxBusinessObjectProvider<T> where T : PmxBusinessObject, new()
    {
        protected PmxBusinessObjectProvider(PmxDbConnection connection)
        {
            Connection = connection;
        }

        protected PmxDbConnection Connection { get; }

        public T GetBO(object key)
        {
            return GetBOs(SqlCommandHelper.EscapeName(PmxInternalBusinessObjectHelper.KeyColumn(typeof(T))) + " = @p0", key).FirstOrDefault();
        }

        public T GetNewBO()
        {
            return new T();
        }

        public void AddBO(T bo)
        {
            PmxInternalBusinessObjectHelper.Insert(Connection, PmxInternalBusinessObjectHelper.TableName(typeof(T)), bo);
        }

        public void UpdateBO(T bo)
        {
            PmxInternalBusinessObjectHelper.Update(Connection, PmxInternalBusinessObjectHelper.TableName(typeof(T)), bo);
        }

        /// <summary>
        /// The objects of the table whose rows match the condition (arguments @p0, @p1, ...).
        /// </summary>
        protected List<T> GetBOs(string condition, params object[] args)
        {
            return GetBOsFrom<T>(PmxInternalBusinessObjectHelper.TableName(typeof(T)), condition, args);
        }

        /// <summary>
        /// The objects of a table of the same layout whose rows match the condition.
        /// </summary>
        protected List<TBO> GetBOsFrom<TBO>(string table, string condition, params object[] args) where TBO : PmxBusinessObject
        {
            return PmxInternalBusinessObjectHelper.Load(Connection, typeof(TBO),
                "SELECT * FROM " + SqlCommandHelper.EscapeName(table) + " WHERE " + condition, args).Cast<TBO>().ToList();
        }
    }

    /// <summary>
    /// Creates or updates user tables and user-defined objects, as the DI API does: outside any
    /// transaction, recorded in the metadata tables OUTB and OUDO/UDO1.
    /// </summary>
    public class PmxDbVersionUpdaterProvider
    {
        private readonly SboConnection m_connection;

        public PmxDbVersionUpdaterProvider(SboConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// The master-data table (Code as key, Name) of the [SboTableDefinition], then its user fields.
        /// </summary>
        public void AddUpdateUserDefinedTable(Type definition)
        {
            var table = definition.GetCustomAttribute<SboTableDefinitionAttribute>();
            using (PmxDbConnection di = m_connection.OpenNotInTransaction())
            {
                di.DbTool.CreateOrAlterTable(table.TableName, new[]
                {
                    new KeyValuePair<string, string>(SboUserTableMasterDataColumns.Code, "VARCHAR(50) NOT NULL PRIMARY KEY"),
                    new KeyValuePair<string, string>(SboUserTableMasterDataColumns.Name, "VARCHAR(100)")
                });
                di.Execute("INSERT INTO OUTB (TableName, Descr, ObjectType) VALUES (@p0, @p1, @p2) ON DUPLICATE KEY UPDATE Descr = @p1, ObjectType = @p2",
                    table.TableName, table.Description, table.TableType.ToString());
            }
            new SboUserFieldMDProvider(m_connection).AddUpdateUserFields(definition);
        }

        /// <summary>
        /// Registers the [SboUserDefinedObject] on its user table, which must exist, with the fields
        /// marked [SboUserDefinedObjectField].
        /// </summary>
        public void AddUpdateUserDefinedObject(Type definition)
        {
            var udo = definition.GetCustomAttribute<SboUserDefinedObjectAttribute>();
            string code = udo.TableName.TrimStart('@');
            using (PmxDbConnection di = m_connection.OpenNotInTransaction())
            {
                if (Convert.ToInt32(di.Scalar("SELECT COUNT(*) FROM OUTB WHERE TableName = @p0", udo.TableName)) == 0)
                {
                    throw new InvalidOperationException("User table " + udo.TableName + " does not exist");
                }
                di.Execute("INSERT INTO OUDO (Code, Name, TableName, CanDefForm, CanFind, EnhancedForm) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)"
                    + " ON DUPLICATE KEY UPDATE Name = @p1, TableName = @p2, CanDefForm = @p3, CanFind = @p4, EnhancedForm = @p5",
                    code, udo.Name, udo.TableName, YesNo(udo.CanCreateDefaultForm), YesNo(udo.CanFind), YesNo(udo.EnableEnhancedForm));
                di.Execute("DELETE FROM UDO1 WHERE Code = @p0", code);
                foreach (PropertyInfo property in definition.GetProperties())
                {
                    var field = property.GetCustomAttribute<SboUserDefinedObjectFieldAttribute>();
                    if (field == null) continue;
                    di.Execute("INSERT INTO UDO1 (Code, ColAlias, FindCol, FormCol) VALUES (@p0, @p1, @p2, @p3)",
                        code, property.GetCustomAttribute<SboColumnDefinitionAttribute>().Name, YesNo(field.FindColumn), YesNo(field.FormColumn));
                }
            }
        }

        private static string YesNo(bool value)
        {
            return value ? "Y" : "N";
        }
    }

    /// <summary>
    /// Creates or updates the user fields that a type declares on its table, recorded in CUFD.
    /// </summary>
    public class SboUserFieldMDProvider
    {
        private readonly SboConnection m_connection;

        public SboUserFieldMDProvider(SboConnection connection)
        {
            m_connection = connection;
        }

        public void AddUpdateUserFields(params Type[] types)
        {
            using (PmxDbConnection di = m_connection.OpenNotInTransaction())
            {
                foreach (Type type in types)
                {
                    string table = type.GetCustomAttribute<SboTableDefinitionAttribute>().TableName;
                    var fields = type.GetProperties()
                        .Select(p => p.GetCustomAttribute<SboColumnDefinitionAttribute>())
                        .Where(c => c != null && c.IsUserField).ToList();
                    // db_Alpha, the one field type, is text of the field's size.
                    di.DbTool.CreateOrAlterTable(table, fields.Select(f => new KeyValuePair<string, string>(f.Name, "VARCHAR(" + f.Size + ")")));
                    foreach (SboColumnDefinitionAttribute field in fields)
                    {
                        di.Execute("INSERT INTO CUFD (TableID, AliasID, Descr, TypeID, EditType, EditSize) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)"
                            + " ON DUPLICATE KEY UPDATE Descr = @p2, TypeID = @p3, EditType = @p4, EditSize = @p5",
                            table, field.Name, field.Description, field.FieldType.ToString(), field.SubType.ToString(), field.Size);
                    }
                }
            }
        }
    }
}
