namespace Talrator.EvraBex.Common.Utilities
{
    /// <summary>
    /// Settings kept under Software\&lt;company&gt;\&lt;product&gt; of the machine or user hive. The
    /// driver only builds it; its settings come from ServerConfig.xml.
    /// </summary>
    public class TalratorRegistrySettings
    {
        private bool _machineWide;
        private LogHelper _logger;
        private string _company;
        private string _product;

        public TalratorRegistrySettings(bool machineWide, LogHelper logger, string company, string product)
        {
            _machineWide = machineWide;
            _logger = logger;
            _company = company;
            _product = product;
        }
    }
}
