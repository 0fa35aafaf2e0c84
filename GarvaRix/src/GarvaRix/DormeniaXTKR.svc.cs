/*
 * Provides a service that checks, records and loads transfer-key operations, and also runs general
 * SQL commands. The first group of methods fills a DormeniaXparam with a Mode string and the
 * caller's values. Writes and checks go through DormeniaXserviceINSUPD, which returns a string;
 * reads go through DormeniaXserviceLoad, which returns a DataSet. Each of those methods logs
 * through ExceptionLogging and catches its own exceptions, returning either exception text or an
 * empty table. ExecuteCommand, ExecuteScalar, ExecuteDataReader and GetDataSet take parameters as
 * one delimited string: generateparameterstring and createparameter parse it into SqlParameters,
 * and SetParameters attaches them before the connection from wcfDBconnection is opened and the
 * command runs.
 */
namespace GarvaRix
{
    using EvmeRen.Data;
    using EvmeRen.Class;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.ServiceModel;

    /// <summary>
    /// Allowed lets the service run whether or not the host enables ASP.NET compatibility mode; the
    /// hosting configuration decides which.
    /// </summary>
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    public class Transferkey : ITransferkey
    {
        /// <summary>
        /// Both collections below are static, so a single instance of each is shared by every
        /// service object and concurrent request in the process and outlives any one call.
        /// </summary>
        public static List<DormeniaXparam> listDormeniaXkeyvalues = new List<DormeniaXparam>();
        public static System.Collections.ArrayList arr = new System.Collections.ArrayList();

        /// <summary>
        /// Method to check whether the transferkey is exist or not
        /// </summary>
        /// <param name="processType"></param>
        /// <param name="systemIP"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public string CheckTransferkeyExist(string processType, string systemIP, int userID)
        {
            string resultvalue = "";
            EvmeRen.Data.DormeniaXparam objsavekeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objsavekeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("CheckTransferkeyExist start : " + DateTime.UtcNow.ToString());

                objsavekeyparam.Mode = "CHECKEXISTTRANSFERKEYSTATUS";
                // A null processType or systemIP throws on Trim before the DAL is called, so the
                // catch returns exception text rather than "true".
                objsavekeyparam.processtype = processType.Trim();
                objsavekeyparam.systemip = systemIP.Trim();
                objsavekeyparam.userid = userID;

                int ret = Convert.ToInt32(objsavekeyDAL.DormeniaXserviceINSUPD(objsavekeyparam));

                // The DAL's string result is read as a count. Convert.ToInt32 turns a null result
                // into 0, which gives "true", and a non-numeric result throws and is returned as
                // exception text. Example: "2" gives the in-progress message and "0" gives "true".
                if (ret > 0)
                {
                    resultvalue = "Transferkey Initialization/Deletion already in progress.";
                }
                else
                {
                    resultvalue = "true";
                }
                EvmeRen.Class.ExceptionLogging.SendErrorToText("CheckTransferkeyExist end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Chkecking success transferkey is already exit or not");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("CheckTransferkeyExist method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
                // The full exception text becomes the return value, so a caller comparing against
                // "true" sees a failure the same way it sees an operation already in progress.
                resultvalue = ex.ToString();
            }
            return resultvalue;
        }

        /// <summary>
        /// Method to check the system ip is updated in the software or not
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public string CheckSystemIP(int userID)
        {
            string resultvalue = "";
            EvmeRen.Data.DormeniaXparam objsavekeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objsavekeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("CheckSystemIP  start : " + DateTime.UtcNow.ToString());

                // Only Mode and userid are set here; systemip and processtype keep whatever
                // defaults DormeniaXparam gives them.
                objsavekeyparam.Mode = "CHECKSYSTEMIP";
                objsavekeyparam.userid = userID;

                int ret = Convert.ToInt32(objsavekeyDAL.DormeniaXserviceINSUPD(objsavekeyparam));

                // Only an exact 0 produces the message; any other count, including a negative one
                // such as "-1", yields "true".
                if (ret == 0)
                {
                    resultvalue = "Please update station details";
                }
                else
                {
                    resultvalue = "true";
                }
                EvmeRen.Class.ExceptionLogging.SendErrorToText("CheckSystemIP  end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("SystemIP checking method success");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("CheckSystemIP method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
                resultvalue = ex.ToString();
            }
            return resultvalue;
        }

        /// <summary>
        /// Method to save the Transferkey values
        /// </summary>
        /// <param name="TKID"></param>
        /// <param name="TKName"></param>
        /// <param name="systemName"></param>
        /// <param name="systemCode"></param>
        /// <param name="systemPassword"></param>
        /// <param name="userID"></param>
        /// <param name="systemIP"></param>
        /// <param name="ProcessType"></param>
        /// <returns></returns>
        public string AssignTransferkeyValues(int TKID, string TKName, byte[] systemName, byte[] systemCode, string systemPassword, int userID, string systemIP, string ProcessType)
        {
            string resultvalue = "";
            EvmeRen.Data.DormeniaXparam objsavekeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objsavekeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("AssignTransferkeyValues  start : " + DateTime.UtcNow.ToString());

                // Unlike the check methods, no value is trimmed and the byte arrays pass through
                // unchanged; the DAL's string comes back as the result, so the DAL alone sets what
                // it means.
                objsavekeyparam.Mode = "INSERTTRANSFERKEY";
                objsavekeyparam.transferkeyid = TKID;
                objsavekeyparam.transferkeyname = TKName;
                objsavekeyparam.systemname = systemName;
                objsavekeyparam.systemcode = systemCode;
                objsavekeyparam.systempassword = systemPassword;
                objsavekeyparam.userid = userID;
                objsavekeyparam.systemip = systemIP;
                objsavekeyparam.processtype = ProcessType;

                resultvalue = objsavekeyDAL.DormeniaXserviceINSUPD(objsavekeyparam);

                EvmeRen.Class.ExceptionLogging.SendErrorToText("AssignTransferkeyValues  end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Transfer key value assigned successfully");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("AssignTransferkeyValues method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
                // On failure the exception text is returned in the same string slot as a normal
                // DAL result, so callers must tell them apart by content.
                resultvalue = ex.ToString();
            }
            return resultvalue;
        }

        /// <summary>
        /// Method to get the Transferkey values
        /// </summary>
        /// <param name="Mode"></param>
        /// <param name="ProcessType"></param>
        /// <param name="systemIP"></param>
        /// <param name="systemName"></param>
        /// <returns></returns>
        public DataTable GetTransferkeyValues(string Mode, string ProcessType, string systemIP, byte[] systemName)
        {
            EvmeRen.Data.DormeniaXparam objloadkeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objloadkeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            // This empty table named "Table" is also the failure result: when anything throws, it
            // comes back with no columns and no rows, so a null check cannot detect failure.
            DataTable dt = new DataTable("Table");
            List<DormeniaXparam> lstloadkey = new List<DormeniaXparam>();

            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetTransferkeyValues  start : " + DateTime.UtcNow.ToString());
                // Only the three strings are logged; the systemName bytes are left out of the log
                // line.
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetTransferkeyValues parameter : " + "Mode : " + Mode + " , ProcessType : " + ProcessType + " , systemIP : " + systemIP);

                objloadkeyparam.Mode = Mode.Trim();
                objloadkeyparam.processtype = ProcessType.Trim();
                objloadkeyparam.systemip = systemIP.Trim();
                objloadkeyparam.systemname = systemName;

                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetTransferkeyValues Response start : " + DateTime.UtcNow.ToString());
                // Only the first table of the DAL's DataSet is kept and any further result sets
                // are dropped. A DataSet with no tables throws here, and the empty fallback table
                // is returned.
                dt = objloadkeyDAL.DormeniaXserviceLoad(objloadkeyparam).Tables[0];
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetTransferkeyValues Response end : " + DateTime.UtcNow.ToString());

                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetTransferkeyValues  end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Get Transfer key values successfully");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetTransferkeyValues method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
            }
            return dt;
        }

