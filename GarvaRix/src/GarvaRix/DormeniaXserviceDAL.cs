/*
 * Carries parameters for one stored procedure and runs that procedure on a new connection each
 * call. The connection string comes from wcfDBconnection. DormeniaXparam is the serializable
 * data-contract object sent in. Both public methods of DormeniaXserviceDAL build a command for
 * ACSYSXSERVICE_KEY_INSUPDLOAD and hand it to DormeniaXserviceInsUpdLoad, which binds the object's
 * fields as parameters. DormeniaXserviceINSUPD returns the first column of the first row as a
 * string. DormeniaXserviceLoad returns every result set in a DataSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace EvmeRen.Data
{
    /// <summary>
    /// Marked both [Serializable] and [DataContract], so only the properties tagged [DataMember]
    /// take part in data-contract serialization.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class DormeniaXparam
    {
        private int _transferkeyid;
        [System.Runtime.Serialization.DataMember]
        public int transferkeyid
        {
            get { return _transferkeyid; }
            set { _transferkeyid = value; }
        }
        private string _transferkeyname;
        [System.Runtime.Serialization.DataMember]
        public string transferkeyname
        {
            get { return _transferkeyname; }
            set { _transferkeyname = value; }
        }
        /// <summary>
        /// The two byte-array fields are sent as VarBinary. Because the constructor sets only
        /// string properties, these stay null until assigned, and a null is sent as DBNull.
        /// </summary>
        private byte[] _systemname;
        [System.Runtime.Serialization.DataMember]
        public byte[] systemname
        {
            get { return _systemname; }
            set { _systemname = value; }
        }
        private byte[] _systemcode;
        [System.Runtime.Serialization.DataMember]
        public byte[] systemcode
        {
            get { return _systemcode; }
            set { _systemcode = value; }
        }
        private string _systempassword;
        [System.Runtime.Serialization.DataMember]
        public string systempassword
        {
            get { return _systempassword; }
            set { _systempassword = value; }
        }


        private int _userid;
        [System.Runtime.Serialization.DataMember]
        public int userid
        {
            get { return _userid; }
            set { _userid = value; }
        }
        private string _systemip;
        [System.Runtime.Serialization.DataMember]
        public string systemip
        {
            get { return _systemip; }
            set { _systemip = value; }
        }
        private string _MACAddress;
        [System.Runtime.Serialization.DataMember]
        public string MACAddress
        {
            get { return _MACAddress; }
            set { _MACAddress = value; }
        }
      
        private string _processtype;
        [System.Runtime.Serialization.DataMember]
        public string processtype
        {
            get { return _processtype; }
            set { _processtype = value; }
        }
        private string _hardwaretype;
        [System.Runtime.Serialization.DataMember]
        public string hardwaretype
        {
            get { return _hardwaretype; }
            set { _hardwaretype = value; }
        }
        private string _hardwarestatus;
        [System.Runtime.Serialization.DataMember]
        public string hardwarestatus
        {
            get { return _hardwarestatus; }
            set { _hardwarestatus = value; }
        }
        private string _transferkeyOperationStatus;
        [System.Runtime.Serialization.DataMember]
        public string transferkeyOperationStatus
        {
            get { return _transferkeyOperationStatus; }
            set { _transferkeyOperationStatus = value; }
        }
       
        private string _mode;
        [System.Runtime.Serialization.DataMember]
        public string Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        private string _Username;
        [System.Runtime.Serialization.DataMember]
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }
        /// <summary>
        /// Bound as an output parameter, but neither public method reads its value back after
        /// execution.
        /// </summary>
        private string _Retval;
        [System.Runtime.Serialization.DataMember]
        public string Retval
        {
            get { return _Retval; }
            set { _Retval = value; }
        }
        private string _BulkKeyID;
        [System.Runtime.Serialization.DataMember]
        public string BulkKeyID
        {
            get { return _BulkKeyID; }
            set { _BulkKeyID = value; }
        }
       
    

        /// <summary>
        /// Uses reflection to find every public instance property of type string on the runtime
        /// type and sets each one to an empty string. As a result, string parameters bound later
        /// carry "" rather than null unless a caller assigns null.
        /// </summary>
        public DormeniaXparam()
        {
            var properties = this.GetType()
                .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string));
            foreach (var property in properties)
            {
                property.SetValue(this, string.Empty);
            }
        }
        public void Dispose()
        {
        }

    }
    public class DormeniaXserviceDAL
    {
        public string DormeniaXserviceINSUPD(DormeniaXparam obj)
        {
            string Retval;
            using (SqlConnection sqlCon = new SqlConnection(wcfDBconnection.connectionString))
            {
                // The connection is opened explicitly because ExecuteScalar needs an open
                // connection.
                sqlCon.Open();
                List<DormeniaXparam> DormeniaXparamList = new List<DormeniaXparam>();
                SqlCommand comm = new SqlCommand("ACSYSXSERVICE_KEY_INSUPDLOAD", sqlCon);
                DormeniaXserviceInsUpdLoad(obj, comm);
                // Convert.ToString turns a null or DBNull scalar into an empty string, so a
                // procedure that returns no rows yields "".
                Retval = Convert.ToString(comm.ExecuteScalar());
                sqlCon.Close();
                return Retval;
            }
        }
        public DataSet DormeniaXserviceLoad(DormeniaXparam obj)
        {
            using (SqlConnection sqlCon = new SqlConnection(wcfDBconnection.connectionString))
            {

                List<DormeniaXparam> DormeniaXparamList = new List<DormeniaXparam>();
                SqlCommand comm = new SqlCommand("ACSYSXSERVICE_KEY_INSUPDLOAD", sqlCon);
                DormeniaXserviceInsUpdLoad(obj, comm);
                // No explicit Open is needed here: Fill opens a closed connection itself and
                // closes it again afterwards.
                SqlDataAdapter adapt = new SqlDataAdapter(comm);
                DataSet PrinterDataSet = new DataSet();
                // Each result set the procedure returns becomes a separate table in the DataSet,
                // in the order returned.
                adapt.Fill(PrinterDataSet);
                return PrinterDataSet;
            }
        }
        /// <summary>
        /// Adds every parameter by name, so it must run exactly once per command. A second call on
        /// the same command would add duplicate names.
        /// </summary>
        public void DormeniaXserviceInsUpdLoad(DormeniaXparam obj, SqlCommand comm)
        {
            comm.CommandType = CommandType.StoredProcedure;
            comm.Parameters.AddWithValue("@transferkeyid", obj.transferkeyid);
            comm.Parameters.AddWithValue("@transferkeyname", obj.transferkeyname);
            // The cast to object lets ?? choose between the array and DBNull.Value. Setting
            // SqlDbType afterwards gives the parameter a binary type even when the value is
            // DBNull.
            comm.Parameters.AddWithValue("@systemname", (object)obj.systemname ?? DBNull.Value).SqlDbType = System.Data.SqlDbType.VarBinary;
            comm.Parameters.AddWithValue("@systemcode", (object)obj.systemcode ?? DBNull.Value).SqlDbType = System.Data.SqlDbType.VarBinary;
            comm.Parameters.AddWithValue("@systempassword", obj.systempassword);
            comm.Parameters.AddWithValue("@userid", obj.userid);
            comm.Parameters.AddWithValue("@systemip", obj.systemip);
            comm.Parameters.AddWithValue("@processtype", obj.processtype);
            comm.Parameters.AddWithValue("@hardwaretype", obj.hardwaretype);
            comm.Parameters.AddWithValue("@hardwarestatus", obj.hardwarestatus);
            comm.Parameters.AddWithValue("@transferkeyOperationStatus", obj.transferkeyOperationStatus);
            comm.Parameters.AddWithValue("@BulkKeyID", obj.BulkKeyID);
            comm.Parameters.AddWithValue("@Mode", obj.Mode);
            comm.Parameters.AddWithValue("@Username", obj.Username);
            // The parameter is created with Retval's current value and its direction is then
            // changed to Output, so that value is not sent in.
            comm.Parameters.AddWithValue("@Retval", obj.Retval).Direction = ParameterDirection.Output;

        }
    }
}
