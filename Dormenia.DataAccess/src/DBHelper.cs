/*
 * Runs SQL commands either remotely, through a WCF service reached at a configured address, or
 * directly against SQL Server with SqlClient. The "update" methods turn the SqlParameter list into
 * one delimited string with generateparameterstring, open a channel with CreateconnectWCFRequest,
 * and pass the command text, command type and that string to the service. Most of them catch
 * errors, log them through WriteLine and return an empty or null result rather than throwing;
 * updateGetDataSet has no catch. The direct methods build a SqlCommand, attach the parameters with
 * SetParameters and run it on a connection. CalcDurationSeconds is a standalone helper that
 * formats elapsed time.
 */
namespace Dormenia.DataAccess
{
    using Dormenia.Common;
    using Dormenia.Common.Entities;
    using GarvaRix;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.ServiceModel;
    using System.Collections.Generic;
    using System.ServiceModel.Description;

    public class DBHelper
    {
        /// <summary>
        /// Returns the service's message text. It returns "" when parameter encoding fails, or when
        /// an exception is caught and logged. The connectString argument is not passed on; the
        /// service receives an empty string in its place.
        /// </summary>
        public static string updateExecuteCommand(string connectString,string cmdText, System.Data.CommandType cmdType,List<SqlParameter> parameters)
        {
            string parameterstring = "";
            string msg = "";
            try
            {
                // A null list throws here and ends in the catch block below, so the method returns
                // the empty message.
                if (parameters.Count > 0)
                {
                    parameterstring = generateparameterstring(parameters);
                }
                else
                {
                    parameterstring = "";
                }
                // "err" is the failure marker from generateparameterstring; when it appears, no
                // service call is made and msg stays "".
                if (parameterstring != "err")
                {
                    ITransferkey client = CreateconnectWCFRequest();
                    msg = client.ExecuteCommand("",cmdText, cmdType, parameterstring);
                }
                return msg;
            }
            catch (Exception ex)
            {
                // The timestamp is UTC, formatted with milliseconds, so log lines from different
                // machines can be ordered.
                WriteLine("updateExecuteCommand Exception: " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                WriteLine(ex.Message);
                return msg;
            }
            finally { GC.Collect(); }
        }
        /// <summary>
        /// Builds a one-off channel to Transferkey.svc under the address in
        /// servicesettings.WCFServiceIP. The binding is chosen from the URL scheme. Returns null
        /// when the address contains neither "http" nor "https", or when setup throws, so callers
        /// test for null before using the channel.
        /// </summary>
        public static ITransferkey CreateconnectWCFRequest()
        {
            ITransferkey client = null;

            try
            {
                string usingUrl = servicesettings.WCFServiceIP.ToString().Trim();
                string webConfigServiceAddress = string.Format(usingUrl + "/Transferkey.svc");
                ChannelFactory<ITransferkey> channelFactory = null;
                // "https" must be tested before "http" because every https address also contains
                // "http". The lower-casing makes "HTTPS" match as well.
                if (webConfigServiceAddress.ToString().ToLower().Contains("https"))
                {
                    BasicHttpsBinding wsBinding = new BasicHttpsBinding();

                    // Both limits are set to the same 20,000,000 bytes so that large DataSet and
                    // DataTable replies fit in a buffered message.
                    wsBinding.MaxReceivedMessageSize = 20000000;
                    wsBinding.MaxBufferSize = 20000000;
                    wsBinding.MaxBufferPoolSize = 20000000;
                    wsBinding.AllowCookies = true;
                    // Transport mode encrypts with TLS, and ClientCredentialType None means the
                    // client sends no credential of its own.
                    wsBinding.Security.Mode = BasicHttpsSecurityMode.Transport;
                    wsBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

                    EndpointAddress endpointAddress = new EndpointAddress(webConfigServiceAddress);
                    channelFactory = new ChannelFactory<ITransferkey>(wsBinding, endpointAddress);

                    client = channelFactory.CreateChannel();
                }
                else if (webConfigServiceAddress.ToString().ToLower().Contains("http"))
                {
                    BasicHttpBinding ws = new BasicHttpBinding();

                    ws.MaxReceivedMessageSize = 20000000;
                    ws.MaxBufferSize = 20000000;
                    ws.MaxBufferPoolSize = 20000000;
                    ws.AllowCookies = true;

                    EndpointAddress endpointAddress = new EndpointAddress(webConfigServiceAddress);
                    channelFactory = new ChannelFactory<ITransferkey>(ws, endpointAddress);

                    client = channelFactory.CreateChannel();
                }

                return client;
            }
            catch (Exception ex)
            {
                // Setup errors are swallowed and not logged, so the caller only sees a null
                // channel.
                return client;
            }
            finally { GC.Collect(); }
        }

        public static void WriteLine(string message)
        {
            // Logger.WriteCommand receives the text with a line break appended, so each call
            // becomes its own log line.
            Logger.WriteCommand(message + Environment.NewLine);
        }

        /// <summary>
        /// Works like updateExecuteCommand but returns the service's scalar object. It returns null
        /// when encoding fails, when no channel could be made, or after a logged exception.
        /// </summary>
        public static object updateExecuteScalar(string connectString, string cmdText, System.Data.CommandType cmdType, List<SqlParameter> parameters)
        {
            object msg = null;
            try
            {
                bool needWriteLog = true;
                string parameterstring = "";
                if (parameters.Count > 0)
                {
                    parameterstring = generateparameterstring(parameters);
                }
                else
                {
                    parameterstring = "";
                }
                if (parameterstring != "err")
                {
                    ITransferkey client = CreateconnectWCFRequest();
                    if (client != null)
                    {
                        msg = client.ExecuteScalar("",cmdText, cmdType, parameterstring);
                    }
                }
                return msg;
            }
            catch (Exception ex)
            {
                WriteLine("updateExecuteScalar Exception: " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                WriteLine(ex.Message);
                return msg;
            }
            finally { GC.Collect(); }
        }

        /// <summary>
        /// The service returns a DataTable, which is wrapped in a DataTableReader so callers can
        /// read rows forward-only. The reader needs no open connection. Returns null on encoding
        /// failure, a missing channel, a null table or a logged exception.
        /// </summary>
        public static DataTableReader updateExecuteDataReader(string connectstring, string cmdText, System.Data.CommandType cmdType, List<SqlParameter> parameters)
        {
            DataTableReader read = null;
            DataTable dd = new DataTable();

            try
            {
                string parameterstring = "";
                if (parameters.Count > 0)
                {
                    parameterstring = generateparameterstring(parameters);
                }
                else
                {
                    parameterstring = "";
                }
                if (parameterstring != "err")
                {
                    ITransferkey client = CreateconnectWCFRequest();
                    if (client != null)
                    {
                        dd = client.ExecuteDataReader("",cmdText, cmdType, parameterstring);
                        if (dd != null)
                        {
                            read = dd.CreateDataReader();
                        }
                    }
                }
                return read;
            }
            catch (Exception ex)
            {
                WriteLine("updateExecuteDataReader Exception: " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                WriteLine(ex.Message);
                return read;
            }
            finally { GC.Collect(); }
        }

        private static string generateparameterstring(List<SqlParameter> param)
        {
            try
            {
                string parameterstring = "";
                if (param == null) return "";
                string ParameterName, ParameterDirection, ParamenterType;
                foreach (SqlParameter temparam in param)
                {
                    ParameterName = temparam.ParameterName.ToString();
                    // The local named ParameterDirection first holds the direction text. It is
                    // then overwritten with the value text, and the direction itself is written
                    // from temparam.Direction.
                    ParameterDirection = temparam.Direction.ToString();
                    ParamenterType = "";

                    // DBNull.Value is not null, so it takes this branch, and its ToString produces
                    // an empty value field.
                    if (temparam.Value != null)
                    {
                        if (temparam.Value != "")
                        {
                            // A byte array is sent as hex text with the type tag "byte", so the
                            // receiving side can tell it apart from ordinary strings. Every other
                            // value keeps an empty tag.
                            if (temparam.Value.GetType() == typeof(byte[]))
                            {
                                ParameterDirection = Dormenia.Common.StringUtil.byteArrayToHexString((byte[])temparam.Value);
                                ParamenterType = "byte";
                            }
                            else
                            {
                                ParameterDirection = temparam.Value.ToString();
                            }

                            // The first record gets no "*$*" prefix, so the separator only appears
                            // between records.
                            if (parameterstring == "")
                            {
                                parameterstring = parameterstring + ParameterName + "*|*" + ParameterDirection + "*|*" + temparam.Direction + "*|*" + ParamenterType;
                            }
                            else
                            {
                                parameterstring = parameterstring + "*$*" + ParameterName + "*|*" + ParameterDirection + "*|*" + temparam.Direction + "*|*" + ParamenterType;
                            }
                        }
                        else
                        {
                            // An empty value leaves the value field blank, which yields two
                            // adjacent "*|*" separators.
                            if (parameterstring == "")
                            {
                                parameterstring = parameterstring + ParameterName + "*|**|*" + temparam.Direction + "*|*" + ParamenterType;
                            }
                            else
                            {
                                parameterstring = parameterstring + "*$*" + ParameterName + "*|**|*" + temparam.Direction + "*|*" + ParamenterType;
                            }
                        }
                    }
                    else
                    {
                        if (parameterstring == "")
                        {
                            // A null value is written as the literal text Null.
                            parameterstring = parameterstring + ParameterName + "*|*Null*|*" + temparam.Direction + "*|*" + ParamenterType;
                        }
                        else
                        {
                            parameterstring = parameterstring + "*$*" + ParameterName + "*|*Null*|*" + temparam.Direction + "*|*" + ParamenterType;
                        }
                    }
                }
                return parameterstring;
            }
            catch (Exception ex)
            {
                return "err";
            }
            finally { GC.Collect(); }
        }

        /// <summary>
        /// Unlike the other update methods it checks for a null list and has no try/catch, so
        /// service exceptions reach the caller. isProc is passed through to the service. Returns
        /// null when encoding fails or no channel is available.
        /// </summary>
        public static DataSet updateGetDataSet(string connectstring, string cmdText, List<SqlParameter> parameters = null, bool isProc = true)
        {
            DataSet dataSet = new DataSet();
            string parameterstring = "";
            if (parameters != null && parameters.Count > 0)
            {
                parameterstring = generateparameterstring(parameters);
            }
            else
            {
                parameterstring = "";
            }
            if (parameterstring != "err")
            {
                ITransferkey client = CreateconnectWCFRequest();
                if (client != null)
                {
                    dataSet = client.GetDataSet("",cmdText, parameterstring, isProc);
                    return dataSet;
                }
            }
            return null;
        }

        // Set Parameters
        private static void SetParameters(System.Data.SqlClient.SqlCommand command, List<SqlParameter> parameters, bool needWriteLog)
        {
            // A null list leaves the command with no parameters.
            if (parameters == null) return;
            string paraValue;
            foreach (SqlParameter param in parameters)
            {
                // The SqlParameter objects themselves are attached, and SqlClient lets a parameter
                // belong to only one collection. The same list therefore cannot be attached to a
                // second command while the first still holds it.
                command.Parameters.Add(param);
                if (!needWriteLog)
                {
                    continue;
                }
                if (param.Value != null)
                {
                    if (param.Value.GetType() == typeof(byte[])) paraValue = "HexString";
                    else paraValue = param.Value.ToString();
                }
                else
                    continue;

            }
        }

        /// <summary>
        /// 计算持续时间
        /// </summary>
        /// <param name="tStart">开始时间</param>
        /// <param name="tEnd">结束时间</param>
        /// <returns>持续时间(单位：秒)</returns>
        public static string CalcDurationSeconds(TimeSpan tStart, TimeSpan tEnd)
        {
            // Example: a span of 1h 2m 3.5s gives vSeconds 3723 and ms 500, so the result is
            // (3723000+500)/1000f, formatted as "3723.5".
            string ss = string.Empty;

            int vSeconds = 0;

            // Duration() makes the span positive, so the order of the two arguments does not
            // change the result.
            TimeSpan v = tEnd.Subtract(tStart).Duration();

            // Only the hours, minutes and seconds components are used, so whole days drop out; 1
            // day and 2 seconds gives "2".
            int h = v.Hours;
            int m = v.Minutes;
            int s = v.Seconds;
            int ms = v.Milliseconds;

            vSeconds = 3600 * h + m * 60 + s;
            if (ms > 0)
            {
                // The float keeps about seven significant digits, and its text uses the current
                // culture's decimal separator.
                ss = ((vSeconds * 1000 + ms) / 1000f).ToString();
            }
            else
            {
                // With zero milliseconds the text is a plain integer with no decimal part.
                ss = vSeconds.ToString();
            }
            return ss;
        }

        /// <summary>
        /// Runs a non-query on a new connection. Disposing the connection at the end of the using
        /// block closes it, even when an exception is thrown. Exceptions are not caught here.
        /// </summary>
        public static void ExecuteCommand(string connectString, string cmdText, System.Data.CommandType cmdType, List<SqlParameter> parameters)
        {
            bool needWriteLog = true;

            using (SqlConnection connection = new SqlConnection(connectString))
            {
                SqlCommand command = new SqlCommand(cmdText);
                command.CommandType = cmdType;
                // CommandTimeout is in seconds.
                command.CommandTimeout = 120000;

                // These two procedure names turn the log flag off for SetParameters.
                if ((cmdText == "usp_CreateAccessRights") || (cmdText == "usp_UpdateAccessRights")) needWriteLog = false;

                SetParameters(command, parameters, needWriteLog);
                command.Connection = connection;
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when there are no rows. A database
        /// NULL comes back as DBNull.Value.
        /// </summary>
        public static object ExecuteScalar(string connectString, string cmdText, System.Data.CommandType cmdType, List<SqlParameter> parameters)
        {
            object o = null;
            bool needWriteLog = true;

            using (SqlConnection connection = new SqlConnection(connectString))
            {
                SqlCommand command = new SqlCommand(cmdText);
                command.CommandType = cmdType;
                command.CommandTimeout = 120000;

                SetParameters(command, parameters, needWriteLog);

                command.Connection = connection;
                connection.Open();
                o = command.ExecuteScalar();
            }

            return o;
        }

        /// <summary>
        /// Opens the caller's connection and leaves it open, because the returned reader needs it.
        /// The caller must close the reader and the connection, and the connection must be closed
        /// on entry or Open throws.
        /// </summary>
        public static SqlDataReader ExecuteDataReader(SqlConnection connect, string cmdText, System.Data.CommandType cmdType, List<SqlParameter> parameters)
        {
            SqlDataReader reader = null;
            try
            {
                bool needWriteLog = true;

                SqlCommand command = new SqlCommand(cmdText);
                command.CommandType = cmdType;
                command.CommandTimeout = 120000;

                // The login procedure turns the log flag off for its parameters.
                if (cmdText == "usp_login") needWriteLog = false;

                SetParameters(command, parameters, needWriteLog);

                command.Connection = connect;
                connect.Open();
                reader = command.ExecuteReader();
            }
            catch (Exception ex)
            {
                WriteLine("ExecuteDataReader Exception: " + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                WriteLine(ex.Message);
                // The bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }
            return reader;
        }

        /// <summary>
        /// The using block disposes the connection the caller passed in, so that object cannot be
        /// reused after this call.
        /// </summary>
        public static DataSet GetDataSet(SqlConnection connect, string cmdText, List<SqlParameter> parameters = null, bool isProc = true)
        {
            using (SqlConnection conn = connect)
            {
                bool needWriteLog = true;

                SqlCommand command = new SqlCommand(cmdText);
                // isProc selects stored-procedure execution; otherwise cmdText runs as plain SQL
                // text.
                command.CommandType = isProc ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
                command.CommandTimeout = 120000;

                if (cmdText == "usp_login") needWriteLog = false;

                SetParameters(command, parameters, needWriteLog);

                command.Connection = conn;
                SqlDataAdapter da = new SqlDataAdapter(command);
                DataSet ds = new DataSet();
                conn.Open();
                // Fill loads every result set into its own DataTable inside ds.
                da.Fill(ds);
                conn.Close();
                if (ds != null)
                {
                    return ds;
                }
            }
            return null;
        }
    } 
}