        /// <summary>
        /// Method to validate the Key data according to transferkeyID
        /// </summary>
        /// <param name="Mode"></param>
        /// <param name="keyID"></param>
        /// <param name="ProcessType"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DataTable GetKeyValuesByID(string Mode, int keyID, string ProcessType, string UserID)
        {
            EvmeRen.Data.DormeniaXparam objloadkeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objloadkeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            // As in GetTransferkeyValues, this empty table is what a caller receives when any step
            // below throws.
            DataTable dt = new DataTable("Table");
            List<DormeniaXparam> lstloadkey = new List<DormeniaXparam>();

            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetKeyValuesByID  start : " + DateTime.UtcNow.ToString());
                objloadkeyparam.Mode = Mode.Trim();
                objloadkeyparam.transferkeyid = keyID;
                objloadkeyparam.processtype = ProcessType.Trim();
                // The UserID argument is carried in the systemip field, so the DAL receives it
                // where the other methods pass an IP.
                objloadkeyparam.systemip = UserID.Trim();

                dt = objloadkeyDAL.DormeniaXserviceLoad(objloadkeyparam).Tables[0];
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetKeyValuesByID  end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Get key values successfully");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetKeyValuesByID method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
            }

            return dt;
        }

        /// <summary>
        /// Method to check the Bulkkey data exist already or not
        /// </summary>
        /// <param name="Mode"></param>
        /// <param name="keyID"></param>
        /// <param name="ProcessType"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DataTable GetBulkKeyValuesByID(string Mode, string keyID, string ProcessType, string UserID)
        {
            EvmeRen.Data.DormeniaXparam objloadkeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objloadkeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            DataTable dt = new DataTable("Table");
            List<DormeniaXparam> lstloadkey = new List<DormeniaXparam>();

            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetBulkKeyValuesByID  start : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetBulkKeyValuesByID Parameter ---- : " + "Mode : " + Mode + " , keyID : " + keyID + " , ProcessType : " + ProcessType + " , UserID : " + UserID);

                objloadkeyparam.Mode = Mode.Trim();
                // keyID stays a string and goes into BulkKeyID, not into the integer transferkeyid
                // field that GetKeyValuesByID uses.
                objloadkeyparam.BulkKeyID = keyID;
                objloadkeyparam.processtype = ProcessType.Trim();
                // As in GetKeyValuesByID, UserID travels in the systemip field.
                objloadkeyparam.systemip = UserID.Trim();

                dt = objloadkeyDAL.DormeniaXserviceLoad(objloadkeyparam).Tables[0];
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetBulkKeyValuesByID  end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Bulk key values checking success");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetBulkKeyValuesByID method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
            }

            return dt;
        }

        /// <summary>
        /// Method to update the Transferkey status
        /// </summary>
        /// <param name="Mode"></param>
        /// <param name="transferkeyID"></param>
        /// <param name="systemIP"></param>
        /// <param name="ProcessType"></param>
        /// <param name="transferkeyStatus"></param>
        /// <returns></returns>
        public string updateTransferkeyStatus(string Mode, int transferkeyID, string systemIP, string ProcessType, string transferkeyStatus)
        {
            EvmeRen.Data.DormeniaXparam objsavekeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objsavekeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            string result = "";
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("updateTransferkeyStatus  start : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("updateTransferkeyStatus  Parameter : " + "Mode : " + Mode + " , transferkeyID : " + Convert.ToString(transferkeyID)
                    + " , systemIP : " + systemIP + " , ProcessType : " + ProcessType + " , transferkeyStatus : " + transferkeyStatus);

                // Mode comes from the caller, so this one method can drive whichever DAL update
                // the mode names, with the status passed alongside.
                objsavekeyparam.Mode = Mode.Trim();
                objsavekeyparam.transferkeyid = transferkeyID;
                objsavekeyparam.systemip = systemIP.Trim();
                objsavekeyparam.processtype = ProcessType.Trim();
                // A null transferkeyStatus throws on Trim here, and the caller receives the
                // exception text instead of a DAL result.
                objsavekeyparam.transferkeyOperationStatus = transferkeyStatus.Trim();

                EvmeRen.Class.ExceptionLogging.SendErrorToText("updateTransferkeyStatus response start : " + DateTime.UtcNow.ToString());
                result = objsavekeyDAL.DormeniaXserviceINSUPD(objsavekeyparam);
                EvmeRen.Class.ExceptionLogging.SendErrorToText("updateTransferkeyStatus response end : " + DateTime.UtcNow.ToString());
                // The raw DAL result is logged before being returned unchanged, so the log shows
                // exactly what the caller received.
                EvmeRen.Class.ExceptionLogging.SendErrorToText("updateTransferkeyStatus ProcessedData : " + "RETVAL : " + result);

                EvmeRen.Class.ExceptionLogging.SendErrorToText("updateTransferkeyStatus  end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Transferkey status updated successfully");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("updateTransferkeyStatus method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
                result = ex.ToString();
            }
            return result;
        }
        /// <summary>
        /// Sends a caller-chosen Mode with the key id, the raw systemName bytes and the user id to
        /// the DAL's insert/update call, and returns its string result, or the exception text on
        /// failure. Only Mode is trimmed, so a null Mode throws and is returned as text.
        /// </summary>
        public string RevertLockInitializeStatus(string Mode, int id, byte[] systemName, int UserID)
        {
            string resultvalue = string.Empty;
            EvmeRen.Data.DormeniaXparam objsavekeyparam = new EvmeRen.Data.DormeniaXparam();
            EvmeRen.Data.DormeniaXserviceDAL objsavekeyDAL = new EvmeRen.Data.DormeniaXserviceDAL();
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("RevertLockInitializeStatus  start : " + DateTime.UtcNow.ToString());

                objsavekeyparam.Mode = Mode.Trim();
                objsavekeyparam.transferkeyid = id;
                objsavekeyparam.systemname = systemName;
                objsavekeyparam.userid = UserID;

                resultvalue = objsavekeyDAL.DormeniaXserviceINSUPD(objsavekeyparam);

                EvmeRen.Class.ExceptionLogging.SendErrorToText("RevertLockInitializeStatus  end : " + DateTime.UtcNow.ToString());
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Revert initialization lock status successfully");
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("RevertLockInitializeStatus method failed");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex);
                resultvalue = ex.ToString();
            }
            return resultvalue;
        }

        private static List<SqlParameter> generateparameterstring(string param, string commtyp)
        {
            List<SqlParameter> p = new List<SqlParameter>();

            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("generateparameterstring  start : " + DateTime.UtcNow.ToString());

                string mainSplitter = "*$*";
                string indsplit = "*|*";
                // This local array shadows the static arr field. StringSplitOptions.None keeps
                // empty pieces, so a trailing "*$*" yields a final entry with an empty name that
                // still becomes a parameter.
                string[] arr = param.Split(new string[] { mainSplitter }, StringSplitOptions.None);

                for (int i = 0; i < arr.Length; i++)
                {
                    string paramname = "";
                    string paramvalue = "";
                    string paramdir = "";
                    string paramtype = "";

                    string[] subarr = arr[i].Split(new string[] { indsplit }, StringSplitOptions.None);
                    // An entry without exactly four fields keeps only its first field as the name,
                    // with value, direction and type left empty. That makes it an Input parameter
                    // with value "", for example "@a*|*1" becomes @a = "".
                    if (subarr.Length == 4)
                    {
                        paramname = subarr[0].ToString();
                        paramvalue = subarr[1].ToString();
                        paramdir = subarr[2].ToString();
                        paramtype = subarr[3].ToString();
                    }
                    else
                    {
                        paramname = subarr[0].ToString();
                    }

                    SqlParameter sp = new SqlParameter();

                    // commtyp only acts as a flag. An empty value keeps @errorIndex entries; any
                    // other value (ExecuteCommand passes "execcommand", ExecuteDataReader
                    // "execreader") drops them so the caller can add a typed return-value
                    // parameter.
                    if (commtyp == "")
                    {
                        sp = createparameter(paramname, paramvalue, paramdir, paramtype);
                        p.Add(sp);
                    }
                    else
                    {
                        if (paramname != "@errorIndex")
                        {
                            sp = createparameter(paramname, paramvalue, paramdir, paramtype);
                            p.Add(sp);
                        }
                    }
                }
                EvmeRen.Class.ExceptionLogging.SendErrorToText("generateparameterstring  end : " + DateTime.UtcNow.ToString());
                return p;
            }
            catch (Exception ex)
            {
                // On a parse failure the parameters built so far are returned without logging, so
                // the caller may run its command with a partial list.
                return p;
            }
            finally
            {
                // Forces a full garbage collection on every exit path, including the catch return.
                GC.Collect();
            }
        }

        #region Common Method
        /// <summary>
        /// Execute Command
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="parame"></param>
        /// <returns></returns>
        public string ExecuteCommand(string connectString, string cmdText, CommandType cmdType, string parame)
        {
            // Runs a non-query command and returns the @errorIndex return value as a string. It
            // returns "" when there is no such value or nothing ran, and "err" if anything inside
            // the try throws.
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Enter into ExecuteCommand");
            // cmdText.ToString() runs before the try, so a null command text escapes as an
            // exception instead of producing "err".
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Command Text " + cmdText.ToString().Trim());
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("ExecuteCommand  start : " + DateTime.UtcNow.ToString());
                bool needWriteLog = true;
                // The connectString argument is overwritten with the value from wcfDBconnection,
                // so every call uses that connection whatever the caller passes.
                connectString = EvmeRen.Data.wcfDBconnection.connectionString.ToString().Trim();
                List<SqlParameter> alParamSet = new List<SqlParameter>();
                string returnValue = "";
                using (SqlConnection connection = new SqlConnection(connectString))
                {
                    SqlCommand cmd = new SqlCommand(cmdText);
                    cmd.CommandType = cmdType;
                    // CommandTimeout is measured in seconds, so the command may run for 120000
                    // seconds before ADO.NET times it out.
                    cmd.CommandTimeout = 120000;
                    // For these two procedures, SetParameters still logs parameter names but skips
                    // their values.
                    if (cmdText == "usp_CreateAccessRights" || cmdText == "usp_UpdateAccessRights")
                        needWriteLog = false;
                    // With no parameter string, the command runs with an empty list and no return
                    // value is read, so the result is "".
                    if (parame == "")
                    {
                        EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter not found");
                        SetParameters(cmd, alParamSet, needWriteLog);
                        cmd.Connection = connection;
                        connection.Open();
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter found - " + parame);
                        EvmeRen.Class.ExceptionLogging.SendErrorToText("generate parameter start");

                        SqlParameter sp = new SqlParameter();

                        // "execcommand" makes the parser drop any @errorIndex entry, so the BigInt
                        // return-value parameter added below is the only one with that name.
                        alParamSet = generateparameterstring(parame, "execcommand");
                        if (alParamSet != null)
                        {
                            // If parsing yields no parameters, nothing is executed and "" is
                            // returned. That happens for a parame of exactly "@errorIndex",
                            // because the parser drops it.
                            if (alParamSet.Count > 0)
                            {
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter count - " + alParamSet.Count.ToString());
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("generate parameter end");

                                // Contains matches anywhere in the text, including inside a value;
                                // "@note*|*see @errorIndex*|*Input*|*varchar" also adds the return
                                // parameter.
                                if (parame.Contains("@errorIndex"))
                                {
                                    sp = new SqlParameter("@errorIndex", SqlDbType.BigInt);
                                    sp.Direction = ParameterDirection.ReturnValue;
                                    alParamSet.Add(sp);
                                }

                                SetParameters(cmd, alParamSet, needWriteLog);

                                cmd.Connection = connection;
                                connection.Open();
                                cmd.ExecuteNonQuery();

                                // sp is never null here. When no @errorIndex parameter was added,
                                // it is the blank one created above with a null Value, so
                                // returnValue stays "".
                                if (sp != null)
                                {
                                    if (sp.Value != null)
                                    {
                                        // SqlParameter.ToString gives the parameter name, so this
                                        // line logs "@errorIndex", not the value.
                                        EvmeRen.Class.ExceptionLogging.SendErrorToText("Return value found - " + sp.ToString());
                                        returnValue = sp.Value.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                EvmeRen.Class.ExceptionLogging.SendErrorToText("ExecuteCommand  end : " + DateTime.UtcNow.ToString());
                return returnValue;
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Error occured " + ex.ToString().Trim());
                return "err";
            }
            finally
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Enter into ExecuteCommand");
                GC.Collect();
            }
        }

        /// <summary>
        /// ExecuteScalar
        /// </summary>
        /// <param name="connectString"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="parame"></param>
        /// <returns></returns>
        public object ExecuteScalar(string connectString, string cmdText, CommandType cmdType, string parame)
        {
            // Returns the first column of the first row. It returns null when parsing yields no
            // parameters or when anything throws, so a failure looks the same as a null scalar.
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Enter into ExecuteScalar");
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Command Text " + cmdText.ToString().Trim());
            object returnValue = null;
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("ExecuteScalar  start : " + DateTime.UtcNow.ToString());
                bool needWriteLog = true;
                // As in ExecuteCommand, the passed connection string is replaced by the
                // wcfDBconnection value.
                connectString = EvmeRen.Data.wcfDBconnection.connectionString.ToString().Trim();
                List<SqlParameter> alParamSet = new List<SqlParameter>();
                using (SqlConnection connection = new SqlConnection(connectString))
                {
                    SqlCommand cmd = new SqlCommand(cmdText);
                    cmd.CommandType = cmdType;
                    cmd.CommandTimeout = 120000;
                    // needWriteLog is never switched off in this method, so parameter values are
                    // always logged.
                    if (parame == "")
                    {
                        SetParameters(cmd, alParamSet, needWriteLog);
                        cmd.Connection = connection;
                        connection.Open();
                        returnValue = cmd.ExecuteScalar();
                    }
                    else
                    {
                        // Passing "" keeps any @errorIndex entry as an ordinary string parameter.
                        // No typed return-value parameter is added and no return value is read.
                        alParamSet = generateparameterstring(parame, "");
                        if (alParamSet != null)
                        {
                            if (alParamSet.Count > 0)
                            {
                                SetParameters(cmd, alParamSet, needWriteLog);
                                cmd.Connection = connection;
                                connection.Open();
                                returnValue = cmd.ExecuteScalar();
                            }
                        }
                    }

                    EvmeRen.Class.ExceptionLogging.SendErrorToText("ExecuteScalar  end : " + DateTime.UtcNow.ToString());
                    // Returning inside the using block disposes the connection before the scalar
                    // leaves the method; the scalar is already a plain object by then.
                    return returnValue;
                }
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Execution end with error");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex.ToString());
                return returnValue;
            }
            finally
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Exit into ExecuteScalar");
                GC.Collect();
            }
        }

        public DataTable ExecuteDataReader(string connectString, string cmdText, CommandType cmdType, string parame)
        {
            // Runs a reader and copies its rows into a DataTable named "DTexec". It returns an
            // empty table when nothing runs or no rows come back, and null on exception. When
            // @errorIndex is requested and rows arrive, its value is added as an "errorindex"
            // string column.
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Enter into ExecuteDataReader");
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Command Text " + cmdText.ToString().Trim());
            SqlDataReader returnValue = null;
            DataTable dt = new DataTable("DTexec");
            // sp starts as a blank parameter; only the @errorIndex ReturnValue parameter created
            // below ever gets a Value from the server.
            SqlParameter sp = new SqlParameter();
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("ExecuteDataReader  start : " + DateTime.UtcNow.ToString());
                bool needWriteLog = true;
                connectString = EvmeRen.Data.wcfDBconnection.connectionString.ToString().Trim();
                List<SqlParameter> alParamSet = new List<SqlParameter>();
                using (SqlConnection connection = new SqlConnection(connectString))
                {
                    SqlCommand cmd = new SqlCommand(cmdText);
                    cmd.CommandType = cmdType;
                    cmd.CommandTimeout = 120000;
                    // For usp_login, parameter names are logged but values are not.
                    if (cmdText == "usp_login")
                        needWriteLog = false;
                    if (parame == "")
                    {
                        EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter not found");
                        SetParameters(cmd, alParamSet, needWriteLog);
                        cmd.Connection = connection;
                        connection.Open();
                        returnValue = cmd.ExecuteReader();
                    }
                    else
                    {
                        EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter found - " + parame);
                        EvmeRen.Class.ExceptionLogging.SendErrorToText("generate parameter start");

                        alParamSet = generateparameterstring(parame, "execreader");
                        if (alParamSet != null)
                        {
                            // Unlike ExecuteCommand, the extra Contains test lets a parame of just
                            // "@errorIndex" run. The parser drops it, Count is 0, Contains is
                            // true, and the command runs with only the return-value parameter.
                            if (alParamSet.Count > 0 || parame.Contains("@errorIndex"))
                            {
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter count - " + alParamSet.Count.ToString());
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("generate parameter end");

                                if (parame.Contains("@errorIndex"))
                                {
                                    EvmeRen.Class.ExceptionLogging.SendErrorToText("Add error index - @errorIndex Start");
                                    sp = new SqlParameter("@errorIndex", SqlDbType.BigInt);
                                    sp.Direction = ParameterDirection.ReturnValue;
                                    alParamSet.Add(sp);
                                    EvmeRen.Class.ExceptionLogging.SendErrorToText("Add error index - @errorIndex End");
                                    EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter count - " + alParamSet.Count.ToString());
                                }

                                SetParameters(cmd, alParamSet, needWriteLog);

                                EvmeRen.Class.ExceptionLogging.SendErrorToText("Execution start");
                                cmd.Connection = connection;
                                connection.Open();
                                returnValue = cmd.ExecuteReader();
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("Execution End successfully");
                            }
                            else
                            {
                                if (parame.Contains("@errorIndex"))
                                {
                                    EvmeRen.Class.ExceptionLogging.SendErrorToText("Add error index - @errorIndex Start");
                                    sp = new SqlParameter("@errorIndex", SqlDbType.BigInt);
                                    sp.Direction = ParameterDirection.ReturnValue;
                                    alParamSet.Add(sp);
                                    EvmeRen.Class.ExceptionLogging.SendErrorToText("Add error index - @errorIndex End");
                                    EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter count - " + alParamSet.Count.ToString());
                                }
                            }
                        }
                        else
                        {
                            if (parame.Contains("@errorIndex"))
                            {
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("Add error index - @errorIndex Start");
                                sp = new SqlParameter("@errorIndex", SqlDbType.BigInt);
                                sp.Direction = ParameterDirection.ReturnValue;
                                alParamSet.Add(sp);
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("Add error index - @errorIndex End");
                                EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter count - " + alParamSet.Count.ToString());
                            }
                        }
                    }

                    if (returnValue != null)
                    {
                        EvmeRen.Class.ExceptionLogging.SendErrorToText("Convert to datatable start");
                        // When the reader has no rows, dt is returned without columns as well, so
                        // callers get an empty table with no schema.
                        if (returnValue.HasRows)
                        {
                            dt.Load(returnValue);
                            EvmeRen.Class.ExceptionLogging.SendErrorToText("Convert to datatable end");

                            if (sp != null)
                            {
                                // ADO.NET fills return values only after the reader's results have
                                // been consumed. If Value is still null at this point, no
                                // errorindex column is added.
                                if (sp.Value != null)
                                {
                                    // Adding a column with a DefaultValue fills that value into
                                    // rows already in the table. With three loaded rows and a
                                    // return value of 0, each row gets "0".
                                    System.Data.DataColumn newColumn = new System.Data.DataColumn("errorindex", typeof(System.String));
                                    newColumn.DefaultValue = sp.Value.ToString();
                                    dt.Columns.Add(newColumn);
                                    EvmeRen.Class.ExceptionLogging.SendErrorToText("Error index parameter value :" + sp.Value.ToString());
                                }
                            }
                        }
                    }
                    EvmeRen.Class.ExceptionLogging.SendErrorToText("dt count : " + (dt != null ? dt.Rows.Count.ToString() : "null"));
                    EvmeRen.Class.ExceptionLogging.SendErrorToText("ExecuteDataReader  end : " + DateTime.UtcNow.ToString());
                    return dt;
                }
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Execution end with error");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex.ToString());
                // An exception gives null, whereas a run with no rows gives an empty table;
                // callers can tell the two apart by the null.
                return null;
            }
            finally
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Exit into ExecuteDataReader");
                GC.Collect();
            }
        }

        /// <summary>
        /// Fills a DataSet from a stored procedure (isProc true, the default) or from raw SQL text.
        /// It returns null when the parameter string yields no parameters or when anything throws;
        /// the connectString argument is replaced as in the other methods.
        /// </summary>
        public DataSet GetDataSet(string connectString, string cmdText, string parame, bool isProc = true)
        {
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Enter into GetDataSet");
            EvmeRen.Class.ExceptionLogging.SendErrorToText("Command Text " + cmdText.ToString().Trim());
            try
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetDataSet  start : " + DateTime.UtcNow.ToString());
                connectString = EvmeRen.Data.wcfDBconnection.connectionString.ToString().Trim();
                List<SqlParameter> alParamSet = new List<SqlParameter>();
                using (SqlConnection connection = new SqlConnection(connectString))
                {
                    bool needWriteLog = true;
                    SqlCommand cmd = new SqlCommand(cmdText);
                    cmd.CommandType = isProc ? CommandType.StoredProcedure : CommandType.Text;
                    cmd.CommandTimeout = 120000;
                    // As in ExecuteDataReader, usp_login parameter values are kept out of the log.
                    if (cmdText == "usp_login")
                        needWriteLog = false;

                    if (parame == "")
                    {
                        SetParameters(cmd, alParamSet, needWriteLog);
                        cmd.Connection = connection;
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        connection.Open();
                        da.Fill(ds);
                        connection.Close();
                        // ds was just created, so this test passes and the filled set is returned
                        // even when the command produced no tables.
                        if (ds != null)
                        {
                            return ds;
                        }
                    }
                    else
                    {
                        // "" keeps any @errorIndex entry as an ordinary string parameter, and no
                        // return value is captured.
                        alParamSet = generateparameterstring(parame, "");
                        if (alParamSet != null)
                        {
                            if (alParamSet.Count > 0)
                            {
                                SetParameters(cmd, alParamSet, needWriteLog);
                                cmd.Connection = connection;
                                SqlDataAdapter da = new SqlDataAdapter(cmd);
                                DataSet ds = new DataSet();
                                connection.Open();
                                da.Fill(ds);
                                connection.Close();
                                if (ds != null)
                                {
                                    return ds;
                                }
                            }
                        }
                    }
                }
                // Reached only when nothing was executed, because a non-empty parameter string
                // parsed to zero parameters.
                EvmeRen.Class.ExceptionLogging.SendErrorToText("GetDataSet  end : " + DateTime.UtcNow.ToString());
                return null;
            }
            catch (Exception ex)
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Execution end with error");
                EvmeRen.Class.ExceptionLogging.SendErrorToText(ex.ToString());
                return null;
            }
            finally
            {
                EvmeRen.Class.ExceptionLogging.SendErrorToText("Exit into GetDataSet");
                GC.Collect();
            }
        }


        /// <summary>
        /// Turns hex text into bytes, two digits per byte, padding odd-length input with a trailing
        /// "0". Example: "ABC" gives NumberChars 4 and text "ABC0", so the result is {0xAB, 0xC0}.
        /// "0A1F" gives {0x0A, 0x1F}, and the appended "0" is never read. A non-hex pair makes
        /// Convert.ToByte throw.
        /// </summary>
        public static byte[] stringToByteArray(String hex)
        {
            int NumberChars = hex.Length;
            if (NumberChars % 2 > 0) NumberChars++;
            hex += "0";

            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }
        #endregion

        #region private method
        /// <summary>
        /// Builds one SqlParameter. The value is parsed as hex into a byte array when the type text
        /// contains "byte" in any case; otherwise it stays a string, and SqlParameter infers a
        /// string type from it. Direction must match "ReturnValue", "Output" or "InputOutput"
        /// exactly; anything else, including "" or "output", becomes Input.
        /// </summary>
        private static SqlParameter createparameter(string paramname, string paramvalue, string paramdir, string paramtype)
        {
            SqlParameter sp = null;
            // ToLower makes "Byte", "BYTE" and "byte[]" all select the hex path; the type field
            // plays no other part.
            if (paramtype.ToString().ToLower().Contains("byte"))
            {
                sp = new SqlParameter(paramname, stringToByteArray(paramvalue));
            }
            else
            {
                sp = new SqlParameter(paramname, paramvalue);
            }
            if (paramdir == "ReturnValue")
            {
                sp.Direction = ParameterDirection.ReturnValue;
            }
            else if (paramdir == "Output")
            {
                sp.Direction = ParameterDirection.Output;
            }
            else if (paramdir == "InputOutput")
            {
                sp.Direction = ParameterDirection.InputOutput;
            }
            else
            {
                sp.Direction = ParameterDirection.Input;
            }

            return sp;
        }

        /// <summary>
        /// Attaches every parameter in list order and logs each name. Values are logged only when
        /// needWriteLog is true, the value is non-null and its text is not "Null". Byte arrays are
        /// logged as "HexString" instead of their contents, and a null list adds nothing.
        /// </summary>
        private static void SetParameters(SqlCommand command, List<SqlParameter> parameters, bool needWriteLog)
        {
            if (parameters == null)
                return;
            foreach (SqlParameter parameter in parameters)
            {
                // SqlParameter.ToString returns the parameter name, so names are logged even when
                // needWriteLog is false.
                EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter Name - " + parameter.ToString().Trim());
                // The @errorIndex parameter is attached without any value logging, whatever
                // needWriteLog says.
                if (parameter.ParameterName.ToString() == "@errorIndex")
                {
                    command.Parameters.Add(parameter);
                }
                else
                {
                    command.Parameters.Add(parameter);
                    if (!needWriteLog)
                        continue;
                    if (parameter.Value != null)
                    {
                        if (parameter.Value.ToString() != "Null")
                        {
                            string paramterValue;
                            if (parameter.Value.GetType() == typeof(byte[]))
                                paramterValue = "HexString";
                            else
                                paramterValue = parameter.Value.ToString();
                            EvmeRen.Class.ExceptionLogging.SendErrorToText("parameter value - " + paramterValue.Trim());
                        }
                        else
                            continue;
                    }
                    else
                        continue;
                }
            }
        }
        #endregion
    }
}
