/*
 * Stores the application log as Log documents in the "Log" collection of the LiteDB database. Each
 * call opens and disposes its own database instance. Exceptions are flattened into one text entry
 * before being stored.
 */
using ERP_PrintIntegrator.Models;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ERP_PrintIntegrator.Services
{
    public static class LogsService
    {
        public static IList<Log> GetAll()
        {
            using (LiteDatabase db = LiteDbService.GetDb())
            {
                // Returns the newest entries first.
                return db.GetCollection<Log>("Log")
                    .FindAll()
                    .OrderByDescending(x => x.Date)
                    .ToList();
            }
        }

        public static void DeleteAll()
        {
            using (LiteDatabase db = LiteDbService.GetDb())
            {
                // Removes every entry dated earlier than now, which in practice clears the log.
                db.GetCollection<Log>("Log")
                    .DeleteMany(q => q.Date < DateTime.Now);
            }
        }

        public static bool Write(string text)
        {
            // Empty text is skipped but still reported as success.
            if (string.IsNullOrEmpty(text))
                return true;

            Log log = new Log
            {
                Text = text,
                Date = DateTime.Now
            };

            using (LiteDatabase db = LiteDbService.GetDb())
            {
                return db.GetCollection<Log>("Log").Upsert(log);
            }
        }

        public static bool Write(Exception e, string text = null)
        {
            // Joins the caller text, the exception message and the inner message with line breaks.
            // For example, text "X" with message "Y" and no inner exception gives "X", "Y" and an
            // empty last line.
            string message = text + Environment.NewLine + e.Message + Environment.NewLine + e.InnerException?.Message;

            if (string.IsNullOrEmpty(message))
                return true;

            return Write(message);
        }
    }
}
