/*
 * Holds one log entry: a numeric id, its text and a date.
 */
using System;

namespace ERP_PrintIntegrator.Models
{
    public class Log
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
    }
}
