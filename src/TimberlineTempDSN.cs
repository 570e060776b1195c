/*
 * Registers a temporary ODBC data source under a per-process unique name and removes it again on
 * disposal. Configure adds a Timberline Data source whose DBQ comes from the owned DbqCrystalData.
 * ConfigureSQL instead adds a SQL Server Native Client source for a named server. Only the first
 * successful configure call per instance takes effect. Dispose, which the finalizer also calls,
 * removes the data source through the same driver and attribute string and then disposes the
 * DbqCrystalData.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Sage.Data;

namespace Sage.Business.Reporting
{
    public class TimberlineTempDSN : IDisposable
    {
        public enum SQL_RETURN_CODE : short
        {
            SQL_ERROR = -1,
            SQL_INVALID_HANDLE = -2,
            SQL_SUCCESS = 0,
            SQL_SUCCESS_WITH_INFO = 1,
            SQL_STILL_EXECUTING = 2,
            SQL_NEED_DATA = 99,
            SQL_NO_DATA = 100
        }

        public enum SQL_INSTALLER_ERROR_CODE : uint
        {
            ODBC_ERROR_GENERAL_ERR = 1,
            ODBC_ERROR_INVALID_BUFF_LEN = 2,
            ODBC_ERROR_INVALID_HWND = 3,
            ODBC_ERROR_INVALID_STR = 4,
            ODBC_ERROR_INVALID_REQUEST_TYPE = 5,
            ODBC_ERROR_COMPONENT_NOT_FOUND = 6,
            ODBC_ERROR_INVALID_NAME = 7,
            ODBC_ERROR_INVALID_KEYWORD_VALUE = 8,
            ODBC_ERROR_INVALID_DSN = 9,
            ODBC_ERROR_INVALID_INF = 10,
            ODBC_ERROR_REQUEST_FAILED = 11,
            ODBC_ERROR_INVALID_PATH = 12,
            ODBC_ERROR_LOAD_LIB_FAILED = 13,
            ODBC_ERROR_INVALID_PARAM_SEQUENCE = 14,
            ODBC_ERROR_INVALID_LOG_FILE = 15,
            ODBC_ERROR_USER_CANCELED = 16,
            ODBC_ERROR_USAGE_UPDATE_FAILED = 17,
            ODBC_ERROR_CREATE_DSN_FAILED = 18,
            ODBC_ERROR_WRITING_SYSINFO_FAILED = 19,
            ODBC_ERROR_REMOVE_DSN_FAILED = 20,
            ODBC_ERROR_OUT_OF_MEM = 21,
            ODBC_ERROR_OUTPUT_STRING_TRUNCATED = 22,
            ODBC_ERROR_NOTRANINFO = 23
        }

        private const Int32 ODBC_ADD_DSN = 1;
        private const Int32 ODBC_CONFIG_DSN = 2;
        private const Int32 ODBC_REMOVE_DSN = 3;

        /// <summary>
        /// This counter is shared by all instances in the process and is read through Interlocked,
        /// so concurrent constructors each get a distinct suffix.
        /// </summary>
        private static Int64 s_nIndex;

        private const String c_driver = "Timberline Data";
        private const String c_sql_driver = "SQL Server Native Client 11.0";
        private String _dsnName;
        private String _dsnEntry;
        private String _dsnDriver;
        private DbqCrystalData _dbqData;
        private String _dbq;

        [DllImport("odbccp32.dll")]
        private static extern bool SQLConfigDataSource(Int32 hWnd, Int32 fRequest, String lpszDriver, String lpszAttributes);

        [DllImport("odbccp32", CharSet = CharSet.Auto)]
        public static extern SQL_RETURN_CODE SQLInstallerError(Int32 iError, ref SQL_INSTALLER_ERROR_CODE pfErrorCode, StringBuilder lpszErrorMsg, Int32 cbErrorMsgMax, ref Int32 pcbErrorMsg);

        public TimberlineTempDSN()
        {
            // Increment returns the new value, so subtracting one yields 0 for the first instance.
            // In process 4242 that first name is Timberline_Temp_4242_0, then
            // Timberline_Temp_4242_1, and so on.
            _dsnName = String.Format("Timberline_Temp_{0}_{1}", System.Diagnostics.Process.GetCurrentProcess().Id, System.Threading.Interlocked.Increment(ref s_nIndex) - 1);
            _dsnEntry = null;
            _dbqData = new DbqCrystalData();
            _dbq = null;
        }

        ~TimberlineTempDSN()
        {
            Dispose();
        }

        public void Configure()
        {
            // Configure and ConfigureSQL share this guard, so once either has added a data source,
            // later calls to both do nothing.
            if (_dsnEntry != null)
                return;
            _dbq = _dbqData.Send();
            // The attributes are keyword=value pairs separated by NUL characters, with a double
            // NUL ending the list. KeepFilesOpen is written as 1 or 0.
            _dsnEntry = String.Format("DSN={0}\0DBQ={1}\0MaxColSupport=1500\0ShortenNames=0\0KeepFilesOpen={2}\0\0", _dsnName, _dbq, _dbqData.KeepFilesOpen ? 1 : 0);
            _dsnDriver = c_driver;

            if (!SQLConfigDataSource(0, ODBC_ADD_DSN, c_driver, _dsnEntry))
            {
                StringBuilder msg = new StringBuilder(512);
                SQL_INSTALLER_ERROR_CODE error = (SQL_INSTALLER_ERROR_CODE)0;
                Int32 nLength = 0;
                // Reads the first queued installer error into the 512-character buffer, giving the
                // code and text for the exception message.
                SQLInstallerError(1, ref error, msg, msg.Capacity, ref nLength);
                // Clearing the entry means Dispose will not try to remove a data source that was
                // never added, and a later configure call can try again.
                _dsnEntry = null;
                throw new ApplicationException("TimberlineTempDSN.Configure failed on SQLConfigDataSource, rc = " + error + ": " + msg);
            }
        }

        public void ConfigureSQL(String strServerName, bool bUseTrustedConnection)
        {
            if (_dsnEntry != null)
                return;
            if (bUseTrustedConnection == true)
                _dsnEntry = String.Format("DSN={0}\0SERVER={1}\0Trusted_Connection=yes\0", _dsnName, strServerName);
            else
                _dsnEntry = String.Format("DSN={0}\0SERVER={1}\0", _dsnName, strServerName);
            _dsnDriver = c_sql_driver;

            if (!SQLConfigDataSource(0, ODBC_ADD_DSN, c_sql_driver, _dsnEntry))
            {
                StringBuilder msg = new StringBuilder(512);
                SQL_INSTALLER_ERROR_CODE error = (SQL_INSTALLER_ERROR_CODE)0;
                Int32 nLength = 0;
                SQLInstallerError(1, ref error, msg, msg.Capacity, ref nLength);
                _dsnEntry = null;
                throw new ApplicationException("TimberlineTempDSN.ConfigureSQL failed on SQLConfigDataSource, rc = " + error + ": " + msg);
            }
        }

        public void Dispose()
        {
            if (_dsnEntry != null)
            {
                // Removal reuses the stored attribute string and the driver that added the source.
                // It falls back to the Timberline driver when none was recorded.
                SQLConfigDataSource(0, ODBC_REMOVE_DSN, _dsnDriver ?? c_driver, _dsnEntry);
                _dsnEntry = null;
            }
            // Nulling each field after releasing it makes repeated Dispose calls, explicit or from
            // the finalizer, do nothing more.
            if (_dbqData != null)
            {
                _dbqData.Dispose();
                _dbqData = null;
                _dbq = null;
            }
        }

        public String Name
        {
            get { return _dsnName; }
        }

        public DbqCrystalData DbqData
        {
            get { return _dbqData; }
        }

        public String Dbq
        {
            get { return _dbq; }
        }
    }
}
