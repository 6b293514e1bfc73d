/*
 * Console entry point that sends a list of transactions, read from an index file next to the
 * executable, through the Sage class. It splits one "|||"-delimited argument into login
 * credentials and a log folder and builds the connection string. Only when the list has rows does
 * it open the database connection and then the Sage connection. Each row's P1 chooses invoice
 * ("I") or purchase order ("P") handling and P2 gives the transaction number. Failures are
 * counted, and Sage.updateSuccessStatus runs only when none occurred; every step is appended to a
 * log file through WriteToFile.
 */
using Sage.Peachtree.API;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace CalvaLin
{
    class Program
    {
        #region Members and Accessors
        public static string sLogPath = "";
        /// <summary>
        /// The timestamp is fixed once when the type initializes, so every WriteToFile call in one
        /// run appends to the same file.
        /// </summary>
        public static string sFileName = string.Format("CalvaLin_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss"));
        /// <summary>
        /// Loaded from tblPreferences after the Sage connection succeeds; nothing in this file
        /// reads it.
        /// </summary>
        public static bool bUseRateByTech = false;
        #endregion
        static void Main(string[] args)
        {
            //** set color
            Console.BackgroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.DarkBlue;
            Console.Clear();

            //** display title
            Console.Title = String.Format("Sage 50 (US) Export {0}", Assembly.GetExecutingAssembly().GetName().Version);

            //** check arguments
            if (args.Length != 0)
            {
                //** get arguments 
                string[] delimiters = { "|||" };
                // Only args[0] is used, and StringSplitOptions.None keeps empty pieces; with fewer
                // than two pieces arrArgs[1] throws. Example: "User ID=u;Password=p|||C:\Logs"
                // gives the credentials "User ID=u;Password=p" and the log path "C:\Logs\".
                string[] arrArgs = args[0].Split(delimiters, StringSplitOptions.None);
                string sLoginCredentials = arrArgs[0];
                sLogPath = arrArgs[1] + @"\";
                // sLogPath must be set before the first WriteToFile call so the log goes to the
                // given folder.
                WriteToFile(Console.Title);

                //** build dataset list
                DataSetFilter myDS = new DataSetFilter();
                // A missing index file throws here, uncaught, before any connection is opened.
                FileStream sr = new FileStream(
                    System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)
                    + @"\Sage50USFilter.index", FileMode.Open);
                try
                {
                    // Fills tblFilter, whose row count decides whether any connection is made.
                    myDS.ReadXml(sr);
                }
                finally
                {
                    sr.Close();
                    sr.Dispose();
                }

                //** get connection string
                DB.getUserConnectionString(sLoginCredentials);

                //** check for transactions
                if (myDS.tblFilter.Count > 0)
                {
                    Console.WriteLine("Connecting to Contoso Dispatch database...");
                    WriteToFile("Connecting to Contoso Dispatch database");

                    //** create DB connection
                    DB.createDBConnection();

                    Console.WriteLine("Connecting to Sage company data files...");
                    WriteToFile("Connecting to Sage company data files...");

                    //** create Sage connection
                    if (Sage.createConnection())
                    {
                        Console.WriteLine("Processing transactions...");
                        // The field text must be "True" or "False" in any letter case; an empty
                        // result throws.
                        bUseRateByTech = Convert.ToBoolean(DB.getDataField(DB.dbCommand, "SELECT ysnRateByTechnician FROM tblPreferences"));
                        int iErrorCount = 0;
                        //** process transactions
                        for (int i = 0; i < myDS.tblFilter.Count; i++)
                        {
                            string sTransType = myDS.tblFilter[i].P1.ToString();
                            string sTransNum = myDS.tblFilter[i].P2.ToString();
                            // Transaction types other than "I" and "P" match no case, so they are
                            // neither logged nor counted.
                            switch (sTransType)
                            {

                                case "I":
                                    WriteToFile(string.Format("Invoice: {0}", sTransNum));
                                    Console.WriteLine(sTransNum);
                                    if (!Sage.createInvoice(sTransNum))
                                    {
                                        iErrorCount++;
                                    }
                                    break;
                                case "P":
                                    WriteToFile(string.Format("Purchase Order: {0}", sTransNum));
                                    Console.WriteLine(sTransNum);
                                    if (!Sage.createPO(sTransNum))
                                    {
                                        iErrorCount++;
                                    }
                                    break;
                            }
                        }

                        WriteToFile("Closing Sage connection");
                        Sage.closeConnection();

                        if (iErrorCount == 0)
                        {
                            Sage.updateSuccessStatus();
                        }
                    }
                    else
                    {
                        Console.WriteLine("Unable to connect to your Sage company files.  Check the log files for more information.");
                        WriteToFile("Unable to connect to your Sage company files..");
                    }
                }
                else
                {
                    Console.WriteLine("There are no transactions to process.");
                    WriteToFile("There are no transactions to process.");
                }
            }
        }
        #region Private Methods
        public static void WriteToFile(string lineText)
        {
            try
            {
                string logRef = "";
                try                
                {                    
                    // A failure while creating the folder falls through to the same path, so the
                    // StreamWriter below reports the error.
                    if (!Directory.Exists(sLogPath))
                    {
                        Directory.CreateDirectory(sLogPath);
                    }
                    logRef = string.Format(@"{0}{1}", sLogPath, sFileName);
                }
                catch
                {
                    logRef = string.Format(@"{0}{1}", sLogPath, sFileName);
                }

                // The writer opens in append mode and is closed after each line, so every entry is
                // on disk before the next step.
                TextWriter txtWriter = new StreamWriter(logRef, true);
                txtWriter.WriteLine(lineText);
                txtWriter.Close();
            }
            catch (Exception ex)
            {
                // Main does not catch this exception, so a logging failure ends the run.
                throw new Exception("CalvaLin.WriteToFile(): " + ex.Message);
            }
        }
        public static bool isRunningAWS(string  sClientAWSPath)
        {
            try
            {
                // Any exception is reported as false, the same as a missing directory.
                if (Directory.Exists(sClientAWSPath)) return true;
                else return false;
            }
            catch (Exception) { return false; }
        }
        #endregion
    }
}
