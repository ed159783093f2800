/*
 * Collects messages about one table: the constructor sets the table name and an empty list, and
 * addError appends each message in call order.
 */
using System.Collections.Generic;

namespace Autodesk.Electrical.Database
{
    //log of issues that may don't break validation
    public class ValidationLog
    {
        public string TableName { get; set; }
        public List<string> Messages { get; set; }

        public ValidationLog(string tableName)
        {
            TableName = tableName;
            Messages = new List<string>();
        }

        public void addError(string msg)
        {
            Messages.Add(msg);
        }
    }
}
