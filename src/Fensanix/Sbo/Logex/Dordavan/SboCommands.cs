/*
 * Builds SQL text for the link table PMX_DORDAVAN_LWOWR, which ties a weigh order document entry
 * to weighing room codes. Each method takes a DbTool, starts a fresh query builder from it, and
 * returns the finished text without running it. The two read queries list either every weighing
 * room with an active PmxSlocTable row, flagged for the given order, or only the linked codes. The
 * write queries insert one link or delete a set of links for one order. docEntry is always passed
 * as a string and written as a string literal.
 */
using System.Collections.Generic;
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Data.SqlClient.QueryBuilder;
using Fensanix.Foundation.Resources;
using Fensanix.Sbo.Logex.Data.BusinessObjects.Definitions;
using Fensanix.Sbo.Logex.Data.BusinessObjects.Definitions.Tables;
using Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions.Tables;

namespace Fensanix.Sbo.Logex.Dordavan
{
    public static class SboCommands
    {
        #region Weighroom commands
        /// <summary>
        /// Returns one row per weighing room whose PmxSlocTable row with the same code is active,
        /// with rows numbered in weighing room code order. The docEntry test sits in the ON clause
        /// of the left join, so rooms without a link for that order still appear, with a null
        /// InternalKey and IsActive 'N'. Example: if rooms A and B are active and only B is linked
        /// to order 5, the result is A with row 1 and 'N', and B with row 2 and 'Y'.
        /// </summary>
        public static string GetQueryGetLinkedWeighRooms(string docEntry, DbTool dbTool)
        {
            // The cast relies on the builder's conversion to its SQL text.
            return (string)dbTool.GetQueryBuilder()
                .Select
                   .EscTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.InternalKey)
                   .Comma
                   .AppendFormat("ROW_NUMBER() over (ORDER BY {0})  as '{1}'",
                                 SqlCommandHelper.EscapeTableColumnName(PmxWeighingRoomTable.NAME, PmxWeighingRoomTable.Columns.Code),
                                 DualModeTableConstants.Columns.LineNum.NAME)
                   .Comma
                   .EscTableColumnName(PmxWeighingRoomTable.NAME, PmxWeighingRoomTable.Columns.Code)
                   .Comma
                   .EscTableColumnName(PmxWeighingRoomTable.NAME, PmxWeighingRoomTable.Columns.Name)
                   .Comma
                   .AppendFormat("case when {0} is null then 'N' else 'Y' end  as '{1}'",
                                 SqlCommandHelper.EscapeTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighingRoomCode.NAME),
                                 "IsActive")
               .From
                   .EscTableName(PmxWeighingRoomTable.NAME).WithNoLock
               .Join
                   .EscTableName(PmxSlocTable.NAME).WithNoLock
               .On
                   .EscTableColumnName(PmxSlocTable.NAME, PmxSlocTable.Columns.Code)
                   .Eq
                   .EscTableColumnName(PmxWeighingRoomTable.NAME, PmxWeighingRoomTable.Columns.Code)
                   .CRLF.And
                   .EscTableColumnName(PmxSlocTable.NAME, PmxSlocTable.Columns.IsActive)
                   .Eq
                   .Append(SqlCommandHelper.FormatColumnValue(PmxConstants.YES, dbTool.CultureInfo))
               .CRLF.LeftJoin
                   .EscTableName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME).WithNoLock
               .On
                   .EscTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighingRoomCode.NAME)
                   .Eq
                   .EscTableColumnName(PmxWeighingRoomTable.NAME, PmxWeighingRoomTable.Columns.Code)
                   .And
                   .EscTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighOrderDocEntry.NAME)
                   .Eq
                   .String_(docEntry);
        }

        /// <summary>
        /// Returns only the weighing room codes linked to docEntry, one row per link row, without
        /// the active location filter.
        /// </summary>
        public static string GetQueryGetLinkedWeighRoomsForDocEntry(string docEntry, DbTool dbTool)
        {
            return (string)dbTool.GetQueryBuilder()
                .Select
                   .EscTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighingRoomCode.NAME)
               .From
                   .EscTableName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME).WithNoLock
               .Where
                   .EscTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighOrderDocEntry.NAME)
                   .Eq
                   .String_(docEntry);
        }

        /// <summary>
        /// Builds INSERT INTO with a SELECT of literal values: Canceled NO, UserSign 1, GETDATE()
        /// for both dates unquoted, Version '1', then the two keys. Single quotes in docEntry and
        /// code are doubled before quoting, so a code O'K is written as 'O''K'. The column list and
        /// the value list must stay in the same order.
        /// </summary>
        public static string GetQueryAddWeighRoomLinks(string docEntry, string code, DbTool dbTool)
        {
            return dbTool.GetQueryBuilder()
                .InsertInto
                    .CRLF
                    .EscTableName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME)
                    .Append("(")
                    .EscColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.Columns.Canceled)
                    .Comma
                    .EscColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.Columns.UserSign)
                    .Comma
                    .EscColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.Columns.CreateDateTime)
                    .Comma
                    .EscColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.Columns.UpdateDateTime)
                    .Comma
                    .EscColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.Columns.Version)
                    .Comma
                    .EscColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighOrderDocEntry.NAME)
                    .Comma
                    .EscColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighingRoomCode.NAME)
                    .Append(" )")
                .CRLF.Select
                    .AppendFormat("'{0}',{1},{2},{3},'{4}','{5}','{6}'", PmxConstants.NO, 1, "GETDATE()", "GETDATE()", "1", docEntry?.Replace("'", "''"), code?.Replace("'", "''")).ToString();
        }

        /// <summary>
        /// Deletes the links of docEntry whose weighing room code is in codes; links of the same
        /// order with other codes stay. The codes are formatted by a second builder's AsOwnType and
        /// wrapped in parentheses for IN.
        /// </summary>
        public static string GetQueryDeleteWeighRoomLinks(string docEntry, List<string> codes, DbTool dbTool)
        {
            return (string)dbTool.GetQueryBuilder()
                .DeleteFrom
                   .CRLF.EscTableName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME)
                .Where
                     .EscTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighingRoomCode.NAME)
                     .In
                     .Append("(").Append(dbTool.GetQueryBuilder().AsOwnType(codes)).Append(")")
                     .And.EscTableColumnName(PmxDordavanLinkWeighOrderWeighRoomTable.NAME, PmxDordavanLinkWeighOrderWeighRoomTable.Columns.WeighOrderDocEntry.NAME)
                     .Eq.String_(docEntry);
        }
        #endregion
    }
}
