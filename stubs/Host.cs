// Stand-in for the Logex add-on's start of a plug-in, the host's part: creates the add-on from a
// connection string, loads the plug-in class from its DLL, calls InitializePlugin and AddMenuItems,
// raises one menu event, and prints the menus and the registered forms.
// Usage: Stubs.exe <plug-in DLL> [connection string]
using System;
using System.Linq;
using System.Reflection;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.SboGui;
using Fensanix.Foundation.SboGui.Utilities;

internal static class Host
{
    private const string DefaultConnectionString =
        "Server=dbserver.example;CompanyDB=SBODemo_US_64;DbUserName=sa;DbPassword=<db-password>;DBCultureInfo=en-US";

    private static void Main(string[] args)
    {
        LogProvider.SetConsoleAppender("WARN");
        var addOn = new SboAddOn(args.Length > 1 ? args[1] : DefaultConnectionString);
        Type pluginType = Assembly.LoadFrom(args[0]).GetTypes().First(t => typeof(SboAddOnPlugin).IsAssignableFrom(t) && !t.IsAbstract);
        var plugin = (SboAddOnPlugin)Activator.CreateInstance(pluginType, addOn);
        plugin.InitializePlugin();
        SAPbouiCOM.MenuItem modules = addOn.Application.FindMenu("43520");
        SAPbouiCOM.MenuItem addOnMenu = SboApplicationHelper.AddMenuItem(addOn.Application, modules, "PMX_ADDON", "Logex", SAPbouiCOM.BoMenuType.mt_POPUP, false);
        plugin.AddMenuItems(addOn.Application, modules, addOnMenu);
        addOn.Application.PressMenu(null, "PMX_0031");

        Console.WriteLine("Menus:");
        PrintMenu(modules, "  ");
        Console.WriteLine("Registered forms:");
        foreach (var form in addOn.RegisteredForms)
        {
            Console.WriteLine("  {0} (licence types: {1})", form.Key.FullName, string.Join(", ", form.Value));
        }
    }

    private static void PrintMenu(SAPbouiCOM.MenuItem menu, string indent)
    {
        Console.WriteLine("{0}{1} '{2}' icon: {3}", indent, menu.UID, menu.String, menu.Image ?? "none");
        foreach (SAPbouiCOM.MenuItem sub in menu.SubMenus) PrintMenu(sub, indent + "  ");
    }
}
