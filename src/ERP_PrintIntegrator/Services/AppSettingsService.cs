/*
 * Reads five appSettings values once, when the class is first used; a missing key leaves its field
 * null, because ConfigurationManager.AppSettings returns null for unknown keys.
 */
using System.Configuration;

namespace ERP_PrintIntegrator.Services
{
	public class AppSettingsService
	{
		public static readonly string CustomProtocolName = ConfigurationManager.AppSettings["CustomProtocolName"];
		public static readonly string ChromeWhitelistProtocolPath = ConfigurationManager.AppSettings["ChromeWhitelistProtocolPath"];
		public static readonly string ApiV2Url = ConfigurationManager.AppSettings["Apiv2Url"];
		public static readonly string NovaApiV2Url = ConfigurationManager.AppSettings["NovaApiv2Url"];
		public static readonly string DaldarenUrl = ConfigurationManager.AppSettings["DaldarenUrl"];
	}
}
