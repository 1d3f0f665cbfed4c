using System.Web.Optimization;

public class BundleConfig
{
    /// <summary>Registers the site's script bundle, the one script file the pages share.</summary>
    public static void RegisterBundles(BundleCollection bundles)
    {
        bundles.Add(new ScriptBundle("~/bundles/tms").Include("~/Scripts/tms.js"));
    }
}
