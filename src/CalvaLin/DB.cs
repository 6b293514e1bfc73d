/*
 * Builds a SQL Server connection string from the server and database names in an XML config file
 * plus credentials supplied by the caller, then opens one shared connection with three commands
 * bound to it. getUserConnectionString must run before createDBConnection, and both must run
 * before any query helper. getDataField runs a query through getDataReader on a given command and
 * returns the first column of the first row as text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace CalvaLin
{
    class DB
    {
        #region Members and Accessors
              
        /// <summary>
        /// Set only by getUserConnectionString and read by createDBConnection.
        /// </summary>
        public static string ConnectionString { get; set; }
        public static SqlConnection dbConn = null;
        /// <summary>
        /// All three commands share dbConn, and MultipleActiveResultSets=true lets a reader stay
        /// open on one command while another command runs.
        /// </summary>
        public static SqlCommand dbCommand = null;
        public static SqlCommand dbCommand2 = null;
        public static SqlCommand dbCommand3 = null;
        #endregion
        #region Public Methods
        #region Connection
        public static void getUserConnectionString(string sLoginCredentials)
        {
            string sSQLDB = "";
            string sSQLSrv = "";
            // msclient.xml is read from the executable's folder unless the fixed home-folder
            // directory exists.
            string sUserFilesPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);          
            string sClientAWSPath = @"C:\Users\PhotonUser\My Files\Home Folder";
            if (Program.isRunningAWS(sClientAWSPath))
            {
                sUserFilesPath = sClientAWSPath;
            }

            XmlDocument xml = new XmlDocument();
            xml.Load(string.Format(@"{0}\msclient.xml", sUserFilesPath));
            XmlNodeList xnList = xml.GetElementsByTagName("config");

            //** get database name
            sSQLDB = xnList[0].ChildNodes.Item(0).InnerText.Trim();
            // Children are taken by position, not by tag name: the first child of the first config
            // element is the database and the second is the server; a missing element or child
            // throws.
            sSQLSrv = xnList[0].ChildNodes.Item(1).InnerText.Trim();
            // sLoginCredentials is inserted verbatim as its own segment, so it must already be in
            // key=value form, e.g. "User ID=u;Password=p".
            ConnectionString= string.Format("Data Source={0};Persist Security Info=True;DATABASE={1};{2};MultipleActiveResultSets=true",
                sSQLSrv, sSQLDB, sLoginCredentials);
        }
        public static void createDBConnection()
        {
            dbConn = new SqlConnection(ConnectionString);
            dbConn.Open();
            dbCommand = new SqlCommand("", dbConn);
            dbCommand2 = new SqlCommand("", dbConn);
            dbCommand3 = new SqlCommand("", dbConn);
        }
        #endregion
        #region Get Data
        public static string getDataField(SqlCommand cmd, string sqlText)
        {
            string retVal = "";

            try
            {
                //** build the reader
                SqlDataReader reader = getDataReader(cmd, sqlText);
                // Read moves to the first row, and HasRows guards an empty result so that retVal
                // stays "".
                reader.Read();

                if (reader.HasRows)
                {
                    // A DBNull value becomes "" through ToString.
                    retVal = reader.GetValue(0).ToString();
                }

                reader.Close();

                return retVal;
            }
            catch (Exception ex)
            {
                // The error is rethrown as a plain Exception that carries only the prefixed
                // message.
                throw new Exception("db.getDataField(): " +
                    ex.Message);
            }
        }
        public static SqlDataReader getDataReader(SqlCommand cmd, string sqlText)
        {
            try
            {
                cmd.CommandText = sqlText;
                // The caller owns the returned reader and must close it before this command runs
                // another reader.
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw new Exception("db.getDataReader(): " + ex.Message);
            }
        }
        public static string getSageCompanyPath()
        {
            try
            {
                string sPath = getDataField(dbCommand, "SELECT QBDBFilePath FROM tblOptions");
                // Adds a trailing backslash so callers can append a file name, e.g. "C:\Data"
                // becomes "C:\Data\"; any failure returns null instead of throwing.
                if (!sPath.EndsWith("\\"))
                {
                    sPath += "\\";
                }

                return sPath;
            }
            catch (Exception) { return null; }
        }
        #endregion
        #endregion
    }
}
