/*
 * Holds the service name, which Logger also uses as the name of the driver's log4net logger.
 */
namespace Talrator.EvraBex.Common.Utilities
{
    public static class Constants
    {
        public const string SERVICE_NAME = "PelcoDriverService";
    }
}
