// Stand-in for the Logex add-on's providers (Fensanix.Sbo.Logex.Data.Providers): they read and write
// the Logex business objects in the stand-in database.
using System.IO;
using System.Linq;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Sbo.Logex.Data.BusinessObjects;

namespace Fensanix.Sbo.Logex.Data.Providers
{
    public class PmxExtensionProvider : PmxBusinessObjectProvider<PmxExtension>
    {
        public PmxExtensionProvider(PmxDbConnection connection) : base(connection) { }
    }

    public class PmxWorkflowProvider : PmxBusinessObjectProvider<PmxWorkflow>
    {
        public PmxWorkflowProvider(PmxDbConnection connection) : base(connection) { }

        public PmxWorkflow GetWorkflowByName(string name)
        {
            return GetBOs("Name = @p0", name).FirstOrDefault();
        }
    }

    public class PmxWorkflowScriptProvider : PmxBusinessObjectProvider<PmxWorkflowScript>
    {
        public PmxWorkflowScriptProvider(PmxDbConnection connection) : base(connection) { }

        /// <summary>
        /// Stores the script's source read from the file, through the given connection; the stand-in
        /// has no script compiler, so the source is kept as it is.
        /// </summary>
        public void UpdateSourceFromFileAndCompile(PmxWorkflowScript script, string sourceFilePath, PmxDbConnection conn)
        {
            script.Source = File.ReadAllText(sourceFilePath);
            new PmxWorkflowScriptProvider(conn).UpdateBO(script);
        }
    }

    public class PmxReportTypeProvider : PmxBusinessObjectProvider<PmxReportType>
    {
        public PmxReportTypeProvider(PmxDbConnection connection) : base(connection) { }
    }
}
