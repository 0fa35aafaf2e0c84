/*
 * Declares a WCF service contract. Each method marked OperationContract is exposed as a remote
 * operation, and its DataTable, DataSet, string or object result is serialized back to the client.
 * Several operations take a caller-supplied connection string, command text and
 * System.Data.CommandType, with all parameters packed into one string whose format is defined by
 * the implementing service. The contract itself enforces no call order.
 */
using System;
using System.ServiceModel;

namespace GarvaRix
{
    [ServiceContract]
    public interface ITransferkey
    {
        [OperationContract]
        string CheckTransferkeyExist(string processType, string systemIP, int userID);

        [OperationContract]
        string CheckSystemIP(int userID);

        [OperationContract]
        string AssignTransferkeyValues(int TKID, string TKName, byte[] systemName, byte[] systemCode, string systemPassword,int userID, string systemIP, string ProcessType);

        [OperationContract]
        System.Data.DataTable GetTransferkeyValues(string Mode, string ProcessType, string systemip, byte[] systemName);

        [OperationContract]
        System.Data.DataTable GetKeyValuesByID(string Mode, int keyID, string ProcessType,string MACaddress);

        [OperationContract]
        System.Data.DataTable GetBulkKeyValuesByID(string Mode, string keyID, string ProcessType, string MACaddress);

        [OperationContract]
        string updateTransferkeyStatus(string Mode, int transferkeyID, string systemIP, string ProcessType, string transferkeyStatus);

        [OperationContract]
        String RevertLockInitializeStatus(string Mode, int id, byte[] systemName,int UserID);

        [OperationContract]
        String ExecuteCommand(string connectString, string cmdText, System.Data.CommandType cmdType, string parameters);

        [OperationContract]
        Object ExecuteScalar(string connectString, string cmdText, System.Data.CommandType cmdType, string parameters);

        [OperationContract]
        System.Data.DataTable ExecuteDataReader(string connectString, string cmdText, System.Data.CommandType cmdType, string parameters);

        /// <summary>
        /// The default of true for isProc applies only to callers that compile against this
        /// interface directly.
        /// </summary>
        [OperationContract]
        System.Data.DataSet GetDataSet(string connectString, string cmdText, string parameters,bool isProc = true);


    }
}
