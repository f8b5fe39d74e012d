/*
 * Keeps a single PrintConfiguration record in a LiteDB collection. Get returns the first stored
 * document, or null when there is none. Each Save opens its own database handle, upserts the
 * record and returns LiteDB's result. The field-wise Saves read the current record first and make
 * sure a Uid exists, so a new record gets one on its first save.
 */
using ERP_PrinterCommom.Models;
using LiteDB;
using System.Linq;

namespace ERP_PrintIntegrator.Services
{
	public static class ConfigurationService
	{
		public static PrintConfiguration Get()
		{
			using (var db = LiteDbService.GetDb())
			{
				var col = db.GetCollection<PrintConfiguration>("PrintConfiguration");
				return col.FindAll().FirstOrDefault();
			}
		}

		public static bool Save(string printerName, string printerSize, string tagPrinterName)
		{
			var config = Get();
			if (config == null)
			{
				config = new PrintConfiguration();
			}

			var previousPrinter = config.PrinterName;
			// Empty inputs keep the stored values. Example: Save("", "58 mm", "") changes only the
			// print size.
			config.PrinterName = string.IsNullOrEmpty(printerName) ? config.PrinterName : printerName;
			config.TagPrinterName = string.IsNullOrEmpty(tagPrinterName) ? config.TagPrinterName : tagPrinterName;
			config.PrintSize = string.IsNullOrEmpty(printerSize) ? config.PrintSize : printerSize;

			GenerateUid(config, previousPrinter);

			using (var db = LiteDbService.GetDb())
			{
				return db.GetCollection<PrintConfiguration>("PrintConfiguration").Upsert(config);
			}
		}

		public static bool Save(string userId)
		{
			var config = Get();
			if (config == null)
			{
				config = new PrintConfiguration();
			}

			config.ElranexUserId = userId;

			GenerateUid(config, config.PrinterName);

			using (var db = LiteDbService.GetDb())
			{
				return db.GetCollection<PrintConfiguration>("PrintConfiguration").Upsert(config);
			}
		}

		public static bool Save(PrintConfiguration data)
		{
			using (var db = LiteDbService.GetDb())
			{
				return db.GetCollection<PrintConfiguration>("PrintConfiguration").Upsert(data); 
			}
		}

		private static void GenerateUid(PrintConfiguration data, string oldPrinterName) {
			// A Uid, once assigned from a new ObjectId, is kept on every later save.
			if (string.IsNullOrEmpty(data.Uid))
			{
				data.Uid = ObjectId.NewObjectId().ToString();
			}
		}
	}
}
