// Stand-in for the framework's table and business-object definitions (Fensanix.Foundation.Data.Sbo
// .Attributes, .BusinessObjects.Definitions[.Tables]): the attributes that describe user tables, fields
// and objects, and the column sets that tables inherit.
using System;
using System.Collections.Generic;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions
{
    public enum SboFieldType
    {
        db_Alpha
    }

    public enum SboFieldSubType
    {
        Default
    }

    public enum SboUserTableType
    {
        MasterData
    }
}

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions.Tables
{
    /// <summary>
    /// The built-in columns of a master-data user table.
    /// </summary>
    public class SboUserTableMasterDataColumns
    {
        public const string Code = "Code";
        public const string Name = "Name";
    }

    /// <summary>
    /// The standard columns of a table keyed by an auto-numbered InternalKey (version 2 layout).
    /// </summary>
    public static class PmxDataInternalKeyColumnsV2Table
    {
        /// <summary>
        /// Name and SQL definition of each column, in table order.
        /// </summary>
        public static readonly KeyValuePair<string, string>[] ColumnDefinitions =
        {
            new KeyValuePair<string, string>(Columns.InternalKey, "INT AUTO_INCREMENT PRIMARY KEY"),
            new KeyValuePair<string, string>(Columns.Canceled, "CHAR(1) NOT NULL DEFAULT 'N'"),
            new KeyValuePair<string, string>(Columns.UserSign, "INT"),
            new KeyValuePair<string, string>(Columns.CreateDateTime, "DATETIME"),
            new KeyValuePair<string, string>(Columns.UpdateDateTime, "DATETIME"),
            new KeyValuePair<string, string>(Columns.Version, "INT NOT NULL DEFAULT 1")
        };

        public class Columns
        {
            public const string InternalKey = "InternalKey";
            public const string Canceled = "Canceled";
            public const string UserSign = "UserSign";
            public const string CreateDateTime = "CreateDateTime";
            public const string UpdateDateTime = "UpdateDateTime";
            public const string Version = "Version";
        }
    }
}

namespace Fensanix.Foundation.Data.Sbo.Attributes
{
    /// <summary>
    /// The table of a business object or user table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SboTableDefinitionAttribute : Attribute
    {
        public SboTableDefinitionAttribute(string tableName)
        {
            TableName = tableName;
        }

        public SboTableDefinitionAttribute(string tableName, string description, SboUserTableType tableType)
            : this(tableName)
        {
            Description = description;
            TableType = tableType;
        }

        public string TableName { get; }
        public string Description { get; }
        public SboUserTableType TableType { get; }
    }

    /// <summary>
    /// The column that a property maps to; a user field (U_) unless IsUserField is false.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SboColumnDefinitionAttribute : Attribute
    {
        public SboColumnDefinitionAttribute(string name)
        {
            Name = name;
        }

        public SboColumnDefinitionAttribute(string name, string description, SboFieldType fieldType)
            : this(name)
        {
            Description = description;
            FieldType = fieldType;
        }

        public SboColumnDefinitionAttribute(string name, string description, SboFieldType fieldType, int size, SboFieldSubType subType)
            : this(name, description, fieldType)
        {
            Size = size;
            SubType = subType;
        }

        public string Name { get; }
        public string Description { get; }
        public SboFieldType FieldType { get; }
        public int Size { get; }
        public SboFieldSubType SubType { get; }
        public bool IsUserField { get; set; } = true;
        public bool IsPrimaryKey { get; set; }
        public bool CanBeNull { get; set; } = true;
    }

    /// <summary>
    /// The user-defined object registered on a user table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SboUserDefinedObjectAttribute : Attribute
    {
        public SboUserDefinedObjectAttribute(string tableName, string name)
        {
            TableName = tableName;
            Name = name;
        }

        public string TableName { get; }
        public string Name { get; }
        public bool CanCreateDefaultForm { get; set; }
        public bool CanFind { get; set; }
        public bool EnableEnhancedForm { get; set; }
    }

    /// <summary>
    /// A field of the user-defined object: shown on its default form, and optionally a find column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SboUserDefinedObjectFieldAttribute : Attribute
    {
        public SboUserDefinedObjectFieldAttribute(bool formColumn, bool findColumn = false)
        {
            FormColumn = formColumn;
            FindColumn = findColumn;
        }

        public bool FormColumn { get; }
        public bool FindColumn { get; }
    }

    /// <summary>
    /// Names the columns class that the documentation generator describes for a table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SboCertificationDocGenColumnDescrAttribute : Attribute
    {
        public SboCertificationDocGenColumnDescrAttribute(Type columnsType)
        {
            ColumnsType = columnsType;
        }

        public Type ColumnsType { get; }
    }
}
