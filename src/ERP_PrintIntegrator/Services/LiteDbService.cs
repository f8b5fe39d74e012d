/*
 * Opens the LiteDB file that holds the application's local data, including the log, and creates
 * its folder first. Connections use shared mode, and each caller opens and disposes its own
 * instance. A file that LiteDB reports as invalid is deleted and recreated empty. Other failures
 * are logged once and rethrown.
 */
using LiteDB;
using System;
using System.IO;

namespace ERP_PrintIntegrator.Services
{
    public static class LiteDbService
    {
        public static string DatabaseName { get { return "ErpPrintIntegrator.db"; } }
        /// <summary>
        /// This flag is per thread, so the guard stops only a logging call made from the thread
        /// that failed.
        /// </summary>
        [ThreadStatic]
        private static bool _writingFailure;
        private static string DbPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "ERP_PrintIntegrator" + Path.DirectorySeparatorChar + DatabaseName; } }

        public static LiteDatabase GetDb()
        {
            // Removes the file name to leave the folder, for example the path ending in
            // ERP_PrintIntegrator followed by a separator.
            string path = DbPath.Replace(DatabaseName, string.Empty);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            try
            {
                return new LiteDatabase($"Filename={DbPath}; Connection=Shared;");
            }
            catch (LiteException ex) when (ex.ErrorCode == LiteException.INVALID_DATABASE)
            {
                // Deleting the file discards every record in it before a new, empty database is
                // created.
                File.Delete(DbPath);
                return new LiteDatabase($"Filename={DbPath}; Connection=Shared;");
            }
            catch (Exception ex) when (!_writingFailure)
            {
                // the log is kept in this same database: a failure while writing it is not logged again
                _writingFailure = true;
                try
                {
                    LogsService.Write(ex, "Falha ao iniciar o banco de dados");
                }
                finally
                {
                    _writingFailure = false;
                }
                throw ex;
            }
        }
    }
}
