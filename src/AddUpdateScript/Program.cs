/*
 * Creates or updates the database objects described by the Dordavan definition classes, then
 * exits. Main sets console logging to WARN, runs Execute, and logs any exception instead of
 * letting it escape. Execute works in two phases. Inside a transaction scope it opens an
 * SboConnection and adds or updates a user-defined table and object from an attribute-annotated
 * class. After that scope is disposed, it opens a SQL connection and creates or updates a plain
 * table with its views and procedures. The other private helpers insert or update single records,
 * run embedded SQL resources and rewrite SQL text for HANA or MSSQL.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Transactions;
using Fensanix.Foundation.Data;
using Fensanix.Foundation.Data.DbClient;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Reflection;
using Fensanix.Foundation.Resources;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.Providers;
using Fensanix.Sbo.Logex.Dordavan;
using Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions;
using Fensanix.Sbo.Logex.Dordavan.BusinessObjects.Definitions.Tables;

namespace AddUpdateScript
{
    class Program
    {
        /// <summary>
        /// Logger named after the declaring type, Program, which is found by reflection. Main's
        /// catch block writes through it, and the SQL script helpers pass it on to RunSqlScript.
        /// </summary>
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Connection settings read by both phases of Execute. The same string goes to
        /// SboConnection and to PmxDbConnectionSql, so a change here moves both phases to another
        /// database.
        /// </summary>
        private static string CONNECTION_STRING =
            "Server=dbserver.example;CompanyDB=SBODemo_US_64;ExtraDb=PMX_SBODemo_US_64;UseTrusted=False;DbUserName=sa;DbPassword=<db-password>;UserName=manager;Password=<password>;Pooling=True;MinPoolSize=2;MaxPoolSize=10;ServerType=MSSQL2008;DBCultureInfo=en-US;LicenseServer=localhost:30000";

        static void Main(string[] args)
        {
            try
            {
                // Console logging is set to WARN before any database work, so errors logged by
                // Execute or by library calls appear on the console.
                LogProvider.SetConsoleAppender("WARN");
               
                Execute();
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message and swallowed, so the process ends
                // normally even when setup failed; the log output is the only sign of the failure.
                s_log.Error("", ex);
            }
            // Under a debugger the console waits for Enter so the output stays readable; without
            // one the program exits at once.
            if (Debugger.IsAttached)
            {
                Console.WriteLine("Press <Enter>");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// The two phases are not one transaction. If the second phase fails, the table and object
        /// from the first phase stay committed, because the scope has already been completed and
        /// disposed.
        /// </summary>
        private static void Execute()
        {
            
                // Work that enlists in this scope commits only if ts.Complete is reached. Any
                // exception skips that call, and disposing the scope then rolls the work back.
                using (TransactionScope ts = PmxDbConnection.GetNewTransactionScope())
                {
                    using (var conn = new SboConnection(CONNECTION_STRING))
                    {
                        conn.Open();
                        Console.WriteLine("Connection is open to database");
                        // Updater bound to the open SboConnection; both calls below take the same
                        // definition class.
                        PmxDbVersionUpdaterProvider dbVersionUpdater = new PmxDbVersionUpdaterProvider(conn);

                        // The table is added or updated before the user-defined object that the
                        // same class describes.
                        dbVersionUpdater.AddUpdateUserDefinedTable(typeof(PmxBlockChangeQualityStatusDordavan));
                        dbVersionUpdater.AddUpdateUserDefinedObject(typeof(PmxBlockChangeQualityStatusDordavan));
                        Console.WriteLine("Creating UDFs");
                    }
                    // Reached only if both calls returned without exception; it marks the scope to
                    // commit when it is disposed.
                    ts.Complete();
                }

                // Opened only after the transaction scope above is disposed, which matches the
                // NotInTransaction table call below.
                using (PmxDbConnectionSql conn = new PmxDbConnectionSql(CONNECTION_STRING, true))
                {
                    conn.Open();
                    Console.WriteLine("Connection is open to database");
                    Console.WriteLine("Creating Tables");
                    
                    // Creates or updates PMX_DORDAVAN_LWOWR from its definition class. The flag
                    // value is the union of VIEWS, SPS and PROCS.
                    conn.DbTool.CreateUpdateTableNotInTransaction(typeof(PmxDordavanLinkWeighOrderWeighRoomTable), DbTool.TableParts.VIEWS | DbTool.TableParts.SPS | DbTool.TableParts.PROCS);

                    Console.WriteLine("Creating Views");

                    Console.WriteLine("Creating Extensions");
                }

            Console.WriteLine("Done ...");
        }

        /// <summary>
        /// Insert-or-update of one extension record keyed by code. An existing record is loaded and
        /// overwritten; a missing one is created with that code. Name, type code and the type's
        /// name with its assembly are set in both cases.
        /// </summary>
        private static void AddUpdateExtension(string code, string name, Type type, string extensionTypeCode, PmxDbConnectionSql conn)
        {
            PmxExtensionProvider prov = new PmxExtensionProvider(conn);
            PmxExtension extension = null;
            try
            {
                bool isNew = false;
                extension = prov.GetBO(code);
                if (extension == null)
                {
                    isNew = true;
                    extension = prov.GetNewBO();
                    extension.Code = code;
                }

                extension.Name = name;
                extension.ExtensionTypeCode = extensionTypeCode;
                extension.Type = type.GetTypeAndAssemblyName();
                if (isNew) prov.AddBO(extension);
                else
                    prov.UpdateBO(extension);
            }
            finally
            {
                // Disposes the business object on success and on exception. The null check covers
                // GetBO or GetNewBO throwing before extension was set.
                extension?.Dispose();
            }
        }

        /// <summary>
        /// Creates or updates a workflow script by name and compiles its source from
        /// sourceFilePath. ExecutionType is written only once the script object has been obtained.
        /// </summary>
        private static void AddUpdateWorkflowScript(string executionType, string name, string sourceFilePath, PmxDbConnectionSql sqlConn)
        {
            PmxWorkflow lWorkflow = new PmxWorkflowProvider(sqlConn).GetWorkflowByName(name);
            PmxWorkflowScriptProvider scriptProvider = new PmxWorkflowScriptProvider(sqlConn);
            PmxWorkflowScript script = null;
            if (lWorkflow == null)
            {
                // No workflow has this name, so a new script is created and added before its
                // source is compiled below.
                script = scriptProvider.GetNewBO();
                script.Name = name;
                scriptProvider.AddBO(script);
            }
            else if (lWorkflow.ObjType == "PMX_WFSC")
            {
                // The workflow's InternalKey serves as the script key, but only for workflows
                // whose ObjType is PMX_WFSC.
                script = scriptProvider.GetBO(lWorkflow.InternalKey);
            }
            // Null when a workflow of this name exists with any other ObjType; in that case
            // nothing is written.
            if (script != null)
            {
                script.ExecutionType = executionType;
                scriptProvider.UpdateSourceFromFileAndCompile(script, sourceFilePath, sqlConn);
            }
        }

        /// <summary>
        /// Reads an embedded resource from the assembly that holds SboCommands, named by the
        /// Scripts.Tables prefix followed by tableScript. Its text then runs on conn, with logging
        /// through s_log.
        /// </summary>
        private static void RunTableSqlScript(string tableScript, PmxDbConnection conn)
        {
            string query = ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), "Fensanix.Sbo.Logex.TemplateCustomProject.Scripts.Tables." + tableScript);
            Fensanix.Foundation.Data.Sbo.Utilities.SboRecordsetHelper.RunSqlScript(s_log, query, conn);
        }

        /// <summary>
        /// Forwards every given definition type to the user field provider in a single call.
        /// </summary>
        private static void AddUpdateUserFieldsNotInTransaction(SboConnection conn, params System.Type[] types)
        {
            new SboUserFieldMDProvider(conn).AddUpdateUserFields(types);
        }

        /// <summary>
        /// Insert-or-update of a report type by code. Code, Name and Locked = true are written in
        /// both branches, so an existing report type is left locked after this call.
        /// </summary>
        private static void AddUpdateReportType(SboConnection conn, string code, string name)
        {
            PmxReportType repType = null;
            try
            {
                PmxReportTypeProvider prov = new PmxReportTypeProvider(conn);
                bool isNew = false;
                repType = prov.GetBO(code);
                if (repType == null)
                {
                    repType = prov.GetNewBO();
                    isNew = true;
                }

                repType.Name = name;
                repType.Code = code;
                repType.Locked = true;
                if (isNew) prov.AddBO(repType);
                else prov.UpdateBO(repType);
            }
            finally
            {
                // Disposes the business object whether the save succeeded or threw. repType is
                // still null if the provider or GetBO threw.
                if (repType != null)
                {
                    repType.Dispose();
                    repType = null;
                }
            }
        }

        /// <summary>
        /// Same as RunTableSqlScript, but reads from the Scripts.StoredProcedures resource folder.
        /// </summary>
        private static void RunStoredProcedureSqlScript(string spScript, PmxDbConnection conn)
        {
            string query = ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), "Fensanix.Sbo.Logex.TemplateCustomProject.Scripts.StoredProcedures." + spScript);
            Fensanix.Foundation.Data.Sbo.Utilities.SboRecordsetHelper.RunSqlScript(s_log, query, conn);
        }
        /// <summary>
        /// Rewrites SQL text for the server type of conn. On HANA it fills the schema placeholder,
        /// keeps only HANA blocks, turns ISNULL( into IFNULL( and renames @ parameters. On MSSQL it
        /// keeps only MSSQL blocks. Text outside the blocks is left as it is.
        /// </summary>
        private static string PreprocessSqlScript(string query, PmxDbConnection conn)
        {
            string dbType;
            int pos;

            if (conn.ConnectionStringObject.ServerType == SboServerType.dst_HANADB)
            {
                dbType = "HANA";
                // The placeholder becomes the schema name wrapped in double quotes; a schema named
                // S is written as "S".
                query = query.Replace("{DB-SCHEMA}", "\"" + conn.ConnectionStringObject.CompanyDBSchema.SchemaName + "\"");
            }
            else
            {
                dbType = "MSSQL";
            }

            // process <?DB:(MSSQL|HANA) ... ?> definition
            // for proper database
            pos = query.IndexOf("--<?DB:");
            // A block whose tag equals dbType keeps its body and loses both markers. A block with
            // any other tag is dropped together with its body. An opening marker with no later
            // --?> ends the loop and stays in the text.
            while (pos >= 0)
            {
                int pos2 = query.IndexOf("--?>", pos);
                if (pos2 < 0) break;
                // if valid database type
                if (query.Substring(pos + "--<?DB:".Length, dbType.Length) == dbType)
                {
                    // remove comments
                    query = query.Substring(0, pos)
                        + query.Substring(pos + "--<?DB:".Length + dbType.Length,
                                    pos2 - pos - "--<?DB:".Length - dbType.Length)
                        + query.Substring(pos2 + "--?>".Length);
                    pos2 -= "--<?DB:".Length + dbType.Length + "--?>".Length;
                }
                else
                {
                    // remove all
                    query = query.Substring(0, pos) + query.Substring(pos2 + "--?>".Length);
                    // The dropped block started at pos, so the next search starts there. For
                    // example, on MSSQL the text A--<?DB:HANA X--?>B becomes AB, and the search
                    // resumes at index 1.
                    pos2 = pos;
                }
                pos = query.IndexOf("--<?DB:", pos2);
            }
            // HANA: replace ISNULL by IFNULL
            if (conn.ConnectionStringObject.ServerType == SboServerType.dst_HANADB)
            {
                // The match is case-insensitive, so isnull(, IsNull( and ISNULL( all become the
                // upper-case IFNULL(.
                pos = query.IndexOf("ISNULL(", StringComparison.OrdinalIgnoreCase);
                while (pos >= 0)
                {
                    int pos2 = pos + "ISNULL(".Length;
                    query = query.Substring(0, pos) + "IFNULL(" + query.Substring(pos2);
                    // Both function names are seven characters long, so pos2 points just past the
                    // replaced text.
                    pos = query.IndexOf("ISNULL(", pos2, StringComparison.OrdinalIgnoreCase);
                }

                // prefix parameter variable names for Hana with:
                // p_ => i_ or e_
                pos = query.IndexOf("@");
                // Each @ directly followed by a letter and not preceded by a double quote is
                // replaced by p_. For example, @DocEntry becomes p_DocEntry, while @1 and an @
                // right after a quote stay as they are.
                while (pos >= 0)
                {
                    if (query[pos - 1] != '\"' && Char.IsLetter(query[pos + 1]))
                    {
                        query = query.Substring(0, pos) + "p_" + query.Substring(pos + 1);
                    }
                    // After a replacement, pos + 2 is the letter after p_; without one, the search
                    // skips the character after the @.
                    pos = query.IndexOf("@", pos + 2);
                }
            }

            return query;
        }
    }
}
