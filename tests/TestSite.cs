namespace Talrator.EvraBex.Tests
{
    /// <summary>Values of the P2000 stand-in's shipped site (stubs/P2000Server/data/site.xml).</summary>
    public static class TestSite
    {
        public const string User = "vxdriver";
        public const string Password = "P2000-stand-in";
    }
}
