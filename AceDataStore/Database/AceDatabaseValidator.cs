/*
 * Holds what every database validator shares: the template database path, the logging switch, the
 * list of logs gathered while logging, and the last result keyed by the database's connection
 * context. Derived classes implement validate and use IsCachedResultValid with the stored result
 * to skip repeat work.
 */
#region Namespaces
using System.Collections.Generic;
#endregion

namespace Autodesk.Electrical.Database
{
    public abstract class AceDatabaseValidator
    {

        protected bool mLastResult = false;
        protected bool mLogging = false;
        protected List<ValidationLog> mValidationCodex;

        protected string mTemplateDbPath = string.Empty;
        protected string mLastDbName = string.Empty;

        public AceDatabaseValidator(string templateDbPath)
        {
            mTemplateDbPath = templateDbPath;
        }

        public void setLogging(bool logging)
        {
            mLogging = logging;
        }



        public abstract bool validate(object IStore, AceDbType type = AceDbType.CATALOG, bool force = false);

        protected bool IsCachedResultValid(string ConnectionContext)
        {
            // Only a passing result for the same non-empty connection context counts; a failure is
            // never reused.
            if (!string.IsNullOrEmpty(mLastDbName) && mLastDbName == ConnectionContext && mLastResult)
                return true;
            return false;
        }

        protected string TemplatePath
        {
            get { return mTemplateDbPath; }
        }

        public List<ValidationLog> ValidationCodex
        {
            get
            {
                // Created on first read and never cleared here, so logs from successive
                // validations accumulate.
                if (mValidationCodex == null)
                    mValidationCodex = new List<ValidationLog>();
                return mValidationCodex;
            }
        }
    }
}
